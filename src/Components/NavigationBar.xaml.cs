/*
 * Handles the navigation bar buttons, reaching the shared NavigationStore and CardStore through
 * the NavigationBarViewModel set as DataContext. The QR button hides the main window and shows a
 * topmost scan window that is given the main window. Add clears the current card before navigating
 * to the add screen. Close either hides the main window and marks the passcode as needed, or steps
 * back, depending on the current screen and the sender. Back picks the previous screen from the
 * screen name and the passcode mode.
 */
using System.Windows;
using System.Windows.Controls;
using GALVOTIX.Authenticator.ViewModels;

namespace GALVOTIX.Authenticator.Components
{
    /// <summary>
    /// Interaction logic for NavigationBar.xaml
    /// </summary>
    public partial class NavigationBar : UserControl
    {
        public NavigationBar()
        {
            InitializeComponent();
        }

        private void QrScan_Button_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws if DataContext is not a NavigationBarViewModel, and every handler
            // here relies on that binding.
            NavigationBarViewModel navigationBarViewModel = (NavigationBarViewModel)base.DataContext;
            MainWindow mainWindow = navigationBarViewModel.NavigationStore.MainWindow;
            mainWindow.Visibility = Visibility.Hidden;

            // The main window is hidden rather than closed, and the scan window is given a
            // reference to it.
            QrScanWindow qrScanWindow = new QrScanWindow();
            qrScanWindow.mainWindow = mainWindow;
            qrScanWindow.Show();
            qrScanWindow.BringIntoView();
            qrScanWindow.Topmost = true;
            qrScanWindow.Activate();
        }

        private void Add_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationBarViewModel navigationBarViewModel = (NavigationBarViewModel)base.DataContext;
            navigationBarViewModel.NavigationStore.CurrentCard = null;

            navigationBarViewModel.NavigateAddCommand.Execute(null);
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationBarViewModel? navigationBarViewModel = (NavigationBarViewModel)base.DataContext;
            MainWindow mainWindow = navigationBarViewModel.NavigationStore.MainWindow;

            bool isClose = false;
            bool isBackStep = false;

            // The card list, and the passcode screen with an empty mode, close the window.
            // Settings, Add, Export and the passcode screen in any other mode step back. Any other
            // screen name does nothing unless the sender is CloseButton.
            if(navigationBarViewModel.NavigationStore.CurrentViewModelName == "CardViewModel")
            {
                isClose = true;
            }
            else if (navigationBarViewModel.NavigationStore.CurrentViewModelName == "PasscodeViewModel")
            {
                if(navigationBarViewModel.NavigationStore.PasscodeMode == "")
                {
                    isClose = true;
                }
                else
                {
                    isBackStep = true;
                }
            }
            else if (navigationBarViewModel.NavigationStore.CurrentViewModelName == "SettingsViewModel")
            {
                isBackStep = true;
            }
            else if (navigationBarViewModel.NavigationStore.CurrentViewModelName == "AddViewModel")
            {
                isBackStep = true;
            }
            else if (navigationBarViewModel.NavigationStore.CurrentViewModelName == "ExportViewModel")
            {
                isBackStep = true;
            }
            
            // The dedicated CloseButton always hides the window on any screen. Other senders
            // follow the screen rules above.
            if(sender == this.CloseButton)
            {
                isClose = true;
                isBackStep = false;
            }
            
            if (isClose)
            {
                // The flag that the passcode is needed again is set before the window is hidden.
                navigationBarViewModel.NavigationStore.IsNeedPasscode = true;
                mainWindow.Hide();
            }

            if (isBackStep)
            {
                Back_Button_Click(sender, e);
            }
        }

        private void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationBarViewModel navigationBarViewModel = (NavigationBarViewModel)base.DataContext;
            // Back from Export goes to the add screen, not to the card list.
            if (navigationBarViewModel.NavigationStore.CurrentViewModelName == "ExportViewModel")
            {
                navigationBarViewModel.NavigateAddCommand?.Execute(null);
                return;
            }
            else if (navigationBarViewModel.NavigationStore.PasscodeMode == "new" || 
                navigationBarViewModel.NavigationStore.PasscodeMode == "remove")
            {
                // Leaving the "new" or "remove" passcode mode clears the mode and returns to
                // Settings. Every other case returns to the card list.
                navigationBarViewModel.NavigationStore.PasscodeMode = "";
                navigationBarViewModel.NavigateSettingsCommand?.Execute(null);
                return;
            }
            navigationBarViewModel.NavigateCardCommand?.Execute(null);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationBarViewModel navigationBarViewModel = (NavigationBarViewModel)base.DataContext;
            // Each click flips the card store's reorder mode between on and off.
            if (navigationBarViewModel.CardStore.GetReorderMode())
                navigationBarViewModel.CardStore.SetReorderMode(false);
            else
                navigationBarViewModel.CardStore.SetReorderMode(true);
        }
    }
}
