using System;
using System.Threading.Tasks;
using AzureRemoteService;
using Ids;
using XamlViewModel.Wpf;

namespace ViewModels.StartPage
{
    /// <summary>
    /// The login page: signs the carrier's staff member in, sets what the rest of the program reads
    /// about the session, and raises OnLogin. A failed login leaves an error and stays on the page.
    /// </summary>
    public class StartPageModel : ViewModelBase
    {
        /// <summary>
        /// Set by the main window when the page loads; awaited, so the menus are set before the page
        /// closes.
        /// </summary>
        public Func<string, string, Task> OnLogin;

        [Setting]
        public string CarrierId
        {
            get => Get(() => CarrierId, "");
            set => Set(() => CarrierId, value);
        }

        [Setting]
        public string UserName
        {
            get => Get(() => UserName, "");
            set => Set(() => UserName, value);
        }

        public string Password
        {
            get => Get(() => Password, "");
            set => Set(() => Password, value);
        }

        public string ErrorMessage
        {
            get => Get(() => ErrorMessage, "");
            set => Set(() => ErrorMessage, value);
        }

        public bool LoggedIn
        {
            get => Get(() => LoggedIn, false);
            set => Set(() => LoggedIn, value);
        }

        public async Task Execute_Login()
        {
            ErrorMessage = "";

            string Carrier = CarrierId.Trim(),
                   User = UserName.Trim();

            (Azure.AZURE_CONNECTION_STATUS Status, _) = await Azure.LogIn(Globals.CurrentVersion.APP_VERSION, Carrier, User, Password);

            if (Status != Azure.AZURE_CONNECTION_STATUS.OK)
            {
                ErrorMessage = Globals.Dictionary.AsString(Status == Azure.AZURE_CONNECTION_STATUS.TIME_ERROR ? "StartPageTimeError" : "StartPageLoginError");
                return;
            }

            IdsClient Client = Azure.Client;

            Globals.Security.CarrierId = Carrier;
            Globals.Security.IsIds = await Client.RequestIsIds();
            Globals.Security.IsNewCarrier = await Client.RequestIsNewCarrier();

            Globals.CurrentUser.UserName = User;
            Globals.Menu.IsVisible = true;

            Password = "";
            SaveSettings();
            LoggedIn = true;

            if (OnLogin != null)
                await OnLogin(Globals.Company.CompanyName, User);
        }
    }
}
