/*
 * Watches the plugin folder and its subfolders and, when a file changes, asks the user whether to
 * restart the ODIF engine.
 */
namespace DorbeZa
{
    using ODIF;
    using System.IO;
    using System.Windows;

    public class pluginWatcher
    {
        public pluginWatcher()
        {
            FileSystemWatcher watcher = new FileSystemWatcher();
            watcher.Path = Global.PluginsDirectory;
            watcher.Filter = "*.*";
            // Plugins lie in subfolders of the plugin folder.
            watcher.IncludeSubdirectories = true;
            watcher.Changed += OnChanged;
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs for every Changed event but not for creations, deletions or renames; on Yes the
        /// engine is shut down before the plugins are loaded again.
        /// </summary>
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            ErrorHandling.LogInfo(this, new Info("Plugin change detected: " + e.Name));
            MessageBoxResult dr = MessageBox.Show(
                "Would you like to restart the ODIF engine?", 
                "A plugin has been updated or changed",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
            );

            if(dr == MessageBoxResult.Yes)
            {
                Global.Shutdown();
                Global.LoadPlugins(false);
            }
        }
    }
}
