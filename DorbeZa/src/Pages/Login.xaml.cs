/*
 * Sends the typed username and password to UAC.Login. A response with the Success flag takes the
 * main page to the device list; any other response restores the button and shows the response as
 * text. The Refresh extension forces a render pass, so the busy state is drawn before the login
 * call runs.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ODIF;

namespace DorbeZa.Pages
{
    /// <summary>
    /// Interaction logic for login.xaml
    /// </summary>
    public partial class Login : Page
    {
        public Login()
        {
            InitializeComponent();
        }


        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            LoginButton.Content = "Logging in...";
            LoginButton.IsEnabled = false;
            LoginButton.InvalidateVisual();
            // UAC.Login runs on this thread, so without this render pass the "Logging in..." text
            // and the disabled state might not be drawn until the call has returned.
            LoginButton.Refresh();
            var response = UAC.Login(usernameField.Text, passwordField.Password);

            // Success is tested as a flag, so a response that combines Success with other flags
            // still counts as a login.
            if (response.HasFlag(AuthenticationResponse.Success))
            {

                Global.NavigateMainPage(new DeviceList());
            }
            else
            {
                LoginButton.Content = "Login";
                LoginButton.IsEnabled = true;
                LoginButton.InvalidateVisual();
                LoginButton.Refresh();
                // The response's enum name is shown as the message.
                textBlock.Text = response.ToString();
            }
        }

        private void ChannelBoxMenu_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(@"https://portal.example/component/users/?view=registration");
        }

        private void button_Copy_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(@"https://portal.example/component/users/?view=reset");
        }
    }

    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate () { };

        public static void Refresh(this UIElement uiElement)

        {

            // The empty delegate does nothing itself. Invoking it at Render priority makes the
            // caller wait until the dispatcher has handled its queued work down to rendering,
            // which lets pending layout and drawing run first.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);

        }

    }

}
