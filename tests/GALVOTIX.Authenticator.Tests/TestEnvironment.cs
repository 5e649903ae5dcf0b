using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The stores share IsolatedStorage and DataMigrationHelper's state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALVOTIX.Authenticator.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// Points IsolatedStorage (under $XDG_DATA_HOME) at a new folder before any store opens,
        /// so the tests never touch the user's own data.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "galvotix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(folder, true);
        }
    }
}
