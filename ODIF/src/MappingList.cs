using System.Windows;
using System.Windows.Controls;

namespace ODIF.Pages
{
    /// <summary>
    /// Lists Global.Mappings by their source channels.
    /// </summary>
    public class MappingList : Page
    {
        public MappingList()
        {
            Title = "Mappings";
            Content = new ListBox { ItemsSource = Global.Mappings, DisplayMemberPath = "SourceChannel" };
        }
    }
}

namespace ODIF
{
    /// <summary>
    /// A window that shows the MappingList page.
    /// </summary>
    public class MappingWindow : Window
    {
        public MappingWindow()
        {
            Title = "Mappings";
            Content = new Frame { Content = new Pages.MappingList() };
        }
    }
}
