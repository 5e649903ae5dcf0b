/*
 * Sets up the WPF application: it builds a dependency-injection container of shared stores,
 * transient view models and navigation services, opens the main window and tray icon, and keeps a
 * single copy running. A named mutex tells a second start that a copy already exists. That second
 * copy then broadcasts a registered window message and exits. The running copy's thread message
 * filter answers by showing its window or, for a different argument value, shutting down.
 * Navigation services come from factory methods that resolve their view models from the container
 * only when they need them.
 */
using Microsoft.Extensions.DependencyInjection;
using GALVOTIX.Authenticator.Services;
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.ViewModels;
using H.NotifyIcon;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GALVOTIX.Authenticator;

/// <summary>
/// application class
/// </summary>
public partial class App : System.Windows.Application {

    // Taskbar Icon
    private TaskbarIcon? _notifyIcon;

    // Service Provider
    private readonly System.IServiceProvider _serviceProvider;

    /// <summary>
    /// Kept as a field so NewMainWindow, called from the constructor before the provider is built,
    /// can still add the MainWindow registration.
    /// </summary>
    private IServiceCollection services;

    // Held while this copy runs, so that a second start finds it
    private System.Threading.Mutex? _instanceMutex;

    #region API functions

    [DllImport("USER32.DLL", EntryPoint = "FindWindow")]
    public static extern int FindWindow(string lpClassName, string lpWindowName);

    [DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
    private static extern bool SetForegroundWindow(System.IntPtr hWnd);

    [DllImport("USER32.DLL", EntryPoint = "ShowWindowAsync")]
    private static extern bool ShowWindowAsync(System.IntPtr hWnd, int nCmdShow);

    [DllImport("User32.dll", EntryPoint = "FindWindowEx")]
    public static extern System.IntPtr FindWindowEx(System.IntPtr parentWindow, System.IntPtr previousChildWindow, string windowClass, string windowTitle);

    [DllImport("USER32.DLL", EntryPoint = "GetWindowThreadProcessId")]
    private static extern System.IntPtr GetWindowThreadProcessId(System.IntPtr window, out int process);

    [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
    public static extern uint RegisterWindowMessage(string lpString);

    [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
    public static extern bool PostMessage(System.IntPtr hWnd, uint Msg, uint wParam, uint lParam);

    [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
    public static extern bool SendMessage(System.IntPtr hWnd, uint Msg, uint wParam, uint lParam);

    private const int SW_SHOWNORMAL = 1;
    private const int SW_SHOWMINIMIZED = 2;
    private const int SW_SHOWMAXIMIZED = 3;
    /// <summary>
    /// Id returned by RegisterWindowMessage for the app's message name; every process that
    /// registers the same string gets the same id, which is how the filter recognises a message
    /// from a second copy.
    /// </summary>
    private uint message;
    /// <summary>
    /// Handle of the current main window, refreshed by SetMessageHandle whenever the window is
    /// replaced.
    /// </summary>
    private System.IntPtr messageHandle;
    /// <summary>
    /// Used as the target window, it makes PostMessage deliver to all top-level windows.
    /// </summary>
    public const uint HWND_BROADCAST = 0xFFFF;
    #endregion

    /// <summary>
    /// MainWindow must be registered, through NewMainWindow, before BuildServiceProvider, because a
    /// built provider does not see later registrations. The factory lambdas read the
    /// _serviceProvider field when they run, not when they are registered, so they get the built
    /// provider even though the field is still null here.
    /// </summary>
    public App()
    {

        services = new ServiceCollection();

        services.AddSingleton<NavigationStore>();
        services.AddSingleton<CardStore>();
        services.AddSingleton<SettingsStore>();
        services.AddSingleton<PasscodeStore>();

        // The app-wide INavigationService opens the card view; OnStartup calls it to show the
        // first page.
        services.AddSingleton<INavigationService>(s => CreateCardNavigationService(s));

        // Stores come from the root provider and navigation services from s; both give the same
        // singleton stores. CardViewModel gets the route to the add page and AddViewModel gets the
        // route back to cards. This loop does not recurse at construction, because each route
        // resolves its view model only when its delegate is invoked.
        services.AddTransient(s => new CardViewModel(_serviceProvider.GetRequiredService<NavigationStore>(), _serviceProvider.GetRequiredService<CardStore>(), _serviceProvider.GetRequiredService<SettingsStore>(), CreateAddNavigationService(s)));
        services.AddTransient(s => new SettingsViewModel(_serviceProvider.GetRequiredService<NavigationStore>(), _serviceProvider.GetRequiredService<SettingsStore>(), _serviceProvider.GetRequiredService<CardStore>()));
        services.AddTransient(s => new PasscodeViewModel(_serviceProvider.GetRequiredService<NavigationStore>(), _serviceProvider.GetRequiredService<SettingsStore>(), _serviceProvider.GetRequiredService<PasscodeStore>(), _serviceProvider.GetRequiredService<CardStore>(), CreatePasscodeNavigationService(s)));
        services.AddTransient(s => new AddViewModel(_serviceProvider.GetRequiredService<NavigationStore>(), _serviceProvider.GetRequiredService<CardStore>(), _serviceProvider.GetRequiredService<SettingsStore>(), CreateCardNavigationService(s)));
        services.AddTransient(s => new ExportViewModel(_serviceProvider.GetRequiredService<NavigationStore>(), CreateExportNavigationService(s)));

        // Registered as a method group, so each resolve builds a new bar wired with all five
        // routes.
        services.AddTransient(CreateNavigationBarViewModel);

        services.AddSingleton<MainViewModel>();

        // With _serviceProvider still null, this only registers a MainWindow factory; the window
        // itself is made when OnStartup resolves it.
        this.NewMainWindow();

        _serviceProvider = services.BuildServiceProvider();
    }

    /// <summary>
    /// Runs for every message on the UI thread's queue. It acts only on the registered message with
    /// the expected wParam. Of the two accepted lParam values, one shuts the app down and the other
    /// brings back the main window, recreating it if there is none. Any other message is left for
    /// normal dispatch.
    /// </summary>
    private void ComponentDispatcher_ThreadFilterMessage(ref MSG msg, ref bool handled)
    {
        if (msg.message == message
            && msg.wParam.ToInt64() == 827076)
        {
            if (msg.lParam.ToInt64() == 787878
                || msg.lParam.ToInt64() == 787879)
            {
                // Try to shut down
                if( msg.lParam.ToInt64() == 787879 ) {
                    Current.Shutdown();
                } else {
                    // A missing main window is rebuilt through the provider and installed before
                    // it is shown.
                    if (System.Windows.Application.Current.MainWindow == null)
                    {
                        NewMainWindow();
                    }
                    System.Windows.Application.Current.MainWindow.Show();
                    System.Windows.Application.Current.MainWindow.Activate();
                    System.Windows.Application.Current.MainWindow.BringIntoView();
                }
                // Marks the message handled so it is not dispatched further.
                handled = true;
            }
        }
    }
    public void SetMessageHandle() {
        messageHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
        // Removing before adding keeps a single subscription, since this runs at startup and again
        // each time NewMainWindow replaces the window.
        ComponentDispatcher.ThreadFilterMessage -= ComponentDispatcher_ThreadFilterMessage;
        ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(ComponentDispatcher_ThreadFilterMessage);
    }

    /// <summary>
    /// Behaves in two ways, depending on whether the provider exists yet. Before it is built, it
    /// registers a singleton factory and returns. Afterwards, it constructs a new window directly
    /// instead of the singleton, installs it as the application's and the navigation store's main
    /// window, and re-hooks the message filter.
    /// </summary>
    public void NewMainWindow() {
        if( _serviceProvider == null ) {
            services.AddSingleton<MainWindow>(s => new MainWindow(
                _serviceProvider.GetRequiredService<SettingsStore>()
                )
                {
                    DataContext = s.GetRequiredService<MainViewModel>(),
                });
            return;
        }

        var mainWindow = new MainWindow(
            _serviceProvider.GetRequiredService<SettingsStore>()
            )
        {
            DataContext = _serviceProvider.GetRequiredService<MainViewModel>(),
        };

        System.Windows.Application.Current.MainWindow = mainWindow;

        _serviceProvider.GetRequiredService<NavigationStore>().MainWindow = mainWindow;

        SetMessageHandle();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Registered before the mutex check because a second copy needs the id to post its wake-up
        // message.
        message = RegisterWindowMessage("GALVOTIX.Authenticator");
        // isFirstInstance is false when a mutex with this name already exists, meaning another
        // copy created it.
        _instanceMutex = new System.Threading.Mutex(true, "GALVOTIX.Authenticator", out bool isFirstInstance);
        // The broadcast reaches every top-level window, but only the running copy's filter acts on
        // it.
        if (!isFirstInstance)
        {
            // The running copy shows its window (see ComponentDispatcher_ThreadFilterMessage).
            PostMessage((System.IntPtr)HWND_BROADCAST, message, 827076, 787878);
            Shutdown();
            return;
        }

        // Resolving the singleton runs the factory registered from the constructor, which sets
        // MainViewModel as the DataContext.
        var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
        // Navigates before the window is shown, so the card view is already in place when it
        // appears.
        _serviceProvider.GetRequiredService<INavigationService>().Navigate();
        MainWindow = mainWindow;
        _serviceProvider.GetRequiredService<NavigationStore>().MainWindow = mainWindow;
        mainWindow.Show();
        // Hooked after Show because WindowInteropHelper.Handle is zero until the window has been
        // created.
        SetMessageHandle();

        // The tray icon is declared in application resources under this key; ForceCreate makes it
        // appear from there.
        _notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
        _notifyIcon.ForceCreate(false);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // A second copy ends before it makes a tray icon.
        _notifyIcon?.Dispose();

        base.OnExit(e);
    }

    #region Navigation

    /// <summary>
    /// Each factory pairs a target view model with the navigation bar in a LayoutNavigationService.
    /// Both delegates resolve through the given provider only when invoked, so transient instances
    /// are made per call and not once at creation.
    /// </summary>
    private INavigationService CreateCardNavigationService(System.IServiceProvider serviceProvider)
    {
        return new LayoutNavigationService<CardViewModel>(
            serviceProvider.GetRequiredService<NavigationStore>(),
            () => serviceProvider.GetRequiredService<CardViewModel>(),
            () => serviceProvider.GetRequiredService<NavigationBarViewModel>());
    }

    private INavigationService CreateSettingsNavigationService(System.IServiceProvider serviceProvider)
    {
        return new LayoutNavigationService<SettingsViewModel>(
            serviceProvider.GetRequiredService<NavigationStore>(),
            () => serviceProvider.GetRequiredService<SettingsViewModel>(),
            () => serviceProvider.GetRequiredService<NavigationBarViewModel>());
    }

    private INavigationService CreatePasscodeNavigationService(System.IServiceProvider serviceProvider)
    {
        return new LayoutNavigationService<PasscodeViewModel>(
            serviceProvider.GetRequiredService<NavigationStore>(),
            () => serviceProvider.GetRequiredService<PasscodeViewModel>(),
            () => serviceProvider.GetRequiredService<NavigationBarViewModel>());
    }

    private INavigationService CreateAddNavigationService(System.IServiceProvider serviceProvider)
    {
        return new LayoutNavigationService<AddViewModel>(
            serviceProvider.GetRequiredService<NavigationStore>(),
            () => serviceProvider.GetRequiredService<AddViewModel>(),
            () => serviceProvider.GetRequiredService<NavigationBarViewModel>());
    }

    private INavigationService CreateExportNavigationService(System.IServiceProvider serviceProvider)
    {
        return new LayoutNavigationService<ExportViewModel>(
            serviceProvider.GetRequiredService<NavigationStore>(),
            () => serviceProvider.GetRequiredService<ExportViewModel>(),
            () => serviceProvider.GetRequiredService<NavigationBarViewModel>());
    }

    /// <summary>
    /// Wires one route per page (cards, settings, passcode, add, export) in constructor order; each
    /// route is a new service instance.
    /// </summary>
    private NavigationBarViewModel CreateNavigationBarViewModel(System.IServiceProvider serviceProvider)
    {
        return new NavigationBarViewModel(
            serviceProvider.GetRequiredService<NavigationStore>(),
            serviceProvider.GetRequiredService<CardStore>(),
            CreateCardNavigationService(serviceProvider),
            CreateSettingsNavigationService(serviceProvider),
            CreatePasscodeNavigationService(serviceProvider),
            CreateAddNavigationService(serviceProvider),
            CreateExportNavigationService(serviceProvider));
    }
    #endregion
}
