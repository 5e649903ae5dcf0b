using System.Windows;
using System.Windows.Controls;
using GALVOTIX.Authenticator.Commands;
using GALVOTIX.Authenticator.Components;
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.ViewModels;

namespace GALVOTIX.Authenticator.Views
{
    /// <summary>
    /// Sets ("new"), removes ("remove") or asks for ("") the passcode, by NavigationStore.PasscodeMode.
    /// While account authentication is on, unlocking takes the Windows account's password.
    /// </summary>
    public partial class PasscodeView : UserControl
    {
        public PasscodeView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PasscodeViewModel viewModel = (PasscodeViewModel)this.DataContext;
            string mode = viewModel.NavigationStore.PasscodeMode;
            if (mode == "new")
            {
                PromptTextBlock.Text = "Enter a new passcode.";
            }
            else if (mode == "remove")
            {
                PromptTextBlock.Text = "Enter the current passcode to remove it.";
            }
            else
            {
                PromptTextBlock.Text = viewModel.SettingsStore.IsAccountAuthentication ? "Enter your account password." : "Enter the passcode.";
            }
            // The second box is shown only for "new", the one mode where OkButton compares the two
            // boxes.
            PasscodeInput2Panel.Visibility = mode == "new" ? Visibility.Visible : Visibility.Collapsed;
            PasscodeInput1.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            PasscodeViewModel viewModel = (PasscodeViewModel)this.DataContext;
            NavigationStore navigationStore = viewModel.NavigationStore;
            string passcode = PasscodeInput1.Password;

            if (navigationStore.PasscodeMode == "new")
            {
                // An empty passcode is refused even when both boxes are empty and so match.
                if (passcode.Length == 0 || passcode != PasscodeInput2.Password)
                {
                    ShowRetry("Please enter the same passcode in both boxes.");
                    return;
                }
                viewModel.PasscodeStore.SaveToUserPasscode(passcode);
                viewModel.SettingsStore.IsPasscode = true;
                // Setting a passcode also counts as unlocked for this session.
                navigationStore.IsNeedPasscode = false;
                // Resetting the mode to "" means the next load of this view asks for the passcode.
                navigationStore.PasscodeMode = "";
                navigationStore.NavigationBarViewModel.NavigateSettingsCommand.Execute(null);
            }
            else if (navigationStore.PasscodeMode == "remove")
            {
                // Removing always checks the stored passcode, even while account authentication is
                // on.
                if (passcode.Length == 0 || !viewModel.PasscodeStore.IsSamePasscode(passcode))
                {
                    ShowRetry("Please enter the correct passcode.");
                    return;
                }
                viewModel.PasscodeStore.RemoveUserPasscode();
                viewModel.SettingsStore.IsPasscode = false;
                navigationStore.PasscodeMode = "";
                navigationStore.NavigationBarViewModel.NavigateSettingsCommand.Execute(null);
            }
            else
            {
                // The length check short-circuits, so empty input never reaches the Windows check
                // or the store. The Windows check uses the current identity's name.
                bool ok = passcode.Length > 0 && (viewModel.SettingsStore.IsAccountAuthentication
                    ? WindowsAuth.ValidateUsernameAndPassword(System.Security.Principal.WindowsIdentity.GetCurrent().Name, WindowsAuth.MakeSecureString(passcode))
                    : viewModel.PasscodeStore.IsSamePasscode(passcode));
                if (!ok)
                {
                    ShowRetry(viewModel.SettingsStore.IsAccountAuthentication ? "Please enter the correct account password." : "Please enter the correct passcode.");
                    return;
                }
                // This flag is cleared only after a successful check.
                navigationStore.IsNeedPasscode = false;
                navigationStore.NavigationBarViewModel.NavigateCardCommand.Execute(null);
            }
        }

        /// <summary>
        /// Both boxes are cleared so that a retry never starts from the rejected text.
        /// </summary>
        private void ShowRetry(string text)
        {
            MessageBoxEx.Show(null, text, "Passcode");
            PasscodeInput1.Clear();
            PasscodeInput2.Clear();
            PasscodeInput1.Focus();
        }
    }
}
