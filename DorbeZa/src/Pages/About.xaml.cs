/*
 * Shows the installed versions of the running assembly, the ODIF library and PluginInstaller.exe,
 * then asks a PluginServerInfo object for the published version of item 32. If that version is
 * higher than the running one, the label turns red and a download button appears. The handler is
 * attached before UpdateInfo is called, so the result reaches it however soon it is raised.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ODIF;

namespace DorbeZa.Pages
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Page
    {


        public About()
        {
            InitializeComponent();
            

            IMVersion.Content = "Installed: " + Assembly.GetExecutingAssembly().GetName().Version;
            ODIFVersion.Content = "Installed: " + Assembly.LoadWithPartialName("ODIF").GetName().Version;
            // The bare file name is resolved against the current working directory, not against
            // the assembly's own folder.
            PluginInstallerVersion.Content = "Installed: " + AssemblyName.GetAssemblyName("PluginInstaller.exe").Version;

            var IMServerData = new PluginServerInfo() { file_id = 32 };
            IMServerData.PluginServerInfoReceived += IMServerData_PluginServerInfoReceived;


            IMServerData.UpdateInfo();



        }


        private void IMServerData_PluginServerInfoReceived(object sender, System.EventArgs e)
        {
            if ((sender as PluginServerInfo).version > Assembly.GetExecutingAssembly().GetName().Version)
            {
                // The UI changes go through the page's Dispatcher, so they work whichever thread
                // raises the event.
                Dispatcher.Invoke(() =>
                {
                    IMVersion.Foreground = new SolidColorBrush(Color.FromRgb(200,0,0));
                    IMVersion.Content = "Installed: " + Assembly.GetExecutingAssembly().GetName().Version + "  Available: " + (sender as PluginServerInfo).version + " UPDATE AVAILABLE!";
                    IMUpdateDL.Visibility = Visibility.Visible;
                });
            }
        }

        private void IMUpdateDL_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://portal.example/downloads/download/latest");
        }
    }
}
