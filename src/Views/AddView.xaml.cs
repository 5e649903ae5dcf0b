/*
 * Code-behind for the add/edit credential view, working through the AddViewModel it finds in
 * DataContext when loaded. Text edits, combo changes, icon picks and the view model's
 * "ResetAutohideTimer" notification all restart the main window's auto-hide timer. Typing an
 * issuer writes it to the view model and, after a 500 ms debounce, may replace the icon with one
 * looked up in Issuers. The icon dialog returns either an icon name or an image URI, and the image
 * is stored as 50x50 base64. The secret box blocks copy and cut, and Confirm in edit mode pushes
 * the current card through AddCardCommand and saves.
 */
using GALVOTIX.Authenticator.Components;
using GALVOTIX.Authenticator.Models;
using GALVOTIX.Authenticator.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GALVOTIX.Authenticator.Commands;
using Microsoft.Win32;

namespace GALVOTIX.Authenticator.Views
{
    /// <summary>
    /// AddView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AddView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Generation counter for the issuer debounce: each issuer edit increments it, and a
        /// delayed icon update only applies if no newer edit has happened since.
        /// </summary>
        private int TaskNumber = 0;
        /// <summary>
        /// Set only in UserControl_Loaded when DataContext is an AddViewModel; until then
        /// ResetAutohideTimer does nothing.
        /// </summary>
        private AddViewModel? addViewModel = null;
        /// <summary>
        /// Assigned to the secret box so right-click shows no Copy/Cut menu entries.
        /// </summary>
        private System.Windows.Controls.ContextMenu emptyContextMenu = new System.Windows.Controls.ContextMenu();

        #region Ctor
        public AddView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.DataContext is AddViewModel viewModel)
            {
                this.addViewModel = viewModel;
                this.addViewModel.PropertyChanged += AddViewModel_PropertyChanged;
            }

            //
            // Secret 칸에서 복사&붙여 넣기 방지
            //
            this.SecretTextBox.ContextMenu = emptyContextMenu;
        }

        private void AddViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The property name is used as a signal rather than as a value to read.
            if (e.PropertyName == "ResetAutohideTimer")
            {
                ResetAutohideTimer();
            }
        }

        private void ResetAutohideTimer()
        {
            if (this.addViewModel != null)
            {
                var mainWindow = this.addViewModel.NavigationStore.MainWindow;
                mainWindow.ResetAutoHideTimer();
            }
        }

        private void TextBoxTextChangedEventHandler(object sender, TextChangedEventArgs args)
        {
            ResetAutohideTimer();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetAutohideTimer();
        }
        #endregion

        #region Issuer
        private void IssuerChangedEventHandler(object sender, TextChangedEventArgs args)
        {
            if (this.DataContext is AddViewModel viewModel)
            {
                var issuer = this.IssuerTextBox.Text;

                // The icon is looked up for the text as it stands at this keystroke, so the
                // delayed continuation applies the value matching that text.
                var icon = Issuers.FindMember(issuer, viewModel.Icon);
                viewModel.Issuer = issuer;

                //
                // Issuer에 글을 입력하면 global_icon_map 사전에서 이슈어를 찾아
                // 해당되는 아이콘이 있는 경우 이를 자동으로 변경함. 단 0.5초 쓰레드 지연시간이 있으므로
                // 타이핑 중에는 타이머 쓰레드가 중간에 캔슬되어 아이콘이 바뀌지 않고 innocent 아이콘으로 남아있음.
                //
                if (Issuers.IsMember(viewModel.Icon))
                {
                    // Example: typing "a" then "b" within 500 ms sets TaskNumber to 1 then 2; when
                    // the "a" continuation fires it sees 1 != 2 and does nothing, so only the icon
                    // found for "ab" is applied.
                    int currentTaskNumber = ++TaskNumber;

                    // ContinueWith is given no scheduler, so from this UI handler the continuation
                    // runs on a thread-pool thread, and it sets Icon from there.
                    Task.Delay(500).ContinueWith(_ =>
                    {
                        if (currentTaskNumber == TaskNumber)
                        {
                            viewModel.Icon = icon;
                        }
                    });
                }
            }
        }
        #endregion

        #region IconWindow
        /// <summary>
        /// Option 0 means result is an icon name; any other value treats result as the URI of a
        /// local or web image.
        /// </summary>
        public void IconWindowCompletedCallBack(string result, int option)
        {
            if (this.DataContext is AddViewModel viewModel)
            {
                if (option == 0) // icon name
                {
                    viewModel.Icon = result;
                }
                else
                {
                    // Local/Web image
                    BitmapSource? bitmapSource;
                    // Result must be an absolute URI string, since the Uri constructor throws on
                    // one it cannot parse.
                    Uri imageUri = new Uri(result);
                    bitmapSource = new BitmapImage(imageUri);

                    if (bitmapSource != null)
                    {
                        //
                        // 50x50 resize, convert base64 and set value
                        //
                        bitmapSource = ImageUtils.Resize(bitmapSource, 50, 50);

                        string? base64 = ImageUtils.ImageSourceToString(bitmapSource);
                        if (base64 != null)
                        {
                            viewModel.Icon = base64;
                        }
                    }
                }

                ResetAutohideTimer();
            }
        }

        /// <summary>
        /// Builds the icon picker and shows it modally, with IconWindowCompletedCallBack set as its
        /// completion callback.
        /// </summary>
        private void OpenIconWindow()
        {
            IconWindow iconWindow = new IconWindow();

            // The dialog is made topmost only when the settings keep the window topmost, so it can
            // appear above that window.
            if (this.DataContext is AddViewModel viewModel &&
                    viewModel.SettingsStore.IsTopmostWindow())
            {
                iconWindow.Topmost = true;
            }

            iconWindow.CompletedCallback = new TaskCompletedCallBack(IconWindowCompletedCallBack);
            iconWindow.ShowDialog();
        }
        #endregion

        #region
        private void OnClickIconChangeText(object sender, MouseButtonEventArgs e)
        {
            OpenIconWindow();
        }

        private void IssuerIcon_Click(object sender, RoutedEventArgs e)
        {
            OpenIconWindow();
        }
        #endregion

        /// <summary>
        /// AddView를 QR 코드로 내보내기
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Export requires an explicit Yes, because the QR code shows the credential.
            if (MessageBoxEx.Show(null,
                "The QR code contains sensitive credential data. Are you sure you want to display the QR code?",
                "Export",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                addViewModel.NavigationStore.NavigationBarViewModel.NavigateExportCommand.Execute(null);
            }
        }

        /// <summary>
        /// AddView를 카드 리스트에 추가한, 원본은 수정하지 않는다
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            AddViewModel viewModel = (AddViewModel)this.DataContext;
            // Confirm acts only in edit mode with a current card set, which is the card CardView
            // stores before navigating to edit; in add mode this handler does nothing.
            if (viewModel.EditMode == true)
            {
                if (viewModel.NavigationStore.CurrentCard != null)
                {
                    // 카드 리스트에 카드를 변경된 내용으로 업데이트
                    viewModel.AddCardCommand.Execute(viewModel.NavigationStore.CurrentCard);

                    // cards.json 파일에 사본으로 저장
                    viewModel.CardStore.SaveToUserStorage();
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Matches the exact runtime type name, so a subclass of TextBox with another name is
            // ignored.
            if (sender.GetType().Name == "TextBox")
            {
                TextBox textbox = (TextBox)sender;

                // ESC KEY
                if (e.Key == Key.Escape)
                {
                    // Escape clears a non-empty box and is marked handled; on an empty box it is
                    // left unhandled and continues to parent elements.
                    if (textbox.Text.Length > 0)
                    {
                        e.Handled = true;
                        textbox.Text = "";
                    }
                }
            }
        }

        // https://stackoverflow.com/questions/19647245/how-to-prevent-copying-the-text-of-readonly-textbox-wpf
        private void SecretTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Together with the empty context menu, this swallows Ctrl+C and Ctrl+X on the secret
            // box; other keys, including Ctrl+V, pass through.
            if (sender == SecretTextBox)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (e.Key == Key.C || e.Key == Key.X)
                    {
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
