/*
 * Holds the user settings in one SettingModel, loaded as JSON from isolated storage when the store
 * is built and written back in full on every property assignment. The constructor tries a load,
 * then a legacy migration followed by a reload, then asks the user whether to reset to defaults,
 * and it throws if no usable model results. Each property setter puts the value in the model,
 * saves at once, then raises PropertyChanged so bound views refresh. Loads and saves use the same
 * folder and file names, and the IsRoaming flag decides whether the roaming scope is added.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using GALVOTIX.Authenticator.Models;
using Newtonsoft.Json;
using GALVOTIX.Authenticator.Stores;

namespace GALVOTIX.Authenticator.Stores
{
    public class SettingsStore : INotifyPropertyChanged
    {
        // === Fields ===================================================
        private SettingModel SettingModel = new SettingModel();
        private readonly string StoreFolderName = "settingsstore";
        /// <summary>
        /// Saves go to this temporary file first and are renamed to the data file only after
        /// serialization succeeds, so a failed write leaves the previous data file in place.
        /// </summary>
        private readonly string StoreTempName = "settings.tmp";
        private readonly string StoreFileName = "settings.dat";
        /// <summary>
        /// A public field that starts as false; because field initializers run before the
        /// constructor body, the startup load and any reset always use the non-roaming store, while
        /// later saves use whatever value the field holds at that time.
        /// </summary>
        public bool IsRoaming = false;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        // === Constructor ===============================================
        public SettingsStore()
        {
            // The outer handler catches every failure in this sequence, including the
            // InvalidOperationException thrown below, so in those cases the user sees a second
            // message box before the exception is rethrown.
            try
            {
                bool loaded = LoadFromUserStorage(IsRoaming);

                // The model can be null even after a successful load, because Json.NET turns the
                // JSON text null into a null object without an error.
                if (!loaded || SettingModel == null)
                {
                    // Try legacy migration first
                    var migrationHelper = new DataMigrationHelper();
                    migrationHelper.ListAllIsolatedStorageDirectories();

                    // The store is reloaded only when the migration reports success; otherwise
                    // loaded stays false and the reset prompt follows.
                    if (migrationHelper.TryMigrateFromPhysicalPath())
                    {
                        loaded = LoadFromUserStorage(IsRoaming);
                    }
                }

                // A missing settings file counts as loaded, so this prompt appears only for an
                // empty, unreadable or malformed file, or a null model.
                if (!loaded || SettingModel == null)
                {
                    var result = MessageBox.Show(
                        "The configuration file is missing or corrupted.\n" +
                        "Would you like to reset the application settings?",
                        "GALVOTIX Authenticator",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    // A reset counts only if the default model is also saved; a failed save ends
                    // the same way as declining.
                    if (result == MessageBoxResult.Yes)
                    {
                        // Factory reset
                        if (FactoryReset(IsRoaming))
                        {
                            MessageBox.Show(
                                "Application reset completed successfully.",
                                "GALVOTIX Authenticator",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show(
                                "The application cannot continue without valid settings.",
                                "GALVOTIX Authenticator",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            throw new InvalidOperationException("Settings are missing and the user declined factory reset.");
                        }
                    }
                    else
                    {
                        MessageBox.Show(
                            "The application cannot continue without valid settings.",
                            "GALVOTIX Authenticator",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        throw new InvalidOperationException("Settings are missing and the user declined factory reset.");
                    }
                }

                PasscodeStore passcodeStore = new PasscodeStore();
                // This writes the model directly instead of going through the IsPasscode property,
                // so the startup value is neither saved nor announced through PropertyChanged.
                SettingModel.IsPasscode = passcodeStore.IsPasscode();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "An unexpected error occurred during startup:\n" + ex.Message,
                    "Startup Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                throw;
            }
        }

        // === Factory reset helper =====================================
        private bool FactoryReset(bool isRoaming)
        {
            // Throws away the current model, including any defaults set after a failed parse, and
            // saves a fresh default one; the method returns whether that save succeeded.
            SettingModel = new SettingModel();
            return SaveToUserStorage(isRoaming);
        }

        // === Utility ==================================================
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public bool IsTopmostWindow()
        {
            // Both flags must be true: for example, IsTopmost true with IsUpgradeFeatures false
            // gives false.
            return IsUpgradeFeatures && IsTopmost;
        }

        // === Properties ===============================================
        public bool IsMaskedOtpCode
        {
            get => SettingModel.IsMaskedOtpCode;
            // Like every setter below, this rewrites the whole model to disk before notifying,
            // even when the value has not changed, and it ignores the save result.
            set
            {
                SettingModel.IsMaskedOtpCode = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(IsMaskedOtpCode));
            }
        }

        public bool IsPasscode
        {
            get => SettingModel.IsPasscode;
            set
            {
                SettingModel.IsPasscode = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(IsPasscode));
            }
        }

        public bool IsAccountAuthentication
        {
            get => SettingModel.IsAccountAuthentication;
            set
            {
                SettingModel.IsAccountAuthentication = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(IsAccountAuthentication));
            }
        }

        public bool IsAutohide
        {
            get => SettingModel.IsAutohide;
            set
            {
                SettingModel.IsAutohide = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(IsAutohide));
            }
        }

        public bool IsTopmost
        {
            get => SettingModel.IsTopmost;
            set
            {
                SettingModel.IsTopmost = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(IsTopmost));
            }
        }

        public bool IsGoogleFirebase
        {
            get => SettingModel.IsGoogleFirebase;
            set
            {
                SettingModel.IsGoogleFirebase = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(IsGoogleFirebase));
            }
        }

        public bool IsUpgradeFeatures
        {
            get => SettingModel.IsUpgradeFeatures;
            set
            {
                SettingModel.IsUpgradeFeatures = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(IsUpgradeFeatures));
            }
        }

        public double MainWindowLeft
        {
            get => SettingModel.MainWindowLeft;
            set
            {
                SettingModel.MainWindowLeft = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(MainWindowLeft));
            }
        }

        public double MainWindowTop
        {
            get => SettingModel.MainWindowTop;
            set
            {
                SettingModel.MainWindowTop = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(MainWindowTop));
            }
        }

        public double MainWindowWidth
        {
            get => SettingModel.MainWindowWidth;
            set
            {
                SettingModel.MainWindowWidth = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(MainWindowWidth));
            }
        }

        public double MainWindowHeight
        {
            get => SettingModel.MainWindowHeight;
            set
            {
                SettingModel.MainWindowHeight = value;
                SaveToUserStorage();
                OnPropertyChanged(nameof(MainWindowHeight));
            }
        }

        // === Storage methods ==========================================
        public bool LoadFromUserStorage(bool isRoaming)
        {
            bool isLoaded = false;
            // The scope is built the same way as in SaveToUserStorage, so a load only finds files
            // written with the same isRoaming value.
            IsolatedStorageScope isolatedScope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;
            if (isRoaming)
            {
                isolatedScope = isolatedScope | IsolatedStorageScope.Roaming;
            }
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetStore(isolatedScope, null, null))
            {
                string fullPath = StoreFolderName + "/" + StoreFileName;
                // When no file exists the method returns true and keeps the current model, which
                // during construction is the default one.
                if (isolatedStorage.FileExists(fullPath))
                {
                    using (var stream = new IsolatedStorageFileStream(fullPath, FileMode.Open, isolatedStorage))
                    using (var reader = new StreamReader(stream))
                    {
                        try
                        {
                            string jsonText = reader.ReadToEnd();
                            // Empty text leaves isLoaded false and the model unchanged.
                            if (jsonText.Length > 0)
                            {
                                try
                                {
                                    SettingModel = JsonConvert.DeserializeObject<SettingModel>(jsonText);
                                    isLoaded = true;
                                }
                                catch (Exception ex)
                                {
                                    // On malformed JSON the model falls back to defaults, but the
                                    // method still returns false.
                                    SettingModel = new SettingModel();
                                    Console.WriteLine(ex.ToString());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Read errors are only written to the console, and the result stays
                            // false.
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
                else
                {
                    isLoaded = true;
                }
            }
            return isLoaded;
        }

        public bool SaveToUserStorage()
        {
            // Uses the current IsRoaming value; every property setter calls this overload.
            return SaveToUserStorage(IsRoaming);
        }

        public bool SaveToUserStorage(bool isRoaming)
        {
            bool isSaved = false;
            IsolatedStorageScope isolatedScope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;
            if (isRoaming)
            {
                isolatedScope = isolatedScope | IsolatedStorageScope.Roaming;
            }
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetStore(isolatedScope, null, null))
            {
                if (!isolatedStorage.DirectoryExists(StoreFolderName))
                {
                    isolatedStorage.CreateDirectory(StoreFolderName);
                }
                // FileMode.CreateNew below throws if the file already exists, so a temp file left
                // by an earlier failed save is removed first.
                if (isolatedStorage.FileExists(StoreFolderName + "/" + StoreTempName))
                {
                    isolatedStorage.DeleteFile(StoreFolderName + "/" + StoreTempName);
                }
                using (var stream = new IsolatedStorageFileStream(StoreFolderName + "/" + StoreTempName, FileMode.CreateNew, isolatedStorage))
                using (var writer = new StreamWriter(stream))
                {
                    try
                    {
                        // If serialization throws, the temp file stays empty, isSaved stays false,
                        // and the existing data file is not touched.
                        string jsonText = JsonConvert.SerializeObject(SettingModel);
                        writer.WriteLine(jsonText);
                        isSaved = true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
                if (isSaved)
                {
                    // The flag is cleared again so the method returns true only once the temp file
                    // has actually been moved into place.
                    isSaved = false;
                    if (isolatedStorage.FileExists(StoreFolderName + "/" + StoreFileName))
                    {
                        // The old data file is deleted so the temp file can take its name; between
                        // the delete and the move, only the temp file holds the settings.
                        isolatedStorage.DeleteFile(StoreFolderName + "/" + StoreFileName);
                    }
                    if (!isolatedStorage.FileExists(StoreFolderName + "/" + StoreFileName))
                    {
                        isolatedStorage.MoveFile(StoreFolderName + "/" + StoreTempName, StoreFolderName + "/" + StoreFileName);
                        isSaved = true;
                    }
                }
            }
            return isSaved;
        }
    }
}
