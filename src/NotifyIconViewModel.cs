using System.Windows;
using System.Windows.Input;
using GALVOTIX.Authenticator.ViewModels;

namespace GALVOTIX.Authenticator
{
    public class NotifyIconViewModel
    {
        /// <summary>
        /// Shows a window, if none is already open.
        /// </summary>
        public ICommand ShowWindowCommand
        {
            get
            {
                // A new command object is built on every get.
                return new DelegateCommand
                {
                    CommandAction = () =>
                    {
                        //https://stackoverflow.com/questions/3749044/wpf-recover-the-main-window-after-it-has-been-closed
                        if (Application.Current.MainWindow == null)
                        {
                            var app = (App)Application.Current;
                            app.NewMainWindow();
                        }
                        else
                        if (Application.Current.MainWindow.Content == null)
                        {
                            var app = (App)Application.Current;
                            app.NewMainWindow();
                        }
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                        Application.Current.MainWindow.BringIntoView();
                    }
                };
            }
        }

        /// <summary>
        /// Hides the main window. This command is only enabled if a window is open.
        /// </summary>
        public ICommand HideWindowCommand
        {
            get
            {
                // CanExecute is evaluated on request, so the menu item follows the window's
                // current visibility.
                return new DelegateCommand
                {
                    CanExecuteFunc = () => Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible,
                    CommandAction = () =>
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            // As the Close button and auto hide do, so that the passcode is asked
                            // for when the window comes back.
                            if (Application.Current.MainWindow.DataContext is MainViewModel mainViewModel)
                            {
                                mainViewModel.NavigationStore.IsNeedPasscode = true;
                            }
                            Application.Current.MainWindow.Hide();
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Shuts down the application.
        /// </summary>
        public ICommand ExitApplicationCommand
        {
            get
            {
                return new DelegateCommand { CommandAction = () => Application.Current.Shutdown() };
            }
        }
    }
}
