using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.IO.Pipes;
using DorbeZa.Properties;
using System.Windows.Interop;
using System.Drawing;
using System.Threading;
using ODIF;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Localization = ODIF.Localization;

namespace DorbeZa
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName,string lpWindowName);
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        static extern int SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOW = 5;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_RESTORE = 9;
        private const uint WM_SHOWWINDOW = 0x00000018;
        private const int SW_PARENTOPENING = 3;

        public static System.Threading.Mutex mutex;

        public static MainWindow appUiInstance;

        private static NotifyIcon icon;

        [STAThread]
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew = true;
            // The mutex is taken as owned under a fixed name. createdNew comes back false only
            // when another process already holds that name, so only the first launch goes on to
            // Start.
            mutex = new System.Threading.Mutex(true, "DorbeZa 2", out createdNew);
            if (createdNew)
            {
                Start(sender, e);
            }
            else
            {
                // Out matches the In direction of the server in Start. Disposing the writer
                // flushes and closes the pipe, which ends the first instance's ReadToEnd.
                try
                {
                    using (var pipe = new NamedPipeClientStream(".",
                                 "DorbeZaAppCommandPipe", PipeDirection.Out))
                    {
                        // Connect waits up to five seconds for the first instance's server to
                        // accept connections. A first instance started with /safer has none, and
                        // its window is then only brought forward below.
                        pipe.Connect(5000);
                        using (var cmd = new StreamWriter(pipe))
                        {
                            cmd.Write("IMAction:ShowWin");
                        }
                    }
                }
                catch (TimeoutException)
                {
                }
                // Besides the pipe message, the window is also found by its title and brought
                // forward from here.
                IntPtr IMWindowHandle = FindWindow(null, "DorbeZa 2");
                ShowWindow(IMWindowHandle, SW_SHOW);
                ShowWindow(IMWindowHandle, SW_RESTORE);
                ShowWindow(IMWindowHandle, 10);
                SetForegroundWindow(IMWindowHandle);
                SendMessage(IMWindowHandle, WM_SHOWWINDOW, IntPtr.Zero, new IntPtr(SW_PARENTOPENING));
                // Exit code 1 marks this instance as a duplicate that loaded nothing.
                // Application_Exit skips saving and shutdown for that code.
                Environment.Exit(1);
            }
        }

        private void Start(object sender, StartupEventArgs e)
        {
            // Relative paths such as updater.exe resolve against the executable's folder, wherever
            // the program was launched from.
            Environment.CurrentDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            AppDomain.CurrentDomain.UnhandledException += ErrorHandling.UnhandledExceptionEventHandler;
            System.Windows.Application.Current.DispatcherUnhandledException += ErrorHandling.DispatcherUnhandledException;
            // Pipe to allow IM to detech that another instance is attempting to run
            if (!e.Args.Contains("/safer"))
            {
                if (File.Exists("updater.exe"))
                {
                    Process.Start("updater.exe", " /silent");
                }
                else
                {
                    ErrorHandling.LogError(this, new Exception("updater.exe missing."));
                }

                // The server is created before settings and plugins load, so a second launch can
                // connect as early as possible.
                var pipe = new NamedPipeServerStream("DorbeZaAppCommandPipe", PipeDirection.In);
                // Begin async wait for connections

                Action<NamedPipeServerStream> pipeListener = listenOnPipe;
                // An error that ends the listener is logged rather than lost.
                AsyncCallback callback = ar =>
                {
                    try { pipeListener.EndInvoke(ar); }
                    catch (Exception error) { ErrorHandling.LogError(this, error); }
                };

                // The listener loop runs on a thread-pool thread, so WaitForConnection does not
                // block startup.
                pipeListener.BeginInvoke(pipe, callback, null);

                Global.Settings.loadSettings("");
                Localization.LocalizedStrings.loadLanguageFiles();
                // Load the menus
                Menus.load();

                // Load plugins before other objects are touched.
                Global.LoadPlugins(e.Args.Contains("/safe"));

                if (Global.Settings.getSetting("General settings", "UI settings", "Show system tray icon"))
                {
                    createTrayIcon();
                }

                // The window is built even when it stays hidden, so the tray icon or a second
                // launch can show it later.
                appUiInstance = new MainWindow();

                // /noui or the background setting keeps the window hidden at startup.
                bool showWin = !(e.Args.Contains("/noui") || Global.Settings.getSetting("General settings", "Startup settings", "Start IM in background"));

                if (showWin)
                {
                    appUiInstance.Show();
                }
            }
            else
            {
                appUiInstance = new MainWindow();
                appUiInstance.Show();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // if exit code is 1 then another instance of IM is running and the program's objects were never initialized.
            // After a session end has already shut down and released the mutex, nothing is done twice.
            if (e.ApplicationExitCode != 1 && !Global.IsShuttingDown)
            {
                Localization.LocalizedStrings.saveLanguageFiles();
                Global.Shutdown();

                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                }
            }
            removeTrayIcon();
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorHandling.DispatcherUnhandledException(sender, e);
        }

        public void ExitDialog()
        {
            if (System.Windows.MessageBox.Show("Quitting Input Mapper will cause connected devices to stop mapping." + Environment.NewLine + "Are you sure you wish to exit?", "Quit Input Mapper", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                RequestExit();
            }
        }

        public static void RequestExit()
        {
            Localization.LocalizedStrings.saveLanguageFiles();
            Global.Shutdown();
            if (mutex != null)
            {
                mutex.ReleaseMutex();
            }
            removeTrayIcon();
            Environment.Exit(0);
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            Localization.LocalizedStrings.saveLanguageFiles();
            Global.Shutdown();
            if (mutex != null)
            {
                mutex.ReleaseMutex();
            }
            removeTrayIcon();
        }

        /// <summary>
        /// One client is served at a time. Disconnect frees the pipe for the next
        /// WaitForConnection, also after a message failed, which is logged. IsShuttingDown is
        /// checked only between connections.
        /// </summary>
        private void listenOnPipe(NamedPipeServerStream pipe)
        {
            while (!Global.IsShuttingDown)
            {
                pipe.WaitForConnection();
                try
                {
                    StreamReader reader = new StreamReader(pipe);
                    string message = reader.ReadToEnd();
                    processPipeMessage(message);
                }
                catch (Exception error)
                {
                    ErrorHandling.LogError(this, error);
                }
                pipe.Disconnect();
            }
        }

        /// <summary>
        /// Pipe messages arrive on the listener thread, so window work is marshalled through the
        /// application's Dispatcher, which runs it once start-up has built the window. Messages
        /// that are not recognised are only logged.
        /// </summary>
        private static void processPipeMessage(string message)
        {
            ErrorHandling.LogTrace(AppDomain.CurrentDomain, new ODIF.Trace("Pipe message received: " + message));
            switch (message)
            {
                case "IMAction:ShowWin":
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(
                          () =>
                          {
                              // A window that was never shown, or has been closed, reports
                              // IsLoaded false. A closed Window cannot be shown again, so a new
                              // one replaces it.
                              if (!appUiInstance.IsLoaded)
                              {
                                  appUiInstance = new MainWindow();
                                  appUiInstance.Show();
                                  appUiInstance.Activate();
                              }
                              else
                              {
                                  // The window is restored from minimized before Activate brings
                                  // it to the front.
                                  appUiInstance.WindowState = WindowState.Normal;
                                  appUiInstance.Show();
                                  appUiInstance.Activate();
                              }

                          }));
                    break;
                case "ODIFAction:LaunchUI":
                    break;
            }
        }

        private static void createTrayIcon()
        {
            icon = new NotifyIcon();
            Bitmap image = new Bitmap(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/DorbeZa;component/Resources/white-16.png")).Stream);
            IntPtr hIcn = image.GetHicon();
            DestroyIcon(hIcn);
            image.Dispose();

            // SmallIconSize picks the tray-sized image out of the resource icon.
            icon.Icon = new System.Drawing.Icon(DorbeZa.Properties.Resources.WhiteIcon, SystemInformation.SmallIconSize);
            icon.Visible = true;
            icon.DoubleClick +=
                delegate (object sender, EventArgs args)
                {
                    // A double click takes the same path as a second launch. It runs on the UI
                    // thread, where Dispatcher.Invoke runs the action at once.
                    processPipeMessage("IMAction:ShowWin");
                };

            // Set System Tray menu
            ContextMenu menu = new ContextMenu();
            // Add Exit menu item
            menu.MenuItems.Add("Exit", delegate (object s, EventArgs args) { RequestExit(); });

            icon.ContextMenu = menu;
        }
        /// <summary>
        /// Setting icon to null makes repeated calls do nothing, since several exit paths call
        /// this.
        /// </summary>
        private static void removeTrayIcon()
        {
            if (icon != null)
            {
                icon.Visible = false;
                icon.Dispose();
                icon = null;
            }
        }
    }
}
