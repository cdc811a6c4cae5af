/*
 * Hosts the application's main window: it binds the sidebar and main menu to shared global
 * collections and reacts to login, logout, navigation, settings and log events raised elsewhere.
 * Once the native window exists, a hook on the window procedure overrides the minimize and close
 * buttons according to user settings, and refreshes the device list when a HID device arrives or
 * is removed. Non-trace log entries are shown in RecentLog for thirty seconds each. At startup,
 * stored account credentials are re-authenticated, and a successful login writes them back to
 * settings and switches which account menu items are visible.
 */
namespace DorbeZa {
    using DorbeZa.Pages;
    using Microsoft.Win32;
    using ODIF;
    using Trace = ODIF.Trace;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        //These constants are used to detect if the minimize button has been pressed
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_MINIMIZE = 0xF020;

        //these two constants are used to detect if the X button has been pressed
        const int WM_CLOSE = 0x0010;
        const int WM_QUIT = 0x0012;

        WindowState windowState;
        
        /// <summary>
        /// Creates an instance of the MainWindow.
        /// </summary>
        public MainWindow() {
            // The exception handlers are attached before InitializeComponent so that failures
            // while the XAML is being loaded also reach ErrorHandling.
            AppDomain.CurrentDomain.UnhandledException += ErrorHandling.UnhandledExceptionEventHandler;
            Application.Current.DispatcherUnhandledException += ErrorHandling.DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += ErrorHandling.TaskScheduler_UnobservedTaskException;
            InitializeComponent();
            // Only writes the window handle to the console when the global UI-loaded event fires.
            Global.ApplicationUILoaded += (s, e) => Console.WriteLine("UI Loaded: " + e.hwnd.ToString());
        }

        /// <summary>
        /// Fires off when the window has completely loaded, populates the side and top menus.
        /// </summary>
        /// <param name="sender">Represents the object that has called the method.</param>
        /// <param name="e">Represents events related, but not limited to, class loading notifications.</param>
        private void Window_SourceInitialized(object sender, EventArgs e) {
            // Both controls are bound to the shared global collections rather than copies, so
            // items added to Global.Toolbar or Global.MainMenu later show up without further work
            // here.
            Sidebar.ItemsSource = Global.Toolbar;
            MainMenu.ItemsSource = Global.MainMenu;

            //Refresh device list
            Global.callDeviceStateChanged(this, EventArgs.Empty);

            // These handlers are attached before checkCachedLogin runs, so they are in place when
            // stored credentials are authenticated.
            UAC.LoggedIn += UAC_LoggedIn;
            UAC.LoggedOut += UAC_LoggedOut;

            new pluginWatcher();
            
            Global.PageNavigation += Global_WindowNavigating;
            Global.EditSettingsCalled += Global_EditSettingsCalled;
            ErrorHandling.Log.CollectionChanged += Log_CollectionChanged;

            checkCachedLogin();
        }

        /// <summary>
        /// Fires off when changes have been made to the Log object.
        /// </summary>
        /// <param name="sender">Represents the object that has called the method.</param>
        /// <param name="e">Represents that the event has been fired off because the collection has changed.</param>
        private void Log_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Only additions are mirrored. Removing entries from the main log or resetting it
            // leaves RecentLog unchanged.
            if(e.Action == NotifyCollectionChangedAction.Add) {
                foreach(LogItem i in e.NewItems) {
                    // Trace entries are kept out of the recent list and stay only in the full log.
                    if(!(i.Details is Trace)) {
                        RecentLog.Add(i);
                        // Each shown entry gets its own timer. 30000 ms is 30 seconds, so an entry
                        // added at t=0 is removed at about t=30 s, whatever other entries arrive
                        // meanwhile.
                        System.Timers.Timer removeTimer = new System.Timers.Timer(30000);
                        removeTimer.Elapsed += (s, ea) => {
                            // Elapsed runs on a thread-pool thread because no SynchronizingObject
                            // is set. RecentLog is read through GetValue, which needs the window's
                            // dispatcher thread, so the removal is marshalled there. The timer
                            // auto-resets, so it is disposed inside this first callback to stop it
                            // from firing again.
                            Dispatcher.Invoke(new Action(() => {
                                RecentLog.Remove(i);
                                removeTimer.Dispose();
                            }));
                        };
                        removeTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Fires off when at the beginning of the Source Initialized event, and modifies the base event.
        /// </summary>
        /// <param name="e">Represents event data for the source initialized event.</param>
        protected override void OnSourceInitialized(EventArgs e) {
            // The base call runs first, so SourceInitialized handlers run before the hook is
            // added. The hook and the HID registration need the native handle, which exists only
            // from this point.
            base.OnSourceInitialized(e);
            PresentationSource pSource = PresentationSource.FromVisual(this);
            HwndSource hwndSource = pSource as HwndSource;
            hwndSource.AddHook(new HwndSourceHook(WndProc));
            UsbNotification.RegisterHIDDeviceNotification(hwndSource.Handle);
        }

        /// <summary>
        /// The default collection given in PropertyMetadata is a single instance, shared by every
        /// MainWindow that never assigns RecentLog.
        /// </summary>
        public static readonly DependencyProperty RecentLogProperty = DependencyProperty.Register("RecentLog", typeof(AsyncObservableCollection<LogItem>), typeof(MainWindow), new PropertyMetadata(new AsyncObservableCollection<LogItem>()));
        public AsyncObservableCollection<LogItem> RecentLog {
            get { return (AsyncObservableCollection<LogItem>)GetValue(RecentLogProperty); }
            set { SetValue(RecentLogProperty, value); }
        }

        #region Minimize to tray
        /// <summary>
        /// Returns zero for every message. The handled flag decides whether WPF's default
        /// processing still runs.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            switch (msg) {
                case WM_SYSCOMMAND:
                    // The setting is compared against four exact strings. A value that matches
                    // none of them does nothing except suppress the default minimize.
                    int command = wParam.ToInt32();
                    if (command == SC_MINIMIZE) {
                        if (Global.Settings.getSetting("General settings", "UI settings", "Minimize button action") == "Minimize to taskbar") {
                            // Setting WindowState here does the minimizing, because handled is set
                            // to true below and the system's own minimize is skipped.
                            WindowState = WindowState.Minimized;
                        }
                        if (Global.Settings.getSetting("General settings", "UI settings", "Minimize button action") == "Close UI") {
                            this.Hide();
                        }
                        if (Global.Settings.getSetting("General settings", "UI settings", "Minimize button action") == "Shutdown IM with prompt") {
                            if (MessageBoxResult.Yes == MessageBox.Show("Quitting Input Mapper will cause connected devices to stop mapping." + Environment.NewLine + "Are you sure you wish to exit?", "Quit Input Mapper", MessageBoxButton.YesNo, MessageBoxImage.Question)) {
                                Application.Current.Shutdown();
                            }
                        }
                        if (Global.Settings.getSetting("General settings", "UI settings", "Minimize button action") == "Shutdown IM without prompt") {
                            Application.Current.Shutdown();
                        }
                        // This is set for every SC_MINIMIZE, whatever the setting, including after
                        // a "No" answer to the shutdown prompt, so the window then stays as it
                        // was.
                        handled = true;
                    }
                    break;
                case WM_CLOSE:
                    // Acts only if an earlier hook has not already handled WM_CLOSE.
                    if (!handled) {
                        if (Global.Settings.getSetting("General settings", "UI settings", "Close button action") == "Minimize to taskbar") {
                            WindowState = WindowState.Minimized;
                            // Marking the message handled cancels the close, so the window is only
                            // minimized.
                            handled = true;
                        }
                        if (Global.Settings.getSetting("General settings", "UI settings", "Close button action") == "Close UI") {
                            this.Hide();
                            handled = true;
                        }
                        if (Global.Settings.getSetting("General settings", "UI settings", "Close button action") == "Shutdown IM with prompt") {
                            if (MessageBoxResult.Yes == MessageBox.Show("Quitting Input Mapper will cause connected devices to stop mapping." + Environment.NewLine + "Are you sure you wish to exit?", "Quit Input Mapper", MessageBoxButton.YesNo, MessageBoxImage.Question)) {
                                // On "Yes" handled stays false, so default close processing also
                                // continues while the application shuts down. On "No" the close is
                                // cancelled.
                                Application.Current.Shutdown();
                            } else {
                                handled = true;
                            }
                        }
                        if (Global.Settings.getSetting("General settings", "UI settings", "Close button action") == "Shutdown IM without prompt") {
                            // handled stays false here, and also when no option matches, so the
                            // window closes normally in both cases.
                            Application.Current.Shutdown();
                        }
                    }
                    break;
                case UsbNotification.WmDevicechange:
                    // A HID device arrived or was removed: refresh the device list.
                    if (wParam.ToInt32() == UsbNotification.DbtDevicearrival || wParam.ToInt32() == UsbNotification.DbtDeviceremovecomplete) {
                        Global.callDeviceStateChanged(this, EventArgs.Empty);
                    }
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion

        private void checkCachedLogin() {
            // Authentication is attempted only when all three stored values are non-blank. If any
            // one of them is blank, nothing happens and the user stays logged out.
            string username = Global.Settings.getSetting("Account settings", "Username");
            string password = Global.Settings.getSetting("Account settings", "Password");
            string hash = Global.Settings.getSetting("Account settings", "Hash");
            if (!String.IsNullOrWhiteSpace(username) && !String.IsNullOrWhiteSpace(password) && !String.IsNullOrWhiteSpace(hash)) {
                UAC.AuthenticateStoredCredentials(username, password, hash);
            }
        }

        private void UAC_LoggedOut(object sender, EventArgs e) {
            // Restores the logged-out menu layout and shows the banner again. This handler is the
            // only one shown that makes the banner visible after a premium login hid it.
            LoginMenu.Visibility = Visibility.Visible;
            RegisterMenu.Visibility = Visibility.Visible;
            ForgotLoginMenu.Visibility = Visibility.Visible;
            LogoutMenu.Visibility = Visibility.Collapsed;
            UpgradeAccountMenu.Visibility = Visibility.Collapsed;
            UserMenu.Header = "User";
            BannerContainer.Visibility = Visibility.Visible;
        }

        private void UAC_LoggedIn(object sender, EventArgs e) {
            if ((sender as LoginResponse).resultMessage != "success") return; //Don't lock down the UI unless the login is valid

            // Saving these three values lets checkCachedLogin authenticate on the next start
            // without asking the user again.
            Global.Settings.setSetting(UAC.Username(), "Account settings", "Username");
            Global.Settings.setSetting(UAC.EncryptedPassword(), "Account settings", "Password");
            Global.Settings.setSetting(UAC.Hash(), "Account settings", "Hash");

            LoginMenu.Visibility = Visibility.Collapsed;
            RegisterMenu.Visibility = Visibility.Collapsed;
            ForgotLoginMenu.Visibility = Visibility.Collapsed;
            LogoutMenu.Visibility = Visibility.Visible;
            // The menu header shows the username from the login response rather than the
            // placeholder "User".
            UserMenu.Header = (sender as LoginResponse).userInfo.username;

            // The upgrade item is offered only at exactly the Registered level. Any other level
            // hides it.
            if(UAC.HighestUserLevel() == UserLevel.Registered)
                UpgradeAccountMenu.Visibility = Visibility.Visible;
            else
                UpgradeAccountMenu.Visibility = Visibility.Collapsed;

            // The banner is only hidden here, never shown. A login below Premium leaves it as it
            // was.
            if(UAC.HighestUserLevel() >= UserLevel.Premium)
                BannerContainer.Visibility = Visibility.Collapsed;
        }

        #region Handler Methods
        /// <summary>
        /// Changes to the Settings page when called.
        /// </summary>
        /// <param name="sender">Represents the object that has called the method.</param>
        /// <param name="e">Represents the Group of settings the method is being asked to edit.</param>
        private void Global_EditSettingsCalled(object sender, EditSettingsEventArgs e) {
            // Settings are opened through the same global navigation path as other pages, so they
            // end up in MainFrame via Global_WindowNavigating.
            Global.NavigateMainPage(new CustomControls_WinX86.SettingsPage(e.settingGroup));
        }

        /// <summary>
        /// Navigates the Frame to a new Page.
        /// </summary>
        /// <param name="sender">Represents the object that has called the method.</param>
        /// <param name="e">Represents the new Page that the method is being asked to display.</param>
        private void Global_WindowNavigating(object sender, PageNavigationEventArgs e) {
            // Every page requested through Global.PageNavigation is shown in this one frame.
            MainFrame.Navigate(e.page);
        }
        #endregion

        #region Events
        private void LoginMenu_Click(object sender, RoutedEventArgs e) {
            Global.NavigateMainPage(new Login());
        }

        private void LogoutMenu_Click(object sender, RoutedEventArgs e) {
            // Only asks UAC to log out. The menu changes happen when UAC raises LoggedOut.
            UAC.Logout();
        }

        private void RegisterMenu_Click(object sender, RoutedEventArgs e) {
            // Passing a web address to Process.Start opens it with the system's default handler,
            // usually the browser.
            Process.Start("https://gamepad-portal.example/component/users/?view=registration");
        }

        private void ForgotLoginMenu_Click(object sender, RoutedEventArgs e) {
            Process.Start("https://gamepad-portal.example/component/users/?view=reset");
        }

        private void UpgradeAccountMenu_Click(object sender, RoutedEventArgs e) {
            Process.Start("https://gamepad-portal.example/donate");
        }
        #endregion

        /// <summary>
        /// Clicking the image opens the donation page in the same way as the upgrade menu item.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e) {
            Process.Start("https://gamepad-portal.example/donate");
        }

        private void DorbeZa_Closing(object sender, CancelEventArgs e) {
            // Pairs with the registration made in OnSourceInitialized, so device-change messages
            // stop before the window goes away.
            UsbNotification.UnregisterUsbDeviceNotification();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // Opens the same donation page as the upgrade menu item and the image.
            Process.Start("https://gamepad-portal.example/donate");
        }
    }
}
