/*
 * Shows one plugin through a bindable dependency property and lists the entries from the shared
 * ODIF error log that belong to it. The list is filled once, at construction, so entries logged
 * later don't appear on this page.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ODIF;

namespace DorbeZa.Pages
{
    /// <summary>
    /// Interaction logic for aboutplugin.xaml
    /// </summary>
    public partial class AboutPlugin : Page, INotifyPropertyChanged
    {
        public PluginContainer plugin
        {
            get { return (PluginContainer)GetValue(pluginProperty); }
            set { SetValue(pluginProperty, value); }
        }

        // Using a DependencyProperty as the backing store for plugin.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty pluginProperty =
            DependencyProperty.Register("plugin", typeof(PluginContainer), typeof(AboutPlugin), new PropertyMetadata(null));

        public event PropertyChangedEventHandler PropertyChanged;

        public AboutPlugin(PluginContainer plugin)
        {
            InitializeComponent();

            // Setting the dependency property, not a plain field, is what lets XAML bindings on
            // this page see the plugin.
            this.plugin = plugin;

            foreach (LogItem err in ErrorHandling.Log)
            {
                // The type check is exact, so a sender whose type derives from PluginContainer
                // goes to the else branch and is matched by its own type's assembly.
                if (err.Sender.GetType() == typeof(PluginContainer))
                {
                    if ((err.Sender as PluginContainer).Assembily == plugin.Assembily)
                    {
                        log.Items.Add(err);
                    }
                }
                else if (err.Sender.GetType().Assembly == plugin.Assembily)
                {
                    log.Items.Add(err);
                }


            }
            
           

        }


        
    }
}
