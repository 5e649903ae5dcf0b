/*
 * Keeps the app passcode as one hash record in passcodestore/passcode.dat inside the
 * user/domain/assembly isolated store, adding the roaming scope when asked. IsPasscode reports
 * whether a usable record exists and triggers the one-time migration when the file is missing.
 * IsSamePasscode checks an entry against a salted PBKDF2 record or an older unsalted SHA-256 one,
 * and upgrades the older kind on a match. SaveToUserStorage writes a fresh salted record through a
 * temporary file, or deletes the record when given null.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Security.Claims;
using System.Security.Cryptography;

namespace GALVOTIX.Authenticator.Stores
{
    public class PasscodeStore
    {
        readonly string PasscodeFolderName = "passcodestore";
        readonly string PasscodeTempName = "passcode.tmp";
        readonly string PasscodeFileName = "passcode.dat";
        /// <summary>
        /// PBKDF2 iteration count. It is not stored in the record, so changing it makes every
        /// existing salted record stop matching.
        /// </summary>
        readonly int PasscodeHashIterations = 600000;
        /// <summary>
        /// Chooses the store for the parameterless overloads; false means the local, non-roaming
        /// store.
        /// </summary>
        public bool IsRoaming = false;

        /// <summary>
        /// The unsalted hash of a passcode file written before PasscodeHash; such a file is still
        /// read, and written again as a PasscodeHash once its passcode is entered.
        /// </summary>
        public string SHA256Hash(string data)
        {
            SHA256 hash = new SHA256Managed();
            // ASCII encoding replaces any non-ASCII character with '?', and the hex output is
            // lowercase, so the legacy check must keep this exact encoding and format to match old
            // records.
            byte[] hashValue = hash.ComputeHash(Encoding.ASCII.GetBytes(data));
            StringBuilder sb = new StringBuilder();
            foreach (byte i in hashValue)
            {
                sb.AppendFormat("{0:x2}", i);
            }

            return sb.ToString();
        }

        /// <summary>
        /// A salted PBKDF2 (SHA-256) hash of the passcode, kept as "salt:hash" in hex.
        /// </summary>
        public string PasscodeHash(string passcode, string salt)
        {
            // The salt arrives as hex and is decoded back to bytes, so an odd-length or non-hex
            // salt throws. With the 16-byte salt SaveToUserStorage makes, the record is 32
            // uppercase hex characters, a colon, and 64 uppercase hex characters, 97 in all.
            byte[] hashValue = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passcode), Convert.FromHexString(salt), PasscodeHashIterations, HashAlgorithmName.SHA256, 32);
            return salt + ":" + Convert.ToHexString(hashValue);
        }
        public bool IsPasscode()
        {
            return IsPasscode(IsRoaming);
        }

        public bool IsPasscode(bool isRoaming)
        {
            bool hasPasscode = false;
            var scope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;
            if (isRoaming)
            {
                scope |= IsolatedStorageScope.Roaming;
            }
            using (var store = IsolatedStorageFile.GetStore(scope, null, null))
            {
                if (store.FileExists($"{PasscodeFolderName}/{PasscodeFileName}"))
                {
                    using (var stream = new IsolatedStorageFileStream($"{PasscodeFolderName}/{PasscodeFileName}", FileMode.Open, store))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            try
                            {
                                String passcode = reader.ReadToEnd();
                                // Content of 10 characters or fewer, such as an empty file, counts
                                // as no passcode.
                                if (passcode.Length > 10)
                                {
                                    hasPasscode = true;
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.ToString());
                            }
                        }
                    }
                }
                else if (!DataMigrationHelper.IsMigrationAttempted())
                {
                    var migrationHelper = new DataMigrationHelper();
                    if (migrationHelper.TryMigrateFromPhysicalPath())
                    {
                        if (store.FileExists($"{PasscodeFolderName}/{PasscodeFileName}"))
                        {

                            using (var stream = new IsolatedStorageFileStream($"{PasscodeFolderName}/{PasscodeFileName}", FileMode.Open, store))
                            {
                                using (var reader = new StreamReader(stream))
                                {
                                    try
                                    {
                                        String passcode = reader.ReadToEnd();
                                        if (passcode.Length > 10)
                                        {
                                            hasPasscode = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
                else if (DataMigrationHelper.IsMigrationSuccessful())
                {
                    if (store.FileExists($"{PasscodeFolderName}/{PasscodeFileName}"))
                    {
                        using (var stream = new IsolatedStorageFileStream($"{PasscodeFolderName}/{PasscodeFileName}", FileMode.Open, store))
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                try
                                {
                                    String passcode = reader.ReadToEnd();
                                    if (passcode.Length > 10)
                                    {
                                        hasPasscode = true;
                                    }
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.ToString());
                                }
                            }
                        }
                    }
                }
            }
            return hasPasscode;
        }

        public bool IsSamePasscode(string passcode)
        {
            return IsSamePasscode(passcode, IsRoaming);
        }

        public bool IsSamePasscode(string passcode, bool isRoaming)
        {
            bool isSame = false;
            bool isUnsalted = false;
            var scope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;
            if (isRoaming)
            {
                scope |= IsolatedStorageScope.Roaming;
            }
            using (var store = IsolatedStorageFile.GetStore(scope, null, null))
            {
                if (store.FileExists($"{PasscodeFolderName}/{PasscodeFileName}"))
                {
                    using (var stream = new IsolatedStorageFileStream($"{PasscodeFolderName}/{PasscodeFileName}", FileMode.Open, store))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            try
                            {
                                // Trimmed so a trailing newline does not break the exact
                                // comparison. A record without ':' is treated as a legacy unsalted
                                // SHA-256 hex string. Otherwise the text before the first ':' is
                                // the salt, and the whole record is recomputed from it, so
                                // "A1B2:9F..." matches when PasscodeHash(passcode, "A1B2") returns
                                // the same string.
                                String savedPasscode = reader.ReadToEnd().Trim();
                                isUnsalted = !savedPasscode.Contains(':');
                                string enterPasscode = isUnsalted ? SHA256Hash(passcode) : PasscodeHash(passcode, savedPasscode.Split(':')[0]);

                                if (savedPasscode == enterPasscode)
                                {
                                    isSame = true;
                                }
                            }
                            catch (Exception e)
                            {
                                // A malformed salt throws from FromHexString and ends up here,
                                // leaving isSame false.
                                Console.WriteLine(e.ToString());
                            }
                        }
                    }
                }
            }
            // A correct passcode against a legacy record rewrites it as a salted record. This runs
            // after the stream and store are closed, because the save deletes and replaces that
            // same file.
            if (isSame && isUnsalted)
            {
                SaveToUserStorage(passcode, isRoaming);
            }
            return isSame;
        }
        public bool RemoveUserPasscode()
        {
            return RemoveUserPasscode(IsRoaming);
        }

        public bool RemoveUserPasscode(bool isRoaming)
        {
            return SaveToUserStorage(null, isRoaming);
        }
        public bool SaveToUserPasscode(string passcode)
        {
            return SaveToUserStorage(passcode, IsRoaming);
        }
        /// <summary>
        /// With null, deletes the record and returns true when none remains, including when there
        /// was none to begin with. Otherwise it writes a new salted record to passcode.tmp. Only
        /// after that write succeeds does it delete passcode.dat and move the temp file into its
        /// place, so a failed write leaves the old record untouched.
        /// </summary>
        public bool SaveToUserStorage(string passcode, bool isRoaming)
        {
            bool isSaved = false;
            var scope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;
            if (isRoaming)
            {
                scope |= IsolatedStorageScope.Roaming;
            }
            using (var store = IsolatedStorageFile.GetStore(scope, null, null))
            {
                if (passcode == null)
                {
                    if (store.FileExists($"{PasscodeFolderName}/{PasscodeFileName}"))
                    {
                        store.DeleteFile($"{PasscodeFolderName}/{PasscodeFileName}");
                    }
                    return !store.FileExists($"{PasscodeFolderName}/{PasscodeFileName}");
                }
                else
                {
                    if (!store.DirectoryExists($"{PasscodeFolderName}"))
                    {
                        store.CreateDirectory($"{PasscodeFolderName}");
                    }

                    // A temp file left over from an earlier run would make CreateNew throw, so it
                    // is removed first.
                    if (store.FileExists($"{PasscodeFolderName}/{PasscodeTempName}"))
                    {
                        store.DeleteFile($"{PasscodeFolderName}/{PasscodeTempName}");
                    }
                    using (var stream = new IsolatedStorageFileStream($"{PasscodeFolderName}/{PasscodeTempName}", FileMode.CreateNew, store))
                    {
                        using (var writer = new StreamWriter(stream))
                        {
                            try
                            {
                                // A fresh random 16-byte salt is made on every save, so saving the
                                // same passcode twice produces different records.
                                string hash = PasscodeHash(passcode, Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
                                writer.Write(hash);
                                isSaved = true;
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.ToString());
                            }
                        }
                    }
                    if (isSaved)
                    {
                        // Reset so the result reports whether the move happened, not only whether
                        // the write did.
                        isSaved = false;
                        if (store.FileExists($"{PasscodeFolderName}/{PasscodeFileName}"))
                        {
                            store.DeleteFile($"{PasscodeFolderName}/{PasscodeFileName}");
                        }
                        if (!store.FileExists($"{PasscodeFolderName}/{PasscodeFileName}"))
                        {
                            store.MoveFile($"{PasscodeFolderName}/{PasscodeTempName}", $"{PasscodeFolderName}/{PasscodeFileName}");
                            isSaved = true;
                        }
                    }
                }
            }
            return isSaved;
        }
    }
}
