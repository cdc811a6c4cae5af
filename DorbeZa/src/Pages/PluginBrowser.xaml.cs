/*
 * A WPF page that shows installed plugins, shows a server-supplied download catalogue as a tree,
 * and downloads and installs chosen files. The constructor binds the installed list and fetches
 * the root category in the background. Selecting a tree node fetches that category and fills the
 * file list. The install button saves a file under the data directory's downloads folder, and the
 * handler built by DownloadFileCompleted either reveals the file in Explorer or runs
 * PluginInstaller.exe silently, reporting the outcome on the button.
 */
namespace DorbeZa.Pages
{
	using ODIF;
	using Button = System.Windows.Controls.Button;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Windows.Controls;
	using System.Windows.Navigation;
	
	public partial class PluginBrowser : System.Windows.Controls.Page
	{
		public PluginBrowser()
		{
			this.InitializeComponent();
			LBinstalledPlugins.ItemsSource = Global.Plugins;
            DLCategory cat = new DLCategory();
            // The catalogue loads in the background, so the page shows at once; a network or
            // parse error is logged and the tree stays empty.
            WebClient client = new WebClient();
            // The client is disposed inside its own completion handler so that it stays alive
            // until the download ends.
            client.DownloadStringCompleted += (s, e) =>
            {
                client.Dispose();
                if (e.Error != null)
                {
                    ErrorHandling.LogError(this, new Error(e.Error));
                    return;
                }
                try
                {
                    // PopulateObject fills the existing cat instance, which then becomes the
                    // single top-level node of the tree.
                    Newtonsoft.Json.JsonConvert.PopulateObject(e.Result, cat);
                    catBrowserTree.Items.Add(cat);
                }
                catch (Newtonsoft.Json.JsonException error)
                {
                    ErrorHandling.LogError(this, new Error(error));
                }
            };
            client.DownloadStringAsync(new Uri(Global.ServerUrl("https://cloud.example/IM_CloudInterface/core.php?function=dlCat&id=6")));
		}

        private void configurePluginButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button's Tag must hold a PluginContainer whose Instance is a pluginSettings, or
            // the cast chain yields null before settings is read.
            Global.EditSettings((((sender as Button).Tag as PluginContainer).Instance as pluginSettings).settings, false, false);
        }

		private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			(sender as Button).Content = "Downloading";
			var plugin = (sender as Button).Tag as PluginContainer;
			WebClient client = new WebClient();
			client.DownloadFileCompleted += (s, ev) =>
			{
				if (ev.Error != null)
				{
					(sender as Button).Content = "Update";
					ErrorHandling.LogError(this, new Error(ev.Error));
					return;
				}
				(sender as Button).Content = "Restart to install";
			};
			// The update is saved beside other downloads with ".pending" appended, so a
			// url_download of "foo.imp" becomes "foo.imp.pending".
			client.DownloadFileAsync(new Uri(plugin.PluginServerInfo.fileURL), System.IO.Path.Combine(Global.DataDirectory, "downloads", plugin.PluginServerInfo.url_download) + ".pending");
		}
		
		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			// Marking the event handled stops the hyperlink from navigating inside the page; the
			// catalogue opens in the default browser instead.
			e.Handled = true;
			System.Diagnostics.Process.Start("https://cloud.example/downloads/category/6-plugins");
		}
		
		private void Hyperlink_RequestNavigate_1(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			e.Handled = true;
			System.Diagnostics.Process.Start(Global.PluginsDirectory);
		}
		
		private void pluginInfo_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            // The plugin comes from the button's DataContext here, not from its Tag as in the
            // other buttons.
            Global.NavigateMainPage(new AboutPlugin((sender as Button).DataContext as PluginContainer));
        }

		private void catBrowserTree_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            ODIF.DLCategory cat = e.NewValue as ODIF.DLCategory;
            // A category that can't be fetched is logged and leaves the list as it was.
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The node's id fetches its full record synchronously, so the UI waits for the
                    // request before the list changes.
                    cat = Newtonsoft.Json.JsonConvert.DeserializeObject<DLCategory>(client.DownloadString(Global.ServerUrl("https://cloud.example/IM_CloudInterface/core.php?function=dlCat&id=" + cat.id)));
                }
            }
            catch (WebException error)
            {
                ErrorHandling.LogError(this, new Error(error));
                return;
            }
            // The fetched category's files replace whatever the list showed before.
            pluginBrowserList.ItemsSource = cat.files;
        }

		private void InstallButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            // The folder is created first because DownloadFileAsync needs the target directory to
            // exist.
            if (!Directory.Exists(Path.Combine(Global.DataDirectory, "downloads")))
            {
                Directory.CreateDirectory(Path.Combine(Global.DataDirectory, "downloads"));
            }
            Button thisButton = (sender as Button);
            DLFile file = (ODIF.DLFile)thisButton.DataContext;
            WebClient client = new WebClient();
            // The handler is built before the download starts so that it captures this button and
            // the exact saved path.
            client.DownloadFileCompleted += this.DownloadFileCompleted(sender, Path.Combine(Global.DataDirectory, "downloads", file.url_download));
            client.DownloadFileAsync(new Uri(file.fileURL), Path.Combine(Global.DataDirectory,"downloads", file.url_download));
            thisButton.Content = "Downloading";
            // Disabling the button blocks a second download of the same file while this one runs.
            thisButton.IsEnabled = false;
        }

		/// <summary>
		/// Returns a completion handler closed over the clicked button and saved path, so one
		/// method serves every install button; on failure the button goes back to an enabled
		/// "Download" for another try.
		/// </summary>
		public AsyncCompletedEventHandler DownloadFileCompleted(object DLsender, string filename)
        {
            return new AsyncCompletedEventHandler((sender, e) =>
            {
                if (e.Error != null)
                {
                    (DLsender as Button).Content = "Download";
                    (DLsender as Button).IsEnabled = true;
                    ErrorHandling.LogError(this, new Error(e.Error));
                    return;
                }
                // Only ".imp" files are installed automatically, and the match is case-sensitive;
                // a "tool.zip" is instead selected in an Explorer window.
                if (Path.GetExtension(filename) != ".imp")
                {
                    (DLsender as Button).Content = "Manual Install Needed";
                    Process.Start("explorer.exe", "/select, \"" + filename + "\"");
                }
                else
                {
                    (DLsender as Button).Content = "Installing";
                    Process process = Process.Start(new ProcessStartInfo
                    {
                        FileName = "PluginInstaller.exe",
                        Arguments = "/Open \"" + filename + "\" /Silent",
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    });
                    process.WaitForExit();
                    // Exit code 0 means success; any other code is logged with the file path and
                    // re-enables the button.
                    if (process.ExitCode == 0)
                    {
                        (DLsender as Button).Content = "Restart Needed";
                    }
                    else
                    {
                        (DLsender as Button).Content = "Failed";
                        (DLsender as Button).IsEnabled = true;
                        ErrorHandling.LogError(this, new Exception("Failed to install " + filename + " Reason code: " + process.ExitCode));
                    }
                }
            });
        }

        private void WebBrowser_Initialized(object sender, EventArgs e)
        {
            System.Windows.Controls.WebBrowser thisBrowser = (sender as System.Windows.Controls.WebBrowser);
            // The description is rendered as HTML in the embedded browser only when it holds
            // non-whitespace text.
            if (!string.IsNullOrWhiteSpace((thisBrowser.DataContext as DLFile).description))
            {
                thisBrowser.NavigateToString((thisBrowser.DataContext as DLFile).description);
            }
            
        }
	}
}
