/*
 * Asks for the current Windows account's password and sets DialogResult to true only when it
 * validates for that account. The mode string passed in chooses the heading for turning passcode
 * locking on or off. EndInit fills in the heading and account name after the XAML loads, and OK or
 * Enter runs the check under a wait cursor.
 */
using GALVOTIX.Authenticator.Commands;
using GALVOTIX.Authenticator.Components;
using System.Security;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GALVOTIX.Authenticator;

/// <summary>
/// Interaction logic for AuthWindow.xaml
/// </summary>
public partial class AuthWindow : Window
{
    /// <summary>
    /// Compared against two known values in EndInit; any other value, including the empty default,
    /// keeps the heading from the XAML.
    /// </summary>
    string authMode = "";
    string accountName = "";

    public AuthWindow()
    {
        InitializeComponent();
    }

    public AuthWindow(string authMode)
    {
        // Set before InitializeComponent because loading the XAML ends by calling EndInit, which
        // reads it.
        this.authMode = authMode;

        InitializeComponent();
    }

    public override void EndInit()
    {
        base.EndInit();

        if (authMode == "lock_passcode")
        {
            TitleTextBlock.Text = "To verify your passcode using your login account, you need to verify your account.";
        }
        else if (authMode == "unlock_passcode")
        {
            TitleTextBlock.Text = "Account verify is required to turn off account authentication mode.";
        }

        this.accountName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
        AccountName.Text = this.accountName;
        PasswordInput.Focus();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        var password = PasswordInput.Password;

        // An empty password is rejected before any account check.
        if (password.Length == 0)
        {
            MessageBoxEx.Show(this, "Please enter your account password.", "Account");
            PasswordInput.Focus();
            return;
        }

        // The previous override is saved so it can be restored after the blocking validation.
        var prevCursor = System.Windows.Input.Mouse.OverrideCursor;
        System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
        var securePassword = WindowsAuth.MakeSecureString(password);
        var ok = WindowsAuth.ValidateUsernameAndPassword(accountName, securePassword);
        System.Windows.Input.Mouse.OverrideCursor = prevCursor;
        if (ok)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            this.DialogResult = ok;
        }
        else
        {
            MessageBoxEx.Show(this, "Please enter the correct account password..", "Account");
            // Selecting the text lets the user retype over it without clearing it first.
            PasswordInput.SelectAll();
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
    }

    private void Password_Input_Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        PasswordInput.Focus();
    }

    private void PasswordInput_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter with an empty box is ignored instead of showing the empty-password message.
        // Handled keeps the key from reaching other handlers.
        if (e.Key == Key.Enter && PasswordInput.Password.Length > 0)
        {
            e.Handled = true;

            OkButton_Click(sender, e);
        }
    }
}
