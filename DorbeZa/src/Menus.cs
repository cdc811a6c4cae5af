/*
 * Builds the application's navigation once at startup: load creates ApplicationMenuItem entries,
 * wires each Clicked handler and appends them to the shared Global.Toolbar and Global.MainMenu
 * collections. Toolbar entries swap the main page through Global.NavigateMainPage. Main-menu
 * entries exit, open folders, start the updater, open settings or open help pages. The Plugins
 * entry is the only one with state beyond its click: its icon tracks whether any plugin reports an
 * update.
 */
namespace DorbeZa
{
    using ODIF;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;

    internal static class Menus
    {
        public static void load()
        {
            ApplicationMenuItem HomePage = new ApplicationMenuItem("Devices", "");
            // Each click constructs a new DeviceList instance rather than reusing one, and the
            // other page entries follow the same pattern.
            HomePage.Clicked += (s, ev) => Global.NavigateMainPage(new Pages.DeviceList());
            HomePage.Icon = new BitmapImage(new System.Uri("pack://application:,,,/DorbeZa;component/Resources/Home.png"));
            Global.Toolbar.Add(HomePage);

            var Plugins = new ApplicationMenuItem("Plugins", "");
            Plugins.Clicked += (s, ev) => Global.NavigateMainPage(new Pages.PluginBrowser());

            // UpdateAvailable is handled through the application Dispatcher so the BitmapImage is
            // created and assigned on the UI thread; the handler only switches to the alert icon,
            // and nothing here switches it back.
            Global.UpdateAvailable += (s, ev) => Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                Plugins.Icon = new BitmapImage(new System.Uri("pack://application:,,,/DorbeZa;component/Resources/plugin_alert.png"));
            }));
            // The subscription above covers updates signalled later, and this check covers plugins
            // already flagged before load ran; for example, one plugin with UpdateAvailable true
            // shows the alert icon at startup.
            if (Global.Plugins.Where(p => p.UpdateAvailable).Count() > 0)
            {
                Plugins.Icon = new BitmapImage(new System.Uri("pack://application:,,,/DorbeZa;component/Resources/plugin_alert.png"));
            }
            else
            {
                Plugins.Icon = new BitmapImage(new System.Uri("pack://application:,,,/DorbeZa;component/Resources/plugin.png"));
            }

            Global.Toolbar.Add(Plugins);

            ApplicationMenuItem LogPage = new ApplicationMenuItem("Log", "");
            LogPage.Clicked += (s, ev) => Global.NavigateMainPage(new Pages.Log());
            LogPage.Icon = new BitmapImage(new System.Uri("pack://application:,,,/DorbeZa;component/Resources/Log.png"));
            Global.Toolbar.Add(LogPage);

            ApplicationMenuItem AnnouncementsPage = new ApplicationMenuItem("Announcements", "");
            AnnouncementsPage.Clicked += (s, ev) => Global.NavigateMainPage(new Pages.Announcements());
            AnnouncementsPage.Icon = new BitmapImage(new System.Uri("pack://application:,,,/DorbeZa;component/Resources/Announcements.png"));
            Global.Toolbar.Add(AnnouncementsPage);

            var FileMenu = new ApplicationMenuItem("File", "");
            ApplicationMenuItem File_Exit = new ApplicationMenuItem("Exit", "");
            File_Exit.Clicked += (se, ev) =>
            {
                App.RequestExit();
            };
            FileMenu.Items.Add(File_Exit);
            Global.MainMenu.Add(FileMenu);

            ApplicationMenuItem Tmenu = new ApplicationMenuItem("Tools", "");
            Global.MainMenu.Add(Tmenu);
            ApplicationMenuItem OpenPluginFolder = new ApplicationMenuItem("Open Plugin Folder", "");
            // Starts the plugin directory path through Process.Start and neither waits for nor
            // tracks the started process; the application-folder entry below works the same way.
            OpenPluginFolder.Clicked += (se, ev) =>
            {
                Process.Start(ODIF.Global.PluginsDirectory);
            };
            Tmenu.Items.Add(OpenPluginFolder);
            ApplicationMenuItem OpenAppFolder = new ApplicationMenuItem("Open Application Folder", "");
            OpenAppFolder.Clicked += (se, ev) =>
            {
                Process.Start(ODIF.Global.ApplicationDirectory);
            };
            Tmenu.Items.Add(OpenAppFolder);
            ApplicationMenuItem CheckForUpdates = new ApplicationMenuItem("Check for updates", "");
            CheckForUpdates.Clicked += (se, ev) =>
            {
                // The updater is started by its bare file name with a /checknow argument, so it
                // runs as a separate process and the menu handler returns immediately.
                Process.Start("updater.exe", " /checknow");
            };
            Tmenu.Items.Add(CheckForUpdates);

            ApplicationMenuItem Settings = new ApplicationMenuItem("Settings", "");
            Settings.Clicked += (se, ev) =>
            {
                Global.EditSettings(ODIF.Global.Settings, false, false);
            };
            Global.MainMenu.Add(Settings);

            ApplicationMenuItem Help = new ApplicationMenuItem("Help", "");
            Global.MainMenu.Add(Help);

            // Help's children open web pages through Process.Start with a URL, or show the About
            // page inside the main window.
            ApplicationMenuItem Hforum = new ApplicationMenuItem("Forum", "");
            Hforum.Clicked += (se, ev) =>
            {
                Process.Start("https://device-remap.example/forum");
            };
            Help.Items.Add(Hforum);
            ApplicationMenuItem Hdocs = new ApplicationMenuItem("Documentation", "");
            Hdocs.Clicked += (se, ev) =>
            {
                Process.Start("https://device-remap.example/help");
            };
            Help.Items.Add(Hdocs);
            ApplicationMenuItem Habout = new ApplicationMenuItem("About Input Mapper", "");
            Habout.Clicked += (se, ev) => Global.NavigateMainPage(new Pages.About());
            Help.Items.Add(Habout);
        }
    }
}
