/*
 * Moves the app's three store files (settings, card list, passcode) out of an older
 * isolated-storage folder into the current user/domain/assembly isolated store, searching under
 * the local, roaming and machine-wide IsolatedStorage roots, and then deletes the old copies.
 * TryMigrateFromPhysicalPath tries each root in turn through SearchAndMigrateData. That method
 * copies a candidate folder with CopyToNewLocation, falls back to CopyToNewLocationAlternative,
 * and calls DeleteSourceData after a successful copy. Static flags under one lock record whether a
 * migration was attempted and whether it succeeded, so only the first call per process touches the
 * disk. Each step appends to one text log, which other public methods show in message boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Reflection;

namespace GALVOTIX.Authenticator.Stores
{
    public class DataMigrationHelper
    {
        /// <summary>
        /// Paired by index with StoreFileNames: folder i is expected to hold file i, so index 1
        /// pairs cardstore with cardlist.dat. Both arrays must keep the same length and order,
        /// because every loop here indexes them together.
        /// </summary>
        readonly string[] StoreFolderNames = new[] { "settingsstore", "cardstore", "passcodestore" };
        readonly string[] StoreFileNames = new[] { "settings.dat", "cardlist.dat", "passcode.dat" };

        /// <summary>
        /// Static, so the once-per-process guard is shared by every instance of the helper,
        /// including the short-lived ones PasscodeStore creates.
        /// </summary>
        static bool _migrationAttempted = false;

        static bool _migrationSuccessful = false;

        /// <summary>
        /// Guards both flags. TryMigrateFromPhysicalPath holds it for the whole search, copy and
        /// delete, so a concurrent caller waits and then reads the cached result.
        /// </summary>
        static readonly object _migrationLock = new object();

        /// <summary>
        /// Returns true only when one source folder was copied. Later calls return that first
        /// outcome without searching again until ResetMigrationState is called.
        /// </summary>
        public bool TryMigrateFromPhysicalPath()
        {
            lock (_migrationLock)
            {
                if (_migrationAttempted)
                {
                    return _migrationSuccessful;
                }

                // Set before any disk work, so a failure or an exception below still counts as an
                // attempt and is not retried on the next call.
                _migrationAttempted = true;

                try
                {
                    // Roots are tried in this order and the first one that yields a migrated
                    // folder ends the search, so data under LocalApplicationData wins over roaming
                    // and machine-wide copies.
                    string[] possiblePaths = new[]
                    {
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage"),
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IsolatedStorage"),
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IsolatedStorage"),
                    };

                    foreach (var basePath in possiblePaths)
                    {
                        if (Directory.Exists(basePath))
                        {
                            if (SearchAndMigrateData(basePath))
                            {
                                _migrationSuccessful = true;
                                return true;
                            }
                        }
                    }

                    _migrationSuccessful = false;
                    return false;
                }
                catch (Exception)
                {
                    _migrationSuccessful = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Treats the parent of every folder named cardstore, at any depth below basePath, as a
        /// candidate source. It migrates the first candidate that holds at least one expected file
        /// and can be copied. Any exception in the recursive directory walk, such as a folder that
        /// cannot be listed, ends the search of this root with false.
        /// </summary>
        private bool SearchAndMigrateData(string basePath)
        {
            try
            {
                var cardStoreFolders = Directory.GetDirectories(basePath, "cardstore", SearchOption.AllDirectories);

                foreach (var cardStoreFolder in cardStoreFolders)
                {
                    var parentFolder = Path.GetDirectoryName(cardStoreFolder);

                    bool hasGALVOTIXData = false;
                    List<string> foundFiles = new List<string>();

                    // One file is enough for a candidate to qualify. For example, a parent holding
                    // only settingsstore/settings.dat next to an empty cardstore folder gives
                    // foundFiles with a single entry.
                    for (int i = 0; i < StoreFolderNames.Length; i++)
                    {
                        var folderPath = Path.Combine(parentFolder, StoreFolderNames[i]);
                        var filePath = Path.Combine(folderPath, StoreFileNames[i]);

                        if (File.Exists(filePath))
                        {
                            foundFiles.Add(filePath);
                            hasGALVOTIXData = true;
                        }
                    }

                    if (hasGALVOTIXData)
                    {
                        bool result = false;

                        // The first copier needs the store's physical root path. The second uses
                        // only the isolated-storage API, and it runs whenever the first returns
                        // false for any reason, including a CreateNew clash partway through.
                        if (CopyToNewLocation(parentFolder, foundFiles))
                        {
                            result = true;
                        }
                        else
                        {
                            result = CopyToNewLocationAlternative(parentFolder, foundFiles);
                        }

                        // A folder that cannot be copied is skipped and the search goes on.
                        if (result)
                        {
                            // Runs only after a successful copy. foundFiles may have been trimmed
                            // by the alternative copier, so files it failed to copy stay in the
                            // source.
                            DeleteSourceData(parentFolder, foundFiles);
                            return result;
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies every file in each of the three source folders, not only the named store files,
        /// into same-named folders of the current store, and logs the migration when at least one
        /// file went over. Any exception, such as a target that already exists, aborts with false.
        /// Files copied before that point stay in the store, so the alternative copier's CreateNew
        /// then fails for them.
        /// </summary>
        private bool CopyToNewLocation(string sourceDir, List<string> foundFiles)
        {
            try
            {
                var storeScope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;

                using (var store = IsolatedStorageFile.GetStore(storeScope, null, null))
                {
                    // Used as the target written to the log. Without it the method returns false
                    // and leaves the work to the alternative copier.
                    var currentStorePath = GetIsolatedStorageRootPath(store);

                    if (string.IsNullOrEmpty(currentStorePath))
                    {
                        return false;
                    }

                    int copiedFiles = 0;

                    for (int i = 0; i < StoreFolderNames.Length; i++)
                    {
                        var storeFolder = StoreFolderNames[i];
                        var sourceFolder = Path.Combine(sourceDir, storeFolder);

                        if (Directory.Exists(sourceFolder))
                        {
                            if (!store.DirectoryExists(storeFolder))
                            {
                                store.CreateDirectory(storeFolder);
                            }

                            // foundFiles lists only the three named files, so any extra file
                            // copied here is not deleted later, and its presence keeps that source
                            // folder from being removed.
                            foreach (var sourceFile in Directory.GetFiles(sourceFolder))
                            {
                                var fileName = Path.GetFileName(sourceFile);
                                var targetFilePath = Path.Combine(storeFolder, fileName);

                                // CreateNew: a file the current store already holds is never overwritten.
                                using (var sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
                                {
                                    using (var targetStream = new IsolatedStorageFileStream(targetFilePath, FileMode.CreateNew, store))
                                    {
                                        sourceStream.CopyTo(targetStream);
                                    }
                                }

                                copiedFiles++;
                            }
                        }
                    }

                    // When all three source folders are missing or empty the count stays zero, and
                    // the method returns false without writing a log entry.
                    if (copiedFiles > 0)
                    {
                        if (string.IsNullOrEmpty(currentStorePath))
                        {
                            currentStorePath = "현재 IsolatedStorage 위치 (정확한 경로 확인 불가)";
                        }

                        SaveMigrationLog(sourceDir, foundFiles, true, currentStorePath, copiedFiles);
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds the physical folder behind the isolated store. It first reads the private
        /// m_RootDir field through reflection. When that field is absent or empty, it writes a
        /// throwaway file into the store and searches the IsolatedStorage roots for it. Returns
        /// null when both ways fail or anything throws.
        /// </summary>
        private string GetIsolatedStorageRootPath(IsolatedStorageFile store)
        {
            try
            {
                var field = store.GetType().GetField("m_RootDir", BindingFlags.NonPublic | BindingFlags.Instance);

                if (field != null)
                {
                    var rootDir = (string)field.GetValue(store);
                    if (!string.IsNullOrEmpty(rootDir))
                    {
                        return rootDir;
                    }
                }

                // The GUID makes the name unique, so the first match in the recursive search can
                // be taken as this store's own probe file.
                var testFileName = $"temp_path_finder_{Guid.NewGuid()}.tmp";

                using (var testStream = new IsolatedStorageFileStream(testFileName, FileMode.Create, store))
                {
                    testStream.WriteByte(0);
                }

                // The search runs while the probe still exists. The probe is deleted right after,
                // whether or not it was found.
                var testFilePath = FindFileInIsolatedStorage(testFileName);

                if (store.FileExists(testFileName))
                {
                    store.DeleteFile(testFileName);
                }

                if (!string.IsNullOrEmpty(testFilePath))
                {
                    // The probe is written at the store root, so its directory is the root path.
                    var directoryPath = Path.GetDirectoryName(testFilePath);
                    return directoryPath;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns the full path of the first file with exactly this name under any of the three
        /// roots, or null. A folder that cannot be read during the recursive walk throws and ends
        /// the whole search with null.
        /// </summary>
        private string FindFileInIsolatedStorage(string fileName)
        {
            try
            {
                var possiblePaths = new[]
                {
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IsolatedStorage"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IsolatedStorage"),
                };

                foreach (var basePath in possiblePaths)
                {
                    if (Directory.Exists(basePath))
                    {
                        var foundFiles = Directory.GetFiles(basePath, fileName, SearchOption.AllDirectories);
                        if (foundFiles.Length > 0)
                        {
                            return foundFiles[0];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Opens the same user/domain/assembly store that the migration writes to and resolves its
        /// folder, or returns null. As a side effect it may create and delete a probe file in the
        /// store.
        /// </summary>
        public string GetCurrentIsolatedStoragePath()
        {
            try
            {
                var storeScope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;

                using (var store = IsolatedStorageFile.GetStore(storeScope, null, null))
                {
                    return GetIsolatedStorageRootPath(store);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Walks the same roots as the migration but looks at no more than the first ten cardstore
        /// parent folders per root. It returns nothing, and every error is swallowed.
        /// </summary>
        public void ListAllIsolatedStorageDirectories()
        {
            try
            {
                var possiblePaths = new[]
                {
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IsolatedStorage"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IsolatedStorage"),
                };

                foreach (var basePath in possiblePaths)
                {
                    if (Directory.Exists(basePath))
                    {
                        var cardStoreFolders = Directory.GetDirectories(basePath, "cardstore", SearchOption.AllDirectories);

                        var parentFolders = cardStoreFolders.Select(folder => Path.GetDirectoryName(folder)).Take(10);

                        foreach (var parentFolder in parentFolders)
                        {
                            foreach (var storeFolderName in StoreFolderNames)
                            {
                                var storeFolderPath = Path.Combine(parentFolder, storeFolderName);

                                if (Directory.Exists(storeFolderPath))
                                {
                                    foreach (var fileName in StoreFileNames)
                                    {
                                        var filePath = Path.Combine(storeFolderPath, fileName);

                                        if (File.Exists(filePath))
                                        {
                                            var fileInfo = new FileInfo(filePath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                var currentPath = GetCurrentIsolatedStoragePath();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Read under the migration lock, so a caller blocks while a migration is in progress.
        /// </summary>
        public static bool IsMigrationAttempted()
        {
            lock (_migrationLock)
            {
                return _migrationAttempted;
            }
        }

        public static bool IsMigrationSuccessful()
        {
            lock (_migrationLock)
            {
                return _migrationSuccessful;
            }
        }

        /// <summary>
        /// Clears both flags, so the next TryMigrateFromPhysicalPath call searches the disk again.
        /// </summary>
        public static void ResetMigrationState()
        {
            lock (_migrationLock)
            {
                _migrationAttempted = false;
                _migrationSuccessful = false;
            }
        }

        /// <summary>
        /// Copies only the three named store files, each inside its own try, so one failure does
        /// not stop the others. A failed file is removed from the caller's foundFiles, which both
        /// the log and DeleteSourceData read. For example, if passcode.dat already exists in the
        /// store, CreateNew throws and passcode.dat is dropped from the list and left in the
        /// source. The other two files are still copied and later deleted.
        /// </summary>
        private bool CopyToNewLocationAlternative(string sourceDir, List<string> foundFiles)
        {
            try
            {
                var storeScope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;

                using (var store = IsolatedStorageFile.GetStore(storeScope, null, null))
                {
                    int copiedFiles = 0;

                    for (int i = 0; i < StoreFolderNames.Length; i++)
                    {
                        var storeFolder = StoreFolderNames[i];
                        var fileName = StoreFileNames[i];
                        var sourceFolder = Path.Combine(sourceDir, storeFolder);
                        var sourceFile = Path.Combine(sourceFolder, fileName);

                        if (File.Exists(sourceFile))
                        {
                            try
                            {
                                if (!store.DirectoryExists(storeFolder))
                                {
                                    store.CreateDirectory(storeFolder);
                                }

                                var targetFilePath = Path.Combine(storeFolder, fileName);

                                using (var sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
                                {
                                    using (var targetStream = new IsolatedStorageFileStream(targetFilePath, FileMode.CreateNew, store))
                                    {
                                        sourceStream.CopyTo(targetStream);
                                    }
                                }

                                copiedFiles++;
                            }
                            catch (Exception)
                            {
                                // A file that was not copied is not deleted from the source.
                                foundFiles.Remove(sourceFile);
                            }
                        }
                    }

                    // One copied file is enough, so a partial copy still counts as success and
                    // triggers deletion of the sources that were copied.
                    if (copiedFiles > 0)
                    {
                        SaveMigrationLog(sourceDir, foundFiles, true, "IsolatedStorage (API를 통한 복사)", copiedFiles);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Deletes the migrated files, then each of the three store folders that is now completely
        /// empty, then the whole source folder if no file remains anywhere beneath it, and finally
        /// logs the counts. Each step swallows its own errors, so one locked file does not stop the
        /// rest.
        /// </summary>
        private void DeleteSourceData(string sourceDir, List<string> foundFiles)
        {
            try
            {
                int deletedFiles = 0;
                int deletedFolders = 0;

                foreach (var filePath in foundFiles)
                {
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                            deletedFiles++;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // A folder that still holds any file or subfolder is kept, such as one with extra
                // files the first copier copied but did not list.
                foreach (var storeFolder in StoreFolderNames)
                {
                    try
                    {
                        var folderPath = Path.Combine(sourceDir, storeFolder);
                        if (Directory.Exists(folderPath) &&
                            Directory.GetFiles(folderPath).Length == 0 &&
                            Directory.GetDirectories(folderPath).Length == 0)
                        {
                            Directory.Delete(folderPath);
                            deletedFolders++;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    if (Directory.Exists(sourceDir))
                    {
                        // Only files are counted, recursively, so leftover empty subfolders do not
                        // block removal, and the recursive Delete clears them.
                        var remainingFiles = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
                        if (remainingFiles.Length == 0)
                        {
                            Directory.Delete(sourceDir, true);
                            deletedFolders++;
                        }
                    }
                }
                catch (Exception)
                {
                }

                SaveDeletionLog(sourceDir, foundFiles, deletedFiles, deletedFolders);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends a cleanup block to the shared log. Status is COMPLETE only when the deleted
        /// count equals the list length, so 3 listed and 2 deleted gives PARTIAL. Each file is
        /// marked DELETED if it no longer exists, so a file already missing before cleanup shows as
        /// DELETED even though it was not counted.
        /// </summary>
        private void SaveDeletionLog(string sourceDir, List<string> originalFiles, int deletedFiles, int deletedFolders)
        {
            try
            {
                // The same path is built in SaveMigrationLog and GetMigrationLogPath, and all
                // three must stay in step for ShowMigrationLog to find these entries.
                var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALVOTIX", "migration_log.txt");

                // CreateDirectory does nothing when the folder already exists, so calling it on
                // every append is harmless.
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));

                var deletionInfo = $"\n=== Source Data Cleanup ===\n" +
                                  $"Date: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n" +
                                  $"Source Directory: {sourceDir}\n" +
                                  $"Original Files: {originalFiles.Count}\n" +
                                  $"Deleted Files: {deletedFiles}\n" +
                                  $"Deleted Folders: {deletedFolders}\n" +
                                  $"Status: {(deletedFiles == originalFiles.Count ? "COMPLETE" : "PARTIAL")}\n\n";

                foreach (var file in originalFiles)
                {
                    bool wasDeleted = !File.Exists(file);
                    deletionInfo += $"  - {file} [{(wasDeleted ? "DELETED" : "KEPT")}]\n";
                }

                deletionInfo += "\n" + new string('=', 50) + "\n";

                File.AppendAllText(logPath, deletionInfo);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a success or failure message and title for the given outcome, then writes the
        /// migration log with the same arguments.
        /// </summary>
        private void ShowLocationInfo(string sourceDir, List<string> foundFiles, bool migrationCompleted, string targetDir = null, int copiedFiles = 0)
        {
            try
            {
                string message;
                string title;

                if (migrationCompleted)
                {
                    message = $"✅ 데이터 마이그레이션이 자동으로 완료되었습니다!\n\n" +
                             $"📁 이전 위치:\n{sourceDir}\n\n" +
                             $"📁 새 위치:\n{targetDir}\n\n" +
                             $"📄 복사된 파일: {copiedFiles}개\n\n" +
                             $"🗑️ 이전 데이터는 안전하게 제거되었습니다.";
                    title = "자동 마이그레이션 완료";
                }
                else
                {
                    message = $"❌ 데이터 마이그레이션이 실패했습니다.\n\n" +
                             $"📁 발견된 이전 데이터 위치:\n{sourceDir}\n\n" +
                             $"마이그레이션 로그를 확인하여 상세 정보를 확인하세요.";
                    title = "마이그레이션 실패";
                }

                SaveMigrationLog(sourceDir, foundFiles, migrationCompleted, targetDir, copiedFiles);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends one migration block with the status (SUCCESS or DECLINED), the source, the
        /// target (N/A when null), the counts, and each listed file's size and last write time.
        /// FileInfo.Length throws for a file that no longer exists, which silently drops the whole
        /// entry, so this must run before DeleteSourceData.
        /// </summary>
        private void SaveMigrationLog(string sourceDir, List<string> foundFiles, bool migrationCompleted, string targetDir = null, int copiedFiles = 0)
        {
            try
            {
                var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALVOTIX", "migration_log.txt");

                Directory.CreateDirectory(Path.GetDirectoryName(logPath));

                var info = $"\n=== GALVOTIX Data Migration Log ===\n" +
                          $"Date: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n" +
                          $"Status: {(migrationCompleted ? "SUCCESS" : "DECLINED")}\n" +
                          $"Source Directory: {sourceDir}\n" +
                          $"Target Directory: {targetDir ?? "N/A"}\n" +
                          $"Files Found: {foundFiles.Count}\n" +
                          $"Files Copied: {copiedFiles}\n\n" +
                          $"Found Files:\n";

                foreach (var file in foundFiles)
                {
                    var fileInfo = new FileInfo(file);
                    // N0 adds group separators according to the current culture, so a 1234-byte
                    // file appears as 1,234 bytes under English settings.
                    info += $"  - {file} ({fileInfo.Length:N0} bytes, {fileInfo.LastWriteTime:yyyy-MM-dd HH:mm})\n";
                }

                info += "\n" + new string('=', 50) + "\n";

                File.AppendAllText(logPath, info);
            }
            catch (Exception)
            {
            }
        }

        public string GetMigrationLogPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALVOTIX", "migration_log.txt");
        }

        /// <summary>
        /// Shows the first 1000 characters of the log in a Yes/No box, plus a note when the text
        /// was cut. On Yes it opens the full file in notepad.exe. A missing log and any read error
        /// each get their own message box.
        /// </summary>
        public void ShowMigrationLog()
        {
            try
            {
                var logPath = GetMigrationLogPath();
                if (File.Exists(logPath))
                {
                    var logContent = File.ReadAllText(logPath);

                    var previewContent = logContent.Length > 1000 ? logContent.Substring(0, 1000) + "\n\n... (더 많은 내용은 로그 파일 참조)" : logContent;

                    var result = MessageBox.Show(
                        $"📋 Migration Log:\n\n{previewContent}" +
                        $"\n\nWould you like to open the full log file?\nLocation: {logPath}",
                        "Migration Log",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information
                    );

                    if (result == MessageBoxResult.Yes)
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "notepad.exe",
                            Arguments = logPath,
                            UseShellExecute = true
                        });
                    }
                }
                else
                {
                    MessageBox.Show("No migration log file found.\nMigration may not have been performed yet or log saving may have failed.",
                        "No Log Found", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"An error occurred while reading the log file:\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Applies the same candidate test as SearchAndMigrateData across all three roots but
        /// copies nothing. It returns one entry per qualifying folder formatted as path plus file
        /// count, so a folder holding settings.dat and cardlist.dat gives "(2 files)". An exception
        /// stops the scan but keeps the entries gathered so far.
        /// </summary>
        public List<string> FindAllGALVOTIXDataLocations()
        {
            var locations = new List<string>();

            try
            {
                var possiblePaths = new[]
                {
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IsolatedStorage"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IsolatedStorage"),
                };

                foreach (var basePath in possiblePaths)
                {
                    if (Directory.Exists(basePath))
                    {
                        var cardStoreFolders = Directory.GetDirectories(basePath, "cardstore", SearchOption.AllDirectories);

                        foreach (var cardStoreFolder in cardStoreFolders)
                        {
                            var parentFolder = Path.GetDirectoryName(cardStoreFolder);

                            bool hasGALVOTIXData = false;
                            List<string> foundFiles = new List<string>();

                            for (int i = 0; i < StoreFolderNames.Length; i++)
                            {
                                var folderPath = Path.Combine(parentFolder, StoreFolderNames[i]);
                                var filePath = Path.Combine(folderPath, StoreFileNames[i]);

                                if (File.Exists(filePath))
                                {
                                    foundFiles.Add(filePath);
                                    hasGALVOTIXData = true;
                                }
                            }

                            if (hasGALVOTIXData)
                            {
                                locations.Add($"{parentFolder} ({foundFiles.Count} files)");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return locations;
        }

        public void ShowAllDataLocations()
        {
            try
            {
                var locations = FindAllGALVOTIXDataLocations();
                var currentPath = GetCurrentIsolatedStoragePath();

                var message = "🔍 GALVOTIX Data Location Information:\n\n";

                message += $"📁 Current location in use:\n{currentPath ?? "Unable to determine"}\n\n";

                if (locations.Count > 0)
                {
                    message += $"📂 Previous data locations found:\n";
                    // No more than five entries are listed, so seven locations print five lines
                    // and then "... and 2 additional locations".
                    for (int i = 0; i < locations.Count && i < 5; i++)
                    {
                        message += $"{i + 1}. {locations[i]}\n";
                    }

                    if (locations.Count > 5)
                    {
                        message += $"... and {locations.Count - 5} additional locations\n";
                    }
                }
                else
                {
                    message += $"📂 Previous data locations: None found\n";
                }

                message += "\n💡 Tip: Use the separate menu to check migration logs.";

                MessageBox.Show(message, "Data Location Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"An error occurred while checking data locations:\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
