/*
 * Hosts the main window and runs its auto-hide countdown. A one-second timer lowers the view
 * model's AutoHideProgressBarValue from 100, shows a countdown near the end, and at zero hides the
 * window and marks that the passcode is needed. Mouse moves, presses, drags, resizes and
 * activation all call ResetAutoHideTimer, which sets the value back to 100 and then starts or
 * stops the timer according to the settings. Every move or resize writes the window bounds into
 * the SettingsStore. The constructor reads those bounds back and WindowPositionCheck pulls them
 * onto the screen.
 */
using GALVOTIX.Authenticator.Components;
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.ViewModels;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GALVOTIX.Authenticator
{
  /// <summary>
  /// MainWindow.xaml 的互動邏輯
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Cached in Window_Loaded. ResetAutoHideTimer does nothing while it is still null, but the
    /// other handlers read DataContext afresh each time.
    /// </summary>
    private MainViewModel mainViewModel;
    DispatcherTimer autoHideTimer = new DispatcherTimer();
    public MainWindow(SettingsStore settingsStore)
    {
      InitializeComponent();
      SetVersionInfo();

      // One tick per second, so a full countdown from 100 lasts about 100 seconds, plus the 500 ms
      // hide delay.
      this.autoHideTimer.Interval = TimeSpan.FromSeconds(1);
      this.autoHideTimer.Tick += this.AutoHideTimer_Tick;

      // A stored size of 0 by 0 means no saved placement, and the window is centered. Otherwise
      // the saved bounds are restored and then clamped to the screen.
      if (settingsStore == null || (settingsStore.MainWindowWidth == 0 && settingsStore.MainWindowHeight == 0))
      {
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }
      else
      {
        Left = settingsStore.MainWindowLeft;
        Top = settingsStore.MainWindowTop;
        Width = settingsStore.MainWindowWidth;
        Height = settingsStore.MainWindowHeight;
        WindowPositionCheck();
      }
    }

    /// <summary>
    /// Shows the file version of the running assembly. A fixed text is used instead when that
    /// version is empty or reading it throws.
    /// </summary>
    private void SetVersionInfo()
    {
      try
      {
        var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        if (!string.IsNullOrEmpty(fileVersionInfo.FileVersion))
        {
          VersionTextBlock.Text = "v" + fileVersionInfo.FileVersion;
        }
        else
        {
          VersionTextBlock.Text = "v1.0.1.5";
        }
      }
      catch
      {
        VersionTextBlock.Text = "v1.0.1.5";
      }
    }

    /// <summary>
    /// Clamps the window into its screen's device bounds, left and top first, then right and
    /// bottom. A window larger than the screen therefore ends up aligned to the right or bottom
    /// edge. For example, with bounds 0 to 1920, Left 1800 and Width 400, Left becomes 1520.
    /// </summary>
    private void WindowPositionCheck()
    {
      WpfScreen screen = WpfScreen.GetScreenFrom(this);
      System.Windows.Rect bounds = screen.DeviceBounds;
      if (Left < bounds.Left)
      {
        Left = bounds.Left;
      }
      if (Top < bounds.Top)
      {
        Top = bounds.Top;
      }
      if (Left + Width > bounds.Right)
      {
        Left = bounds.Right - Width;
      }
      if (Top + Height > bounds.Bottom)
      {
        Top = bounds.Bottom - Height;
      }
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      if (DataContext != null)
      {
        mainViewModel = (MainViewModel)DataContext;
      }
    }
    private void AutoHideTimer_Tick(object sender, EventArgs e)
    {
      MainViewModel mainViewModel = (MainViewModel)DataContext;
      if (mainViewModel == null)
      {
        return;
      }

      // Counting runs only while both IsAutohide and IsUpgradeFeatures are set. Otherwise the else
      // branch resets the value to 100 and stops the timer.
      if (mainViewModel.SettingsStore.IsAutohide && mainViewModel.SettingsStore.IsUpgradeFeatures)
      {
        mainViewModel.AutoHideProgressBarValue -= 1;
        // Starting from 100, tick n leaves 100 − n. The "(5)" countdown appears on tick 95, and
        // tick 100 reaches 0, stops the timer and hides the window 500 ms later.
        if (mainViewModel.AutoHideProgressBarValue < 1)
        {
          AutoHidingText.Text = "Auto hiding.";
          mainViewModel.AutoHideProgressBarValue = 0;
          this.autoHideTimer.Stop();
          this.AutoHide(500);
        }
        else if (mainViewModel.AutoHideProgressBarValue < 6)
        {
          AutoHidingText.Text = "Auto hiding... (" + mainViewModel.AutoHideProgressBarValue.ToString() + ")";
          AutoHidingTextPanel.Visibility = Visibility.Visible;
        }
        else
        {
          // Above 5 the panel stays hidden, which also clears any countdown left from an earlier
          // run.
          AutoHidingText.Text = "";
          AutoHidingTextPanel.Visibility = Visibility.Hidden;
        }
      }
      else
      {
        AutoHidingText.Text = "";
        AutoHidingTextPanel.Visibility = Visibility.Hidden;
        mainViewModel.AutoHideProgressBarValue = 100;
        this.autoHideTimer.Stop();
      }
    }
    /// <summary>
    /// Clears the countdown and sets the value back to 100. A Task continuation runs off the UI
    /// thread, so after a 10 ms delay the work is posted through Dispatcher.BeginInvoke at
    /// Background priority.
    /// </summary>
    public void ResetAutoHideTimer()
    {
      // Before Window_Loaded the field is null and the call is ignored.
      if (mainViewModel == null)
      {
        return;
      }

      Task.Delay(10).ContinueWith(_ => // _ は引数無しの省略
      {
        Dispatcher.BeginInvoke(
        DispatcherPriority.Background,
        new Action(delegate
        {
          AutoHidingText.Text = "";
          AutoHidingTextPanel.Visibility = Visibility.Hidden;
          mainViewModel.AutoHideProgressBarValue = 100;
          // The timer restarts only when both settings allow auto-hide, so turning either off
          // stops the countdown at the next reset.
          if (mainViewModel.SettingsStore.IsAutohide && mainViewModel.SettingsStore.IsUpgradeFeatures)
          {
            this.autoHideTimer.Start();
          }
          else
          {
            this.autoHideTimer.Stop();
          }
        }));
      });
    }
    /// <summary>
    /// Stops the countdown and shows a hiding notice, then after msec milliseconds hides the window
    /// on the UI thread.
    /// </summary>
    public void AutoHide(int msec)
    {
      this.autoHideTimer.Stop();
      this.AutoHidingText.Text = "Auto hiding...";
      this.AutoHidingTextPanel.Visibility = Visibility.Visible;

      Task.Delay(msec).ContinueWith(_ => // _ は引数無しの省略
      {
        Dispatcher.BeginInvoke(
        DispatcherPriority.Background,
        new Action(delegate
        {
          MainViewModel mainViewModel = (MainViewModel)DataContext;
          if (mainViewModel != null)
          {
            // Setting IsNeedPasscode here makes Window_Activated open the passcode screen when the
            // window is shown again, if passcode and upgrade features are both on.
            mainViewModel.NavigationStore.IsNeedPasscode = true;
          }
          AutoHidingText.Text = "";
          AutoHidingTextPanel.Visibility = Visibility.Hidden;
          Hide();
        }));
      });
    }

    private void Window_Activated(object sender, EventArgs e)
    {
      this.AutoHidingText.Text = "";
      this.AutoHidingTextPanel.Visibility = Visibility.Hidden;

      // The reset is posted with a delay, so it runs after the rest of this handler.
      // ResetAutoHideTimer then adds its own 10 ms delay.
      Task.Delay(10).ContinueWith(t =>
      {
        Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(delegate
                {
                  ResetAutoHideTimer();
                }));
      });

      MainViewModel mainViewModel = (MainViewModel)DataContext;
      if (mainViewModel != null)
      {
        mainViewModel.Activated();

        if (mainViewModel.SettingsStore.IsUpgradeFeatures && mainViewModel.SettingsStore.IsPasscode && mainViewModel.NavigationStore.IsNeedPasscode)
        {
          // Unlock mode: a "new" or "remove" left by a hide would let Back leave the screen.
          mainViewModel.NavigationStore.PasscodeMode = "";
          mainViewModel.NavigationStore.NavigationBarViewModel.NavigatePasscodeCommand.Execute(null);
        }

        // Topmost is worked out again on each activation, so a changed setting takes effect the
        // next time the window is activated.
        Topmost = mainViewModel.SettingsStore.IsUpgradeFeatures && mainViewModel.SettingsStore.IsTopmost;
      }
      // The position is clamped to the current screen on every activation, not only at
      // construction.
      WindowPositionCheck();
    }

    private void Window_Deactivated(object sender, EventArgs e)
    {
      MainViewModel mainViewModel = (MainViewModel)DataContext;
      if (mainViewModel != null)
      {
        mainViewModel.Deactivated();
      }
    }

    /// <summary>
    /// A press anywhere on the window resets the countdown and starts a drag. DragMove returns only
    /// when the button is released.
    /// </summary>
    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ButtonState == MouseButtonState.Pressed)
      {
        ResetAutoHideTimer();
        this.DragMove();
      }
    }

    private void Window_MouseMove(object sender, MouseEventArgs e)
    {
      ResetAutoHideTimer();
    }

    /// <summary>
    /// Each move stores all four bounds, so the settings hold the latest placement for the
    /// constructor to restore.
    /// </summary>
    private void Window_LocationChanged(object sender, EventArgs e)
    {
      ResetAutoHideTimer();
      MainViewModel mainViewModel = (MainViewModel)DataContext;
      if (mainViewModel != null)
      {
        mainViewModel.SettingsStore.MainWindowLeft = Left;
        mainViewModel.SettingsStore.MainWindowTop = Top;
        mainViewModel.SettingsStore.MainWindowWidth = Width;
        mainViewModel.SettingsStore.MainWindowHeight = Height;
      }
    }

    /// <summary>
    /// Works like Window_LocationChanged: the new width and height are stored together with the
    /// current position.
    /// </summary>
    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      ResetAutoHideTimer();
      MainViewModel mainViewModel = (MainViewModel)DataContext;
      if (mainViewModel != null)
      {
        mainViewModel.SettingsStore.MainWindowLeft = Left;
        mainViewModel.SettingsStore.MainWindowTop = Top;
        mainViewModel.SettingsStore.MainWindowWidth = Width;
        mainViewModel.SettingsStore.MainWindowHeight = Height;
      }
    }
  }
}
