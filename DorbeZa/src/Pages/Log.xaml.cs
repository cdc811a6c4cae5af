using System.Windows.Controls;
using ODIF;

namespace DorbeZa.Pages
{
    /// <summary>
    /// Interaction logic for Log.xaml
    /// </summary>
    public partial class Log : Page
    {


        public Log()
        {
            InitializeComponent();
            // Bound to the shared collection itself, so the list follows any change notifications
            // that collection raises.
            LogList.ItemsSource = ErrorHandling.Log;
        }
    }
}
