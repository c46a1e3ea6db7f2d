/*
 * Copies the password box into the model, runs the login and then either closes the page or clears
 * the box for another try.
 */
using System.Windows;
using System.Windows.Controls;

namespace ViewModels.StartPage
{
    public partial class StartPage : Page
    {
        public StartPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Once signed in the page closes itself, which opens Shipment Entry in its place.
        /// </summary>
        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is StartPageModel Model)
            {
                // The button is disabled for the whole call so a second click can't start another
                // login. The finally block re-enables it even if the login throws.
                BtnLogin.IsEnabled = false;
                try
                {
                    Model.Password = PbPassword.Password;
                    await Model.Execute_Login();
                }
                finally
                {
                    BtnLogin.IsEnabled = true;
                }

                if (Model.LoggedIn)
                    this.Close();
                else
                {
                    // After a failure, the user retypes the password.
                    PbPassword.Clear();
                    PbPassword.Focus();
                }
            }
        }
    }
}
