/*
 * Hosts the main window: it wires view-model resource lookups to the application dictionary, reads
 * the deployment slot from the command line, and hooks login, sign-out, exit, language and ping
 * callbacks into the model once loaded. Signing out resets global data and replaces this window
 * with a fresh MainWindow, whose constructor reloads the saved language. Closing persists settings
 * and, if still signed in, sends a sign-out request that Window_Closed waits for, up to a limit.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AzureRemoteService;
using EvveRen.Utils;
using Utils;
using ViewModels;
using ViewModels.MainWindow;

namespace DordeVia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Slot Constants
        /// <summary>
        /// Arguments are upper-cased before the prefix test, so "/slot=beta" matches too.
        /// </summary>
        private const string SLOT = "/SLOT=";
        private const string ALPHA_TRW = "ALPHA_TRW";
        private const string ALPHAC = "ALPHAC";
        private const string BETA = "BETA";
        private const string ALPHAR = "ALPHAR";
        #endregion

        /// <summary>
        /// Reassigned by every constructor, so after a sign-out it refers to the replacement
        /// window.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        private bool IgnoreLanguageChange = false;
        private bool IsClosing = false;

        private MainWindowModel Model;

        public MainWindow()
        {
            Instance = this;

            ViewModels.Globals.FindStringResource = Globals.Dictionary.AsString;
            ViewModels.Globals.FindStringArrayResource = Globals.Dictionary.AsStringArray;
            ViewModels.Globals.FindColorResource = Globals.Dictionary.AsColor;
            ViewModels.Globals.FindSolidColorBrush = Globals.Dictionary.AsSolidColorBrush;

            ViewModels.Globals.SetColorResource = Globals.Dictionary.SetColor;
            ViewModels.Globals.SetSolidBrushResource = Globals.Dictionary.SetSolidBrush;

            // Passed to the updater created in OnLogin.
            ViewModels.Globals.CurrentVersion.CURRENT_VERSION = 427;

            // A new window made by DoSignOut after a language change picks up the value that
            // OnLanguageChange just saved here.
            Globals.Language = (MainWindowModel.LANGUAGE)Properties.Settings.Default.CurrentLanguage;

            // Subscribed before InitializeComponent so the handler is in place when XAML loading
            // raises Initialized; it expects DataContext to hold a MainWindowModel by then.
            Initialized += (_, _) =>
            {
                MainWindowModel model = (MainWindowModel)(DataContext);

                Model = model;
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    var upper = arg.Trim().ToUpper();

                    // Only the first "/SLOT=" argument counts because of the break below.
                    if (upper.StartsWith(SLOT))
                    {
                        string slot = upper.Substring(SLOT.Length);
                        // Example: "/SLOT=BETA" gives slot "BETA" and Azure.SLOT.BETA, so not
                        // production; "/SLOT=XYZ" falls to PRODUCTION and Model.Slot becomes "".
                        bool isProductionSlot = (Azure.Slot = slot switch
                        {
                            ALPHA_TRW => Azure.SLOT.ALPHA_TRW,
                            ALPHAC => Azure.SLOT.ALPHAC,
                            BETA => Azure.SLOT.BETA,
                            ALPHAR => Azure.SLOT.ALPHAR,
                            _ => Azure.SLOT.PRODUCTION
                        }) == Azure.SLOT.PRODUCTION;

                        model.IsProductionSlot = isProductionSlot;

                        model.Slot = isProductionSlot ? "" : slot;

                        break;
                    }
                }
            };

            InitializeComponent();
        }

        /// <summary>
        /// Returns null when the key is missing; a non-string resource makes the cast throw.
        /// </summary>
        public static string FindStringResource(string name) => (string)Application.Current.TryFindResource(name);

        private void DoSignOut()
        {
            // With no model, sign-out does nothing at all, including the window swap.
            if (Model != null)
            {
                Model.CloseAllPrograms();

                ViewModels.Globals.DataContext.ResetDataContext();
                ViewModels.Customers.GlobalAddressesModel.Close();
                ViewModels.GlobalData.GlobalDataModel.Close();

                // The new window is shown before the old one closes, so an open window remains
                // throughout; closing the old one runs its Window_Closing, which sends the server
                // sign-out if still signed in.
                MainWindow mainWindow = new MainWindow();
                Window current = Application.Current.MainWindow;
                Application.Current.MainWindow = mainWindow;
                mainWindow.Show();

                current?.Close();
            }
        }

        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Model != null)
            {
                var language = Model.Language;

                Globals.Language = language;

                Properties.Settings.Default.CurrentLanguage = (byte)language;
            }

            #region Sign out (if required)
            // Settings are saved before the await, so they persist even if the sign-out request
            // fails.
            Properties.Settings.Default.Save();
            if (Globals.Login.SignedIn)
            {
                // Cleared before the request so a repeated close does not send a second sign-out.
                Globals.Login.SignedIn = false;

                // Window_Closed waits on this flag while the sign-out request is in flight. The request
                // runs on the thread pool, since its continuations cannot reach the UI thread while
                // Window_Closed holds it.
                IsClosing = true;

                // ConfigureAwait(false) lets the flag reset below also run off the UI thread,
                // which Window_Closed is blocking.
                await Task.Run(() => Azure.Client.RequestSignOut(new Protocol.Data.SignOut { Time = Globals.Login.AmountOfTimeLoggedIn })).ConfigureAwait(false);

                IsClosing = false;
            }
            #endregion
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Pre-decrement means at most 49 sleeps of 100 ms, about 4.9 seconds, before the close
            // proceeds regardless.
            int counter = 50;
            while (IsClosing && (--counter) > 0)
                Thread.Sleep(100);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is raised for this assignment so OnLanguageChange, which checks it, returns
            // at once instead of prompting and signing out.
            IgnoreLanguageChange = true;
            Model.Language = Globals.Language;
            IgnoreLanguageChange = false;

            Model.TabControl = TreeHelper.FindChild<EvveRen.TabControl.PageTabControl>(this);

            Model.OnLogin = (companyName, userName) =>
            {
                Globals.Login.Account = companyName;
                Globals.Login.UserName = userName;

                Globals.Login.SignedIn = true;

                Globals.Terminologies.Terminology = companyName;
                Model.Account = companyName.Capitalise();
                // The update callback may arrive off the UI thread, so UpdateAvailable is set
                // through the dispatcher.
                Model.Updater = new SydeLor.Updater(ViewModels.Globals.CurrentVersion.CURRENT_VERSION, "CurrentVersion.txt", "Client/" + Model.Slot.Capitalise(), "IdsClientSetup.exe", (_, _) => Dispatcher.InvokeAsync(() => Model.UpdateAvailable = true), companyName, 60);
            };

            Model.OnSignOut = DoSignOut;

            // DoSignOut runs first so global data is reset and the server sign-out is sent before
            // shutdown.
            Model.OnExit = () =>
            {
                DoSignOut();

                Application.Current.Shutdown();
            };

            Model.OnLanguageChange = (language) =>
            {
                if (IgnoreLanguageChange) return;

                // Only a signed-in user is asked to confirm, because the sign-out below ends their
                // session.
                if (Globals.Login.SignedIn)
                    if (!Globals.Dialogs.Confirm("Restart", true))
                        return;

                Globals.Language = language;

                Properties.Settings.Default.CurrentLanguage = (byte)language;
                Properties.Settings.Default.Save();

                // Signing out rebuilds the window, which applies the new language.
                DoSignOut();
            };

            Globals.Azure.Ping.StartPing();
            
            // Captured by the ping handler; starting at true means the first online ping changes
            // nothing.
            bool LastPing = true;

            Globals.Azure.Ping.OnPing += (bool online, long _, long averageMilliseconds) =>
            {
                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        // The window is enabled or disabled only when connectivity changes, not on
                        // every ping.
                        if (LastPing != online)
                        {
                            LastPing = online;

                            IsEnabled = online;
                        }

                        if (online)
                            Model.Milliseconds = $"({averageMilliseconds:##000}ms)";
                    });
                }
                catch { }
            };

            // Lets view-model code trigger the same reset and window swap.
            ViewModels.Globals.Login._SignOut = DoSignOut;
        }

        private void MiDeleteLocalSettings_Click(object sender, RoutedEventArgs e)
        {
            string title = FindStringResource("SettingsDeleteLocalSettingsTitle"),
                    message = FindStringResource("SettingsDeleteLocalSettingsMessage");

            var result = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes && Model != null)
            {
                bool deleted = Model.Execute_DeleteLocalSettings();
                // The restart notice appears only when the model reports the deletion succeeded.
                if (deleted)
                {
                    message = FindStringResource("SettingsDeleteLocalSettingsRestartMessage");

                    MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void MiDeleteLocalCachedData_Click(object sender, RoutedEventArgs e)
        {
            string title = FindStringResource("SettingsDeleteLocalCachedDataTitle"),
                    message = FindStringResource("SettingsDeleteLocalCachedDataMessage");

            var result = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes && Model != null)
            {
                bool deleted = Model.Execute_DeleteLocalCachedData();
                if (deleted)
                {
                    message = FindStringResource("SettingsDeleteLocalCachedDataRestartMessage");

                    MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
    }
}
