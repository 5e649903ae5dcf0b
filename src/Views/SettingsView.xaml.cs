/*
 * Code-behind for the settings screen. On load it copies the SettingsStore flags into the toggle
 * switches and then works out which switches may be used. Every feature switch is locked while the
 * upgrade flag is off, and account authentication also needs the passcode switch on. Ordinary
 * switch changes flow back into the store in Switch_PropertyChanged. The passcode and
 * account-authentication toggles are caught earlier, in Switch_PropertyChanging, and routed
 * through a passcode screen or an auth dialog. Backup and restore serialize the cards through
 * CardStore and encrypt or decrypt them with DllCommand under a user passphrase, framed by marker
 * lines. The remaining buttons check for a newer version over HTTP, open the help page and show
 * data-migration information.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Security.Cryptography;
using GALVOTIX.Authenticator.Dialog;
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.Components;
using GALVOTIX.Authenticator.Commands;
using GALVOTIX.Authenticator.ViewModels;

namespace GALVOTIX.Authenticator.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // DataContext is cast without a check, so this handler and all the others expect a
            // SettingsViewModel to be set before the view loads or any switch fires.
            SettingsViewModel viewModel = (SettingsViewModel)this.DataContext;
            MaskedOtpCodeSwitch.IsOn = viewModel.SettingsStore.IsMaskedOtpCode;
            PasscodeSwitch.IsOn = viewModel.SettingsStore.IsPasscode;
            AccountAuthenticationSwitch.IsOn = viewModel.SettingsStore.IsAccountAuthentication;
            AutoHideSwitch.IsOn = viewModel.SettingsStore.IsAutohide;
            TopmostWindowSwitch.IsOn = viewModel.SettingsStore.IsTopmost;
            UpgradeFeaturesSwitch.IsOn = viewModel.SettingsStore.IsUpgradeFeatures;
            // Runs after every switch has been loaded, because the account-authentication switch's
            // enabled state is read from PasscodeSwitch.IsOn.
            UpdateDisabled();
        }

        /// <summary>
        /// The upgrade switch is never disabled here, so it remains the one way to unlock the
        /// others. Example: with upgrade on and passcode off, every feature switch is enabled
        /// except account authentication.
        /// </summary>
        private void UpdateDisabled()
        {
            SettingsViewModel viewModel = (SettingsViewModel)this.DataContext;
            if (viewModel.SettingsStore.IsUpgradeFeatures)
            {
                MaskedOtpCodeSwitch.IsDisabled = false;
                PasscodeSwitch.IsDisabled = false;
                AccountAuthenticationSwitch.IsDisabled = !PasscodeSwitch.IsOn;
                AutoHideSwitch.IsDisabled = false;
                TopmostWindowSwitch.IsDisabled = false;
            }
            else
            {
                MaskedOtpCodeSwitch.IsDisabled = true;
                PasscodeSwitch.IsDisabled = true;
                AccountAuthenticationSwitch.IsDisabled = true;
                AutoHideSwitch.IsDisabled = true;
                TopmostWindowSwitch.IsDisabled = true;
            }
        }

        /// <summary>
        /// Every upgrade-gated message shares this text and differs only by its title.
        /// </summary>
        private void ShowUpgradeRequired(string title)
        {
            MessageBoxEx.Show(null, "Upgrade Features is required.", title);
        }

        /// <summary>
        /// The sender is matched by reference against each named switch. For most switches the
        /// store is updated from IsOn first, and only then is a "Disabled" notification turned into
        /// a message, so the store write happens for both kinds of notification. Account
        /// authentication writes nothing here; Switch_PropertyChanging stores it after its dialog
        /// succeeds.
        /// </summary>
        private void Switch_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)

        {
            SettingsViewModel viewModel = (SettingsViewModel)this.DataContext;
            if (sender == MaskedOtpCodeSwitch)
            {
                viewModel.SettingsStore.IsMaskedOtpCode = MaskedOtpCodeSwitch.IsOn;
                if (e.PropertyName == "Disabled")
                {
                    ShowUpgradeRequired("Masked OTP Code");
                    return;
                }
            }
            else if (sender == PasscodeSwitch)
            {
                viewModel.SettingsStore.IsPasscode = PasscodeSwitch.IsOn;
                if (e.PropertyName == "Disabled")
                {
                    ShowUpgradeRequired("Passcode");
                    return;
                }
            }
            else if (sender == AccountAuthenticationSwitch)
            {
                if (e.PropertyName == "Disabled")
                {
                    // Picks the message by what is blocking the switch. Example: with upgrade on
                    // and passcode off, PasscodeSwitch is enabled and off, so the condition holds
                    // and the user is told a passcode is needed. With upgrade off, PasscodeSwitch
                    // is disabled and the upgrade message shows instead.
                    if (!(PasscodeSwitch.IsDisabled || PasscodeSwitch.IsOn))
                    {
                        MessageBoxEx.Show(null, "Passcode is required.", "Auth");
                    }
                    else
                    {
                        ShowUpgradeRequired("Auth");
                    }
                    return;
                }
            }
            else if (sender == AutoHideSwitch)
            {
                viewModel.SettingsStore.IsAutohide = AutoHideSwitch.IsOn;
                // The cast expects the application's main window to be a MainWindow; its auto-hide
                // timer is restarted right after the flag is stored.
                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
                mainWindow.ResetAutoHideTimer();
                if (e.PropertyName == "Disabled")
                {
                    ShowUpgradeRequired("Auto Hide");
                    return;
                }
            }
            else if (sender == TopmostWindowSwitch)
            {
                viewModel.SettingsStore.IsTopmost = TopmostWindowSwitch.IsOn;
                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
                mainWindow.ResetAutoHideTimer();
                // The window is kept on top only while both flags are true. With upgrade off it is
                // not topmost, even if IsTopmost was stored as true.
                mainWindow.Topmost = viewModel.SettingsStore.IsUpgradeFeatures && viewModel.SettingsStore.IsTopmost;
                if (e.PropertyName == "Disabled")
                {
                    ShowUpgradeRequired("Topmost");
                    return;
                }
            }
            else if (sender == UpgradeFeaturesSwitch)
            {
                viewModel.SettingsStore.IsUpgradeFeatures = UpgradeFeaturesSwitch.IsOn;
                // Re-evaluates the other switches at once, so changing the upgrade flag locks or
                // unlocks them without reloading the view.
                UpdateDisabled();
            }
        }

        /// <summary>
        /// Handles the "Toggle" notification, raised before a switch's state changes. For the
        /// passcode and account-authentication switches, this is where the change is routed through
        /// an extra step.
        /// </summary>
        private void Switch_PropertyChanging(object sender, System.ComponentModel.PropertyChangingEventArgs e)
        {
            if (e.PropertyName == "Toggle")
            {
                if (sender == PasscodeSwitch)
                {
                    SettingsViewModel viewModel = (SettingsViewModel)this.DataContext;

                    // The mode comes from the state before the toggle: on means the passcode is
                    // being removed, off means a new one is set. It is written to NavigationStore
                    // before the navigate command runs.
                    viewModel.NavigationStore.PasscodeMode = PasscodeSwitch.IsOn ? "remove" : "new";
                    viewModel.NavigationStore.NavigationBarViewModel.NavigatePasscodeCommand.Execute(null);
                }
                else if (sender == AccountAuthenticationSwitch)
                {
                    SettingsViewModel viewModel = (SettingsViewModel)this.DataContext;

                    // The dialog mode follows the current state: "unlock_passcode" when the switch
                    // is on, "lock_passcode" when it is off.
                    AuthWindow passcodeAuthWindow = new AuthWindow(AccountAuthenticationSwitch.IsOn ? "unlock_passcode" : "lock_passcode");
                    if (IsTopmostWindow())
                    {
                        passcodeAuthWindow.Topmost = true;
                    }
                    bool response = passcodeAuthWindow.ShowDialog().Value;
                    if (response)
                    {
                        // Only a true dialog result flips the switch, copies it to the store and
                        // saves the settings at once. A false result leaves the switch and the
                        // store as they were.
                        AccountAuthenticationSwitch.IsOn = !AccountAuthenticationSwitch.IsOn;
                        viewModel.SettingsStore.IsAccountAuthentication = AccountAuthenticationSwitch.IsOn;
                        viewModel.SettingsStore.SaveToUserStorage();
                    }
                }
            }
        }

        private bool IsTopmostWindow()
        {
            SettingsViewModel viewModel = (SettingsViewModel)this.DataContext;
            // Lets the dialogs opened from this view follow the store's topmost state, so they can
            // be shown above the main window.
            return viewModel.SettingsStore.IsTopmostWindow();
        }

        private void backupButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsViewModel viewModel = (SettingsViewModel)this.DataContext;

            // Backup is gated on the upgrade flag before any dialog opens.
            if (!viewModel.SettingsStore.IsUpgradeFeatures){
                ShowUpgradeRequired("Backup");
                return;
            }

            // The JSON is taken before the save dialog, so it reflects the cards as they were when
            // the button was clicked.
            string jsonString = viewModel.CardStore.GetJsonString();

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Encrypted PEM Files (*.pem)|*.pem";
            if (saveFileDialog.ShowDialog() == true)
            {
                PasswordForm passwordForm = new PasswordForm();
                passwordForm.SetTitleText("Enter passphrase to encrypt backup data.");
                passwordForm.SubTitle = "Backup";
                if (IsTopmostWindow()){
                    passwordForm.Topmost = true;
                }

                if (passwordForm.ShowDialog() == true)
                {
                    string passphrase = passwordForm.Passphrase();

                    // Each SetCryptoKey is paired with ReleaseCryptoKey below on both the success
                    // and the failure branch; a failed file write is caught before the release.
                    DllCommand.SetCryptoKey(passphrase, (uint)passphrase.Length);

                    // The output buffer is a string of NUL characters twice the JSON's length,
                    // passed by ref for DllCommand to fill; outLength is overwritten by the call.
                    // Example: 500 characters of JSON give a 1000-character buffer.
                    uint outLength = (uint)jsonString.Length * 2;
                    string outStr = new string('\0', (int)outLength);

                    // Only a return of 0 counts as success. Any other value shows the failure
                    // message and writes no file.
                    if (DllCommand.EncryptB64(jsonString, (uint)jsonString.Length, ref outStr, out outLength, 1, 72) == 0)
                    {
                        // The encrypted text is framed by a begin line and an end line joined with
                        // "\n". Restore looks for exactly these markers at the very start and the
                        // very end of the file.
                        string contents = "---BEGIN ENCRYPTED OTP TOKENS---" + "\n" + outStr + "\n" + "---END ENCRYPTED OTP TOKENS---";

                        try
                        {
                            File.WriteAllText(saveFileDialog.FileName, contents);

                            MessageBoxEx.Show(null, "Encrypted credentials data was stored to the PEM file.", "Backup");
                        }
                        catch (Exception err)
                        {
                            Console.WriteLine(err.Message);
                            MessageBoxEx.Show(null, "Backup has failed.", "Backup");
                        }
                    }
                    else
                    {
                        MessageBoxEx.Show(null, "Backup has failed.", "Backup");
                    }
                    DllCommand.ReleaseCryptoKey();
                }
                else
                {
                    MessageBoxEx.Show(null, "The backup has been canceled.", "Backup");
                }
            }
        }

        private void restoreButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsViewModel viewModel = (SettingsViewModel)this.DataContext;

            if (!viewModel.SettingsStore.IsUpgradeFeatures){
                ShowUpgradeRequired("Restore");
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Encrypted PEM Files (*.pem)|*.pem";
            if (openFileDialog.ShowDialog() == true)
            {
                string fileName = openFileDialog.FileName;
                try
                {
                    string encryptedStr = File.ReadAllText(fileName);
                    // The begin marker must open the file and the end marker must close it with
                    // nothing after it. A trailing newline or any extra text leads to the
                    // incompatible-format message.
                    if (encryptedStr.StartsWith("---BEGIN ENCRYPTED OTP TOKENS---") && encryptedStr.EndsWith("---END ENCRYPTED OTP TOKENS---"))
                    {
                        // Strips the 32-character begin marker, then the 30-character end marker.
                        // Example: a file written by backup holds marker, "\n", N encrypted
                        // characters, "\n", marker; N + 2 characters remain, both newlines
                        // included, and all of them are passed to DecryptB64.
                        encryptedStr = encryptedStr.Substring("---BEGIN ENCRYPTED OTP TOKENS---".Length, encryptedStr.Length - "---BEGIN ENCRYPTED OTP TOKENS---".Length);
                        encryptedStr = encryptedStr.Substring(0, encryptedStr.Length - "---END ENCRYPTED OTP TOKENS---".Length);

                        PasswordForm passwordForm = new PasswordForm();
                        passwordForm.SetTitleText("Enter the passphrase to decrypt the backup data for data restoration.");
                        passwordForm.SubTitle = "Restore";
                        // Unlike backup, restore hides the second passphrase field through
                        // HidePassphrase2.
                        passwordForm.HidePassphrase2();
                        if (IsTopmostWindow()){
                            passwordForm.Topmost = true;
                        }

                        if (passwordForm.ShowDialog() == true)
                        {
                            string passphrase = passwordForm.Passphrase();

                            DllCommand.SetCryptoKey(passphrase, (uint)passphrase.Length);

                            // The decrypt buffer is sized to the encrypted text's length and
                            // filled by DecryptB64 through ref.
                            uint outLength = (uint)encryptedStr.Length;
                            string decryptedStr = new string('\0', (int)outLength);

                            if (DllCommand.DecryptB64(encryptedStr, (uint)encryptedStr.Length, ref decryptedStr, out outLength, 1) == 0)
                            {
                                // Confirmation is asked only after decryption succeeds, so a
                                // failed decryption is reported before any existing data is at
                                // stake. Answering No still reaches the ReleaseCryptoKey call
                                // below.
                                if (MessageBoxEx.Show(null, "Are you sure you want to restore credentials data?\n\nCAUTION: Restoring the data will delete the current data. This operation cannot be undone.", "Restore", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    int dataCount = viewModel.CardStore.ReadOTPDataFromJsonString(decryptedStr);
                                    // The checks run left to right and stop at the first failure.
                                    // A negative count from ReadOTPDataFromJsonString skips the
                                    // save, and a failed save skips the reload. The count is the
                                    // number shown in the success message.
                                    if (dataCount >= 0 && viewModel.CardStore.SaveToUserStorage() && viewModel.CardStore.LoadFromUserStorage())
                                    {
                                        string message = string.Format("Successfully restored {0} credentials data.", dataCount);
                                        MessageBoxEx.Show(null, message, "Restore");
                                        // The null-conditional call skips navigation when
                                        // NavigateCardCommand is null.
                                        viewModel.NavigationStore.NavigationBarViewModel.NavigateCardCommand?.Execute(null);
                                    }
                                    else
                                    {
                                        MessageBoxEx.Show(null, "Failed to restore credentials data.", "Error");
                                    }
                                }
                            }
                            else
                            {
                                MessageBoxEx.Show(null, "Restore has failed.", "Restore");
                            }
                            DllCommand.ReleaseCryptoKey();
                        }
                        else
                        {
                            MessageBoxEx.Show(null, "The restore operation was canceled", "Cancel");
                        }
                    }
                    else
                    {
                        MessageBoxEx.Show(null, "The file format is not compatible with the OTP account backup format. Please ensure that you are attempting to restore an OTP backup file.", "Restore");
                    }
                }
                catch (Exception err)
                {
                    // Exceptions from reading the file or from the later steps end in one generic
                    // message; the details go only to the console.
                    Console.WriteLine(err.Message);
                    MessageBoxEx.Show(null, "Failed to restore OTP account data.", "Error");
                }
            }
        }

        /// <summary>
        /// As an async void event handler, it keeps the UI responsive during the request. Each
        /// await resumes on the UI thread's context, so the message boxes can be shown afterwards.
        /// </summary>
        private async void CheckUpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            // The running version is a hard-coded string. It is both compared with the downloaded
            // version and used to build the request path.
            string version = "1.0.1.5";
            if (version != null)
            {
                using HttpClient httpClient = new HttpClient();

                httpClient.BaseAddress = new Uri("https://cdn.galvotix.org");

                // No-cache asks caches along the way to revalidate, so a stale copy of the version
                // file is not served.
                httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true
                };

                // The version file is looked up in a folder named after the current version,
                // relative to BaseAddress.
                var filePath = "authenticator/v" + version + "/version.txt";
                try
                {
                    // Send the request and get the response
                    using (HttpResponseMessage response = await httpClient.GetAsync(filePath))
                    {
                        // The body is read whatever the status code. An error page that does not
                        // parse as a version ends in the "no update" message, not the failure one.
                        string? latestVersion = await response.Content.ReadAsStringAsync();
                        if (latestVersion != null)
                        {
                            latestVersion = latestVersion.Trim();
                            // Only a strictly newer version shows the prompt, and Version compares
                            // component by component. Example: a trimmed body of "2.0" parses and
                            // is greater than any 1.x version, so the prompt appears; an equal or
                            // lower version shows "no update".
                            if (Version.TryParse(latestVersion, out Version? newVersion) && newVersion > Version.Parse(version))
                            {
                                string message = "Current Version : " + version + "\n"
                                               + "New version : " + latestVersion;
                                if (MessageBoxEx.Show(
                                        "An updated version is now available. Would you like to visit update site for more informations?" + "\n"
                                        + "\n"
                                        + message, 
                                        "Update",
                                        MessageBoxButton.YesNo, 
                                        MessageBoxImage.Information
                                ) == MessageBoxResult.Yes){
                                    // UseShellExecute is needed for Process.Start to open a URL in
                                    // the default browser on .NET Core and later, where it
                                    // defaults to false.
                                    var process = new System.Diagnostics.ProcessStartInfo("https://www.galvotix.com/#/windows")
                                    {
                                        UseShellExecute = true,
                                    };
                                    System.Diagnostics.Process.Start(process);
                                }
                            }
                            else
                            {
                                MessageBoxEx.Show("No available updated version.", "galvotix.com", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            MessageBoxEx.Show("No available updated version.", "galvotix.com", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                catch (Exception err)
                {
                    // Offline or the host cannot be reached.
                    Console.WriteLine(err.Message);
                    // Covers failures such as DNS, connection or timeout errors from GetAsync, as
                    // well as errors reading the body.
                    MessageBoxEx.Show("Failed to check for updates.", "galvotix.com", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }            
        }

        private void OnlineHelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same page as the update prompt, through the shell for the same reason.
            var process = new System.Diagnostics.ProcessStartInfo("https://www.galvotix.com/#/windows")
            {
                UseShellExecute = true,
            };
            System.Diagnostics.Process.Start(process);
        }

        private void DataLocationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new helper is created on each click. Any exception from it is shown with its
                // message instead of escaping the handler.
                var helper = new DataMigrationHelper();
                helper.ShowAllDataLocations();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(null, $"An error occurred while displaying data location information:\n{ex.Message}", "Error");
            }
        }

        private void MigrationLogButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as the data-location button: a fresh helper per click, with errors
                // shown in a message box.
                var helper = new DataMigrationHelper();
                helper.ShowMigrationLog();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(null, $"An error occurred while displaying migration log:\n{ex.Message}", "Error");
            }
        }
    }
}
