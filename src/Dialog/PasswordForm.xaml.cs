using System.Windows;
using GALVOTIX.Authenticator.Commands;

namespace GALVOTIX.Authenticator.Dialog
{
    /// <summary>
    /// Asks for a passphrase, twice unless HidePassphrase2 was called; OK only closes the form
    /// with a passphrase that is not empty and, when asked twice, typed the same both times.
    /// </summary>
    public partial class PasswordForm : Window
    {
        public PasswordForm()
        {
            InitializeComponent();
            PassphraseInput1.Focus();
        }

        public string SubTitle
        {
            get => SubTitleTextBlock.Text;
            set => SubTitleTextBlock.Text = value;
        }

        public void SetTitleText(string text)
        {
            TitleTextBlock.Text = text;
        }

        public void HidePassphrase2()
        {
            Passphrase2Panel.Visibility = Visibility.Collapsed;
        }

        public string Passphrase()
        {
            return PassphraseInput1.Password;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (PassphraseInput1.Password.Length == 0)
            {
                MessageBoxEx.Show(this, "Please enter the passphrase.", SubTitle);
                PassphraseInput1.Focus();
                return;
            }
            if (Passphrase2Panel.Visibility == Visibility.Visible && PassphraseInput1.Password != PassphraseInput2.Password)
            {
                MessageBoxEx.Show(this, "The passphrases do not match.", SubTitle);
                PassphraseInput2.Focus();
                return;
            }
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
