/*
 * Backs the main window: it keeps the list of open program tabs, opens registered programs by
 * name, closes and disposes them, and decides which menu entries the signed-in user sees. Menu
 * commands go to the private RunProgram, which builds the page, wraps it in a PageTabItem added to
 * ProgramTabs, and then starts that program's related programs. Assigning TabControl binds it to
 * ProgramTabs and opens Login. A start page's OnLogin hook then calls EnableMenuOptions, which
 * starts from HideMenuOptions and turns entries on from the user's roles. Four exclusive language
 * flags stay in step with Language and are reported through OnLanguageChange.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AzureRemoteService;
using EvveRen.TabControl;
using Ids;
using Newtonsoft.Json;
using Protocol.Data;

using ViewModels.Trips;
using Utils;
using Utils.Windows;
using ViewModels.Customers;
using ViewModels.Customers.Accounts;
using ViewModels.GlobalData;
using ViewModels.MapBrowser;
using ViewModels.Reports;
using ViewModels.Roles;
using ViewModels.StartPage;
using ViewModels.Trips.Boards;
using ViewModels.Trips.ImportShipments;
using ViewModels.Trips.SearchTrips;
using ViewModels.Trips.TripEntry;
using ViewModelsBase;
using XamlViewModel.Wpf;
using CommandViewModel;
using static Ids.IdsClient;
using SydeLor;

namespace ViewModels.MainWindow
{
    /// <summary>
    /// Properties keep their values in the base class store through Get and Set. The second
    /// argument to Get is the value a property reads before anything has been set, so a default of
    /// IsInDesignMode makes a property true in the designer and false at run time.
    /// </summary>
    public class MainWindowModel : XamlViewModel.Wpf.ViewModelBase
    {
        #region Const Setting Strings

        public string GLOBAL_ADDRESS_BOOK_NAME { get; } = "CORE_GLOBAL_ADDRESS_BOOK";

        public string NONE_DISPATCHING_ROUTE { get; } = "NONE_DISPATCHING_ROUTE";
        
        public string ACCOUNT_CHARGE_PREFIX { get; } = "account_pref_charge_";
        
        public string SURCHARGE_PREFIX { get; } = "surcharge_";
        
        /// <summary>
        /// The three user-settings keys share one base string; the search and pricing keys are that
        /// base with a suffix appended.
        /// </summary>
        public string GLOBAL_USER_SETTINGS_BASE { get; } = "!!!GLOBAL!!!USER!!!SETTINGS!!!";
        
        public string GLOBAL_USER_SETTINGS_SEARCH { get; } = "!!!GLOBAL!!!USER!!!SETTINGS!!!SEARCH";
        
        public string GLOBAL_USER_SETTINGS_PRICING { get; } = "!!!GLOBAL!!!USER!!!SETTINGS!!!PRICING";
        
        #endregion

        #region Model properties

        /// <summary>
        /// Set while one language handler clears the other three flags. The handlers that those
        /// assignments set off see it and do nothing, so the clearing does not bounce back and
        /// forth, and WhenLanguageChanges waits until the clearing ends.
        /// </summary>
        private bool InLanguageChange;

        /// <summary>
        /// Set while WhenLanguageChanges writes Language and raises OnLanguageChange. Writing
        /// Language sets a flag again through WhenLanguageTypeChange, and this guard stops that
        /// from re-entering the method.
        /// </summary>
        private bool InLanguageChangeEvent;

        public string Milliseconds
        {
            get => Get<string>(() => Milliseconds, "");
            set => Set(() => Milliseconds, value);
        }

        public bool IsIds
        {
            // Reads true in the designer and false at run time until WhenShowMenuChanges copies
            // the value from Globals.Security.
            get => Get(() => IsIds, IsInDesignMode);
            set => Set(() => IsIds, value);
        }

        /// <summary>
        /// Has no setter, so it always returns its default value; Execute_ShowHelp parses it as a
        /// Uri and opens it.
        /// </summary>
        public string HelpUri { get => Get(()=> HelpUri, "https://help.example/wiki/spaces/I2P/overview"); }

        /// <summary>
        /// The one collection that every open, close and lookup method works on. The constructor
        /// shares it as ProgramTabItems and WhenTabControlChanges makes it the tab control's
        /// ItemsSource, so adding an item here is what makes a tab appear.
        /// </summary>
        private readonly ObservableCollection<PageTabItem> ProgramTabs = new ObservableCollection<PageTabItem>();

        /// <summary>
        /// Selects one of four language variants. Language holds it as a single value and the four
        /// boolean flags below hold it as a radio group; the DependsUpon handlers keep the two
        /// forms in step.
        /// </summary>
        public enum LANGUAGE
        {
            DEFAULT,
            AUSTRALIAN,
            CANADIAN,
            US,
        };

        public LANGUAGE Language
        {
            get => Get(() => Language, LANGUAGE.DEFAULT);
            set => Set(() => Language, value);
        }

        /// <summary>
        /// The four language flags are saved settings and act as one radio group: setting one of
        /// them true clears the other three through its own DependsUpon handler. Default starts
        /// true and the other three start false.
        /// </summary>
        [Setting]
        public bool LanguageDefault
        {
            get => Get(() => LanguageDefault, true);
            set => Set(() => LanguageDefault, value);
        }

        [Setting]
        public bool LanguageAustralian
        {
            get => Get(() => LanguageAustralian, false);
            set => Set(() => LanguageAustralian, value);
        }

        [Setting] public bool LanguageCanadian
        {
            get => Get(() => LanguageCanadian, false);
            set => Set(() => LanguageCanadian, value);
        }

        [Setting]
        public bool LanguageUs
        {
            get => Get(() => LanguageUs, false);
            set => Set(() => LanguageUs, value);
        }

        /// <summary>
        /// A fresh PageTabControl is the value until the view assigns its own control. That
        /// assignment runs WhenTabControlChanges, which binds the tabs and opens Login.
        /// </summary>
        public PageTabControl TabControl
        {
            get => Get(() => TabControl, new PageTabControl());
            set => Set(() => TabControl, value);
        }

        public string UserName
        {
            get => Get(() => UserName, "");
            set => Set(() => UserName, value);
        }

        public bool UpdateAvailable
        {
            get => Get(() => UpdateAvailable, IsInDesignMode);
            set => Set(() => UpdateAvailable, value);
        }

        /// <summary>
        /// Refers to ProgramTabs after construction. Replacing it through the setter does not
        /// change which collection the open and close methods use.
        /// </summary>
        public ObservableCollection<PageTabItem> ProgramTabItems
        {
            get => Get(() => ProgramTabItems, new ObservableCollection<PageTabItem>());
            set => Set(() => ProgramTabItems, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// UserName starts as the localised not-signed-in text. Outside the designer most menu
        /// entries are hidden, so none show until EnableMenuOptions runs after login. In the
        /// designer the visibility defaults stay, so the full menu can be seen there.
        /// </summary>
        public MainWindowModel()
        {
            UserName = Globals.Dictionary.AsString("NotSignedIn");
            ProgramTabItems = ProgramTabs;
            if(!IsInDesignMode) HideMenuOptions();
        }

        #endregion

        #region DependsUpon Methods

        /// <summary>
        /// Turns on only the flag that matches Language; the matching flag's own handler clears the
        /// other three. For example, Language = US sets LanguageUs, and WhenLanguageUsChanges then
        /// clears Default, Australian and Canadian.
        /// </summary>
        [DependsUpon(nameof(Language))]
        public void WhenLanguageTypeChange()
        {
            switch(Language)
            {
                case LANGUAGE.DEFAULT: LanguageDefault = true; break;
                case LANGUAGE.AUSTRALIAN: LanguageAustralian = true; break;
                case LANGUAGE.CANADIAN: LanguageCanadian = true; break;
                case LANGUAGE.US: LanguageUs = true; break;
            }
        }

        /// <summary>
        /// Clears the other three flags while InLanguageChange is set, so their handlers skip and
        /// do not clear this flag in turn. The try/finally resets the guard even if one of the
        /// setters throws.
        /// </summary>
        [DependsUpon(nameof(LanguageDefault))]
        public void WhenLanguageDefaultChanges()
        {
            if(!InLanguageChange)
            {
                InLanguageChange = true;
                try
                {
                    LanguageAustralian = false;
                    LanguageCanadian = false;
                    LanguageUs = false;
                }
                finally
                {
                    InLanguageChange = false;
                }
            }
        }
        
        /// <summary>
        /// Same guarded clearing as WhenLanguageDefaultChanges, applied from the Australian flag.
        /// </summary>
        [DependsUpon(nameof(LanguageAustralian))]
        public void WhenLanguageAustralianChanges()
        {
            if(!InLanguageChange)
            {
                InLanguageChange = true;
                try
                {
                    LanguageDefault = false;
                    LanguageCanadian = false;
                    LanguageUs = false;
                }
                finally
                {
                    InLanguageChange = false;
                }
            }
        }
        
        /// <summary>
        /// Same guarded clearing, applied from the Canadian flag.
        /// </summary>
        [DependsUpon(nameof(LanguageCanadian))]
        public void WhenLanguageCanadianChanges()
        {
            if(!InLanguageChange)
            {
                InLanguageChange = true;
                try
                {
                    LanguageDefault = false;
                    LanguageAustralian = false;
                    LanguageUs = false;
                }
                finally
                {
                    InLanguageChange = false;
                }
            }
        }

        /// <summary>
        /// Same guarded clearing, applied from the US flag.
        /// </summary>
        [DependsUpon(nameof(LanguageUs))]
        public void WhenLanguageUsChanges()
        {
            if(!InLanguageChange)
            {
                InLanguageChange = true;
                try
                {
                    LanguageDefault = false;
                    LanguageAustralian = false;
                    LanguageCanadian = false;
                }
                finally
                {
                    InLanguageChange = false;
                }
            }
        }

        /// <summary>
        /// Called for a change to any of the four flags. It does nothing while a handler is
        /// clearing flags, while it is already running, or when no OnLanguageChange handler is
        /// attached; in that last case Language is not updated either.
        /// </summary>
        [DependsUpon(nameof(LanguageDefault))]
        [DependsUpon(nameof(LanguageAustralian))]
        [DependsUpon(nameof(LanguageCanadian))]
        [DependsUpon(nameof(LanguageUs))]
        public void WhenLanguageChanges()
        {
            if(!InLanguageChange && !InLanguageChangeEvent && OnLanguageChange != null)
            {
                InLanguageChangeEvent = true;
                try
                {
                    LANGUAGE language;
                    // When more than one flag is true, the first match wins in the order
                    // Australian, Canadian, US. For example, with both Canadian and US true the
                    // result is CANADIAN, and with all three false the result is DEFAULT.
                    if(LanguageAustralian) language = LANGUAGE.AUSTRALIAN;
                    else if(LanguageCanadian) language = LANGUAGE.CANADIAN;
                    else if(LanguageUs) language = LANGUAGE.US;
                    else language = LANGUAGE.DEFAULT;
                    // Language is written before the handler is called, so a subscriber that reads
                    // Language sees the same value it is passed.
                    Language = language;
                    OnLanguageChange(language);
                }
                finally
                {
                    InLanguageChangeEvent = false;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reuses the tab of a program with this name that is already running; otherwise it opens a
        /// new one. The arg is stored in page.Tag and passed to the page's view model through
        /// OnArgumentChange. If the page's data context is not a ViewModelBase, the tag is still
        /// set, but no tab is selected and no notification is sent.
        /// </summary>
        public void RunProgram(string pgmName, object arg)
        {
            ( PageTabItem tabItem, bool found ) = IsProgramRunning(pgmName);
            // arg != null becomes isPrimary, so a call with a null arg opens a new tab without
            // bringing it to the front.
            Page? page = found ? tabItem?.Content : RunProgram(pgmName, arg != null).Item2;
            if(page != null)
            {
                page.Tag = arg;
                if(ObjectExtensions.IsNotNull(page.DataContext)&&page.DataContext is XamlViewModel.Wpf.ViewModelBase viewModelBase)
                {
                    // tabItem is null for a newly opened program, so this line only selects a
                    // reused tab.
                    if(tabItem != null) tabItem.IsSelected = true;
                    viewModelBase.OnArgumentChange( arg );
                }
            }
        }
        
        /// <summary>
        /// Always opens another tab, even when a tab with this name already exists, then passes arg
        /// to its view model as RunProgram does.
        /// </summary>
        public void RunNewProgram(string pgmName, object arg)
        {
            Page? page = RunProgram(pgmName, arg != null).Item2;
            if(page != null)
            {
                page.Tag = arg;
                if(ObjectExtensions.IsNotNull(page.DataContext)&&page.DataContext is XamlViewModel.Wpf.ViewModelBase viewModelBase)
                {
                    // Scans from the end, so it selects the newest tab tagged with pgmName, which
                    // is the one just added. Related programs added after it always have other
                    // names, because a related name that is already open is skipped.
                    for(int i = ProgramTabs.Count-1; i >= 0; i--)
                    {
                        if(ProgramTabs[i].Tag is string pgmtag&&pgmtag==pgmName)
                        {
                            ProgramTabs[i].IsSelected = true;
                            break;
                        }
                    }
                    viewModelBase.OnArgumentChange( arg );
                }
            }
        }

        /// <summary>
        /// Runs on the UI dispatcher because it changes the bound tab collection. Walking the
        /// indices down from the end keeps each lower index valid while tabs are removed.
        /// </summary>
        public void CloseAllPrograms()
        {
            XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke( () =>
            {
                int index = ProgramTabs.Count;
                while(--index >= 0)
                {
                    var pageTabItem = ProgramTabs[index];
                    ProgramTabs.Remove(pageTabItem);

                    // The lowercased page title picks the page type to dispose, matched by prefix.
                    // For example, a title "Drivers Board" becomes "drivers board" and takes the
                    // DriversBoard branch. A page whose title matches none of the prefixes is not
                    // disposed itself; only its tab item is.
                    var title = pageTabItem.Content.Title.ToLower();
                    
                    Logging.WriteLogLine( $"Calling Dispose on tab {title}");

                    if(title.StartsWith("dispatch board"))
                    {
                        ((DispatchBoard)pageTabItem.Content).Dispose();
                    }
                    else if(title.StartsWith("drivers board"))
                    {
                        ((DriversBoard)pageTabItem.Content).Dispose();
                    }
                    else if(title.StartsWith("drivers map"))
                    {
                        ((MapBrowser.MapBrowser)pageTabItem.Content).Dispose();
                    }
                    else if(title.StartsWith("search"))
                    {
                        ((Trips.SearchTrips.SearchTrips)pageTabItem.Content).Dispose();
                    }
                    else if(title.StartsWith("shipment entry"))
                    {
                        ((TripEntry)pageTabItem.Content).Dispose();
                    }

                    // Each tab item is disposed, after its page when the page matched one of the
                    // prefixes above.
                    pageTabItem.Dispose();
                }
            } );
        }

        /// <summary>
        /// Removes and disposes the first tab whose content equals page. A page that is not in any
        /// tab is ignored.
        /// </summary>
        public void CloseProgram(Page page)
        {
            XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke( () =>
            {
                foreach(PageTabItem item in ProgramTabs)
                {
                    if(Equals(item.Content, page))
                    {
                        // The break straight after Remove is needed: moving on in a foreach over
                        // an ObservableCollection after changing it throws.
                        ProgramTabs.Remove(item);
                        item.Dispose();
                        // Closing the start page opens Shipment Entry in its place, through
                        // Globals.RunProgram.
                        if(item.Content.Title=="StartPage") Globals.RunProgram("Shipment Entry", null);
                        break;
                    }
                }
            } );
        }

        /// <summary>
        /// Works like the Page overload but matches the page's DataContext by reference, and opens
        /// nothing after the close.
        /// </summary>
        public void CloseProgram(XamlViewModel.Wpf.ViewModelBase model)
        {
            XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke( () =>
            {
                foreach(var item in ProgramTabs)
                {
                    if(item.Content.DataContext == model)
                    {
                        ProgramTabs.Remove(item);
                        item.Dispose();
                        break;
                    }
                }
            } );
        }

        /// <summary>
        /// Compares the tab's Tag, which the private RunProgram sets to the program name, using
        /// case-sensitive ordinal string equality, and returns the first match in tab order.
        /// </summary>
        private (PageTabItem?, bool) IsProgramRunning(string pgmName)
        {
            foreach(var tabItem in ProgramTabs)
            {
                if(tabItem.Tag is string pgmTag && pgmTag == pgmName) return (tabItem, true);
            }
            return (null, false);
        }

        /// <summary>
        /// Opens a new tab for a registered program without checking whether one is already open.
        /// The menu commands call this overload, because their bool argument fits it better than
        /// object, so repeated clicks add more tabs. Returns (null, null) when the name is not in
        /// Globals.Programs or when creating the page throws; the exception is only written to the
        /// console.
        /// </summary>
        private (PageTabItem?, Page?) RunProgram(string pgmName, bool isPrimary = true)
        {
            try
            {
                if(Globals.Programs.TryGetValue(pgmName, out var program))
                {
                    Logging.WriteLogLine( "\r\n----------------------------------------------------------------\r\nStarted program: " + pgmName );
                    // Activator.CreateInstance(Type) needs the page type to have a public
                    // parameterless constructor.
                    var page = (Page)Activator.CreateInstance(program.PageType);
                    // Loaded can fire more than once. Each time, OnLogin is assigned rather than
                    // added to, so the start page model keeps a single login handler.
                    page.Loaded += (sender, args) =>
                    {
                        if(page.DataContext is StartPageModel startPageModel)
                        {
                            startPageModel.OnLogin = async (companyName, userName) =>
                            {
                                // A new Ids carrier is sent to the setup wizard instead: menus are
                                // not enabled and this model's OnLogin is not raised.
                                if(Globals.Security.IsIds && Globals.Security.IsNewCarrier)
                                {
                                    XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke( () =>
                                    {
                                        RunProgram("IDS/Wizard", true);
                                    } );
                                    return;
                                }
                                // Menus are filled in before OnLogin is raised, so subscribers see
                                // the final menu visibility.
                                await EnableMenuOptions(userName);
                                OnLogin?.Invoke(companyName, userName);
                            };
                        }
                    };

                    // The header is the string resource keyed by the page's title, not by the
                    // program name; Tag keeps the program name for lookups.
                    var header = Globals.FindStringResource(page.Title);
                    var tabItem = new PageTabItem
                    {
                        Tag = pgmName,
                        Header = header,
                        AllowClose = program.AllowClose,
                        Content = page
                    };
                    ProgramTabs.Add(tabItem);

                    // Related programs open behind this tab (isPrimary false), only when they have
                    // no enabled check or it returns true, and only when no tab with that name is
                    // open yet. This stops the recursion on repeats: if A lists B and B lists A,
                    // each opens once, because A's tab already exists when B checks it.
                    if(program.RelatedPrograms != null)
                    {
                        foreach(var relatedProgram in program.RelatedPrograms)
                        {
                            var relatedName = relatedProgram.Item1;
                            if(relatedName != null && (relatedProgram.enabled == null || relatedProgram.enabled()) && !IsProgramRunning(relatedName).Item2)
                            {
                                RunProgram(relatedName, false);
                            }
                        }
                    }

                    // Selection happens after the related programs are added, so this tab, not one
                    // added after it, ends up in front.
                    if(isPrimary && ObjectExtensions.IsNotNull(TabControl)) TabControl.SelectedItem = tabItem;
                    return (tabItem, page);
                }
            }
            catch(Exception exception)
            {
                Console.WriteLine(exception);
            }
            return (null, null);
        }

        #endregion

        #region DependsUpon Methods

        /// <summary>
        /// Runs each time TabControl is assigned. Assigning it a second time opens another Login
        /// tab, because the private RunProgram does not reuse tabs.
        /// </summary>
        [DependsUpon(nameof(TabControl))]
        public void WhenTabControlChanges()
        {
            TabControl.ItemsSource = ProgramTabs;
            RunProgram("Login", true);
        }

        #endregion

        #region Commands

        /// <summary>
        /// The command is looked up in Commands under this property's name.
        /// </summary>
        public ICommand Install { get => Commands[nameof(Install)]; }

        public void Execute_FileExit()
        {
            OnExit?.Invoke();
        }

        /// <summary>
        /// The global address and data models are closed before OnSignOut is raised, so subscribers
        /// run after that data has been closed.
        /// </summary>
        public void Execute_SignOut()
        {
            GlobalAddressesModel.Close();
            GlobalDataModel.Close();
            OnSignOut?.Invoke();
        }

        public void Execute_SearchTrips()
        {
            RunProgram("Search Shipments", true);
        }

        /// <summary>
        /// The ! operators do not make the values non-null: both are null when Dispatch Board is
        /// not registered or its page fails to construct.
        /// </summary>
        public (PageTabItem, Page) Execute_DispatchBoard()
        {
            var (pageTabItem, page) = RunProgram("Dispatch Board", true);
            return (pageTabItem!,page!);
        }

        public void Execute_DriversBoard()
        {
            RunProgram("Drivers Board", true);
        }

        public void Execute_MaintainSettings()
        {
            RunProgram("Maintain Settings", true);
        }

        public void Execute_MaintainRoles()
        {
            RunProgram("Maintain Roles", true);
        }

        public void Execute_StaffAudit()
        {
            RunProgram("Staff Audit Trail", true);
        }

        public void Execute_TripAudit()
        {
            RunProgram("Trip Audit Trail", true);
        }

        public void Execute_TripEntry()
        {
            RunProgram("Shipment Entry", true);
        }

        public void Execute_MaintainRoutes()
        {
            RunProgram("Priority Maintain Routes", true);
        }

        public void Execute_RateWizard()
        {
            RunProgram("Rate Wizard", true);
        }

        public void Execute_ZoneWizard()
        {
            RunProgram("Zone Wizard", true);
        }

        public void Execute_ChargesWizard()
        {
            RunProgram("Charges Wizard", true);
        }

        /// <summary>
        /// The dialog is created only for what its constructor does, with the main window passed
        /// in; the instance is not kept.
        /// </summary>
        public void Execute_CustomerImport()
        {
            _ = new CustomerImport(System.Windows.Application.Current.MainWindow);
        }

        public void Execute_MapBrowser()
        {
            RunProgram("Map Browser", true);
        }

        public void Execute_Accounts()
        {
            RunProgram("Accounts", true);
        }

        public void Execute_AddressBook()
        {
            RunProgram("Address Book", true);
        }

        public void Execute_RouteShipments()
        {
            RunProgram("RouteShipments", true);
        }

        /// <summary>
        /// Builds the path of today's log in the Ids folder under the Personal folder: the date in
        /// yyyy-MM-dd form followed by -Ids2ClientLog.Txt. It opens that path with Process.Start,
        /// and a failure here is not caught, unlike in the folder commands.
        /// </summary>
        public void Execute_ViewCurrentLog()
        {
            var logLocation = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
            string logPath = logLocation + @"\Ids\" + DateTime.Now.ToString( @"yyyy-MM-dd" ) + "-Ids2ClientLog.Txt";
            Logging.WriteLogLine( $"Opening current log: {logPath}" );
            Process.Start( logPath );
        }

        /// <summary>
        /// If Explorer cannot be started, the error is logged and not thrown.
        /// </summary>
        public void Execute_ExploreLogDirectory()
        {
            var logLocation = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
            string logPath = logLocation + @"\Ids\";
            try
            {
                Process.Start( "explorer", logPath );
            }
            catch(Exception exception)
            {
                Logging.WriteLogLine( $"ERROR : Opening {logPath} : {exception}" );
            }
        }

        /// <summary>
        /// Deletes every *.Settings file in the Ids2Client folder under local application data. A
        /// failed delete is logged and makes the result false, and the loop goes on to the next
        /// file. A missing folder makes GetFiles throw out of this method rather than return false.
        /// </summary>
        public bool Execute_DeleteLocalSettings()
        {
            bool success = true;
            var localSettings = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
            string localSettingsPath = localSettings + @"\Ids2Client\";

            var directoryInfo = new DirectoryInfo( localSettingsPath );
            FileInfo[] localSettingFiles = directoryInfo.GetFiles( "*.Settings" );
            if(localSettingFiles.Length > 0)
            {
                foreach(FileInfo fileInfo in localSettingFiles)
                {
                    Logging.WriteLogLine( $"Deleting {fileInfo.FullName}" );
                    try
                    {
                        File.Delete( fileInfo.FullName );
                    }
                    catch(Exception exception)
                    {
                        Logging.WriteLogLine($"Exception thrown when deleting {fileInfo.FullName} : {exception}");
                        success = false;
                    }
                }
            }

            return success;
        }

        public bool Execute_DeleteLocalCachedData()
        {
            bool success = true;
            var localSettings = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
            string localSettingsPath = localSettings + @"\Ids2Client\";
            var directoryInfo = new DirectoryInfo( localSettingsPath );
            // The file prefix is the part of the account after the first slash. For example, an
            // account "east/acme" deletes the files matching acme*.json, and an account with no
            // slash is used whole.
            string account = Globals.DataContext.MainDataContext.Account;
            if(account.Contains("/")) account = account.Substring( account.IndexOf( "/", StringComparison.Ordinal ) + 1 );
            // Unlike in the settings method, a missing folder here is caught and reported as
            // false.
            try
            {
                FileInfo[] localDataFiles = directoryInfo.GetFiles(account + "*.json");
                if(localDataFiles.Length > 0)
                {
                    foreach(FileInfo fileInfo in localDataFiles)
                    {
                        Logging.WriteLogLine( $"Deleting {fileInfo.FullName}" );
                        try
                        {
                            File.Delete( fileInfo.FullName );
                        }
                        catch(Exception exception)
                        {
                            Logging.WriteLogLine($"Exception thrown when deleting {fileInfo.FullName} : {exception}");
                            success = false;
                        }
                    }
                }
            }
            catch(Exception exception)
            {
                Console.WriteLine(exception);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// If Explorer cannot be started, the error is logged and not thrown.
        /// </summary>
        public void Execute_ExploreLocalSettingsDirectory()
        {
            var localSettings = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
            string localSettingsPath = localSettings + @"\Ids2Client\";
            try
            {
                Process.Start( "explorer", localSettingsPath );
            }
            catch(Exception exception)
            {
                Logging.WriteLogLine( $"ERROR : Opening {localSettingsPath} : {exception}" );
            }
        }

        public void Execute_LanvariaInventory()
        {
            RunProgram("Lanvaria Inventory", true);
        }
        
        public void Execute_UpliftProducts()
        {
            RunProgram("Uplift Products", true);
        }
        
        public void Execute_UpliftShipments()
        {
            RunProgram("Uplift Shipments", true);
        }

        /// <summary>
        /// The import window is created only for what its constructor does; the instance is not
        /// kept.
        /// </summary>
        public void Execute_ImportShipments()
        {
            Logging.WriteLogLine( @"DEBUG Import Files" );
            new ImportShipments( Application.Current.MainWindow, true );
        }
        
        public void Execute_ReportBrowser()
        {
            RunProgram("Reports", true);
        }

        public void Execute_PricingPosting()
        {
            RunProgram("Pricing/Posting", true);
        }

        public void Execute_Invoicing()
        {
            RunProgram("Invoicing", true);
        }

        public void Execute_StressTest()
        {
            RunProgram("Stress Test", true);
        }

        /// <summary>
        /// The order matters: the tabs are closed and their pages disposed, sign-out handlers run,
        /// the installer starts if an Updater is set, and the application shuts down last.
        /// </summary>
        public void Execute_Install()
        {
            CloseAllPrograms();
            OnSignOut?.Invoke();
            Updater?.RunInstall();
            System.Windows.Application.Current.Shutdown();
        }

        #endregion

        #region Events

        /// <summary>
        /// Public delegate fields rather than events, so any holder can assign or replace them;
        /// each one is invoked only when it is non-null.
        /// </summary>
        public delegate void OnChangeLanguageEvent(LANGUAGE language);

        public delegate void OnLoginEvent(string companyName, string userName);
        public delegate void OnSignOutEvent();

        public OnChangeLanguageEvent? OnLanguageChange;
        public OnLoginEvent? OnLogin;
        public OnSignOutEvent? OnSignOut;
        public OnSignOutEvent? OnExit;
        
        /// <summary>
        /// Read only by Execute_Install, which skips the install when this is null.
        /// </summary>
        public Updater Updater;

        #endregion

        #region Properties

        public string VersionNumber
        {
            // Starts as the running version from Globals.CurrentVersion until it is set.
            get=>Get(()=>VersionNumber,Globals.CurrentVersion.IDS_VERSION);
            set=>Set(()=>VersionNumber, value);
        }

        public string Account
        {
            get => Get( () => Account, "" );
            set => Set( () => Account, value );
        }

        public string Slot
        {
            get => Get( () => Slot, "" );
            set => Set( () => Slot, value );
        }

        public bool IsProductionSlot
        {
            get => Get( () => IsProductionSlot, false );
            set => Set( () => IsProductionSlot, value );
        }

        /// <summary>
        /// Starts true, matching IsProductionSlot's default of false.
        /// </summary>
        public bool IsTestingSlot
        {
            get => Get( () => IsTestingSlot, true );
            set => Set( () => IsTestingSlot, value );
        }

        #endregion

        #region DependsUpon Methods

        /// <summary>
        /// Recomputed only when Slot changes, so IsProductionSlot must be set before Slot for the
        /// two flags to agree.
        /// </summary>
        [DependsUpon(nameof(Slot))]
        public void WhenSlotChanges()
        {
            IsTestingSlot = !IsProductionSlot;
        }

        #endregion

        #region Help

        public ICommand ShowHelp { get => Commands[nameof(ShowHelp)]; }

        /// <summary>
        /// Parsing through Uri makes a malformed HelpUri throw here, before anything is started;
        /// the absolute form of the Uri is passed to Process.Start.
        /// </summary>
        public void Execute_ShowHelp()
        {
            Logging.WriteLogLine( "Opening " + HelpUri );
            var uri = new Uri(HelpUri);
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
        }

        #endregion

        #region Settings

        /// <summary>
        /// Saved setting; nothing in this class reads or changes it.
        /// </summary>
        [Setting]
        public bool ShowIcons
        {
            get => Get( () => ShowIcons, false );
            set => Set( () => ShowIcons, value );
        }

        /// <summary>
        /// Menu visibility flags. Those whose default is IsInDesignMode are hidden at run time
        /// until they are set. The others default to true, but outside the designer the
        /// constructor's HideMenuOptions call sets most of them false.
        /// </summary>
        public bool InventoryVisible
        {
            get => Get( () => InventoryVisible, IsInDesignMode );
            set => Set( () => InventoryVisible, value );
        }

        public bool RolesVisible
        {
            get => Get( () => RolesVisible, true );
            set => Set( () => RolesVisible, value );
        }

        public bool PreferencesVisible
        {
            get => Get( () => PreferencesVisible, true );
            set => Set( () => PreferencesVisible, value );
        }

        public bool ReportsVisible
        {
            get => Get( () => ReportsVisible, true );
            set => Set( () => ReportsVisible, value );
        }

        public bool AuditVisible
        {
            get => Get( () => AuditVisible, true );
            set => Set( () => AuditVisible, value );
        }

        public bool AuditStaffVisible
        {
            get => Get( () => AuditStaffVisible, true );
            set => Set( () => AuditStaffVisible, value );
        }

        public bool AuditTripVisible
        {
            get => Get( () => AuditTripVisible, true );
            set => Set( () => AuditTripVisible, value );
        }

        public bool StaffVisible
        {
            get => Get( () => StaffVisible, true );
            set => Set( () => StaffVisible, value );
        }

        public bool MaintainStaffVisible
        {
            get => Get( () => MaintainStaffVisible, true );
            set => Set( () => MaintainStaffVisible, value );
        }
        
        public bool ShiftRatesVisible
        {
            get => Get( () => ShiftRatesVisible, true );
            set => Set( () => ShiftRatesVisible, value );
        }

        /// <summary>
        /// Like the other menu commands, it opens a new Maintain Staff tab on each use.
        /// </summary>
        public ICommand MaintainStaff { get => Commands[nameof(MaintainStaff)]; }

        public void Execute_MaintainStaff()
        {
            RunProgram("Maintain Staff", true);
        }
        
        public ICommand ShiftRates { get => Commands[nameof(ShiftRates)]; }

        public void Execute_ShiftRates()
        {
            RunProgram("Shift Rates", true);
        }

        public bool ShipmentsVisible
        {
            get => Get( () => ShipmentsVisible, true );
            set => Set( () => ShipmentsVisible, value );
        }

        public bool ShipmentVisible
        {
            get => Get( () => ShipmentVisible, true );
            set => Set( () => ShipmentVisible, value );
        }

        public bool AdvancedShipmentVisible
        {
            get => Get( () => AdvancedShipmentVisible, true );
            set => Set( () => AdvancedShipmentVisible, value );
        }

        public bool SearchVisible
        {
            get => Get( () => SearchVisible, true );
            set => Set( () => SearchVisible, value );
        }

        public bool RoutesVisible
        {
            get => Get( () => RoutesVisible, true );
            set => Set( () => RoutesVisible, value );
        }

        public bool BoardsVisible
        {
            get => Get( () => BoardsVisible, true );
            set => Set( () => BoardsVisible, value );
        }

        public bool DispatchBoardVisible
        {
            get => Get( () => DispatchBoardVisible, true );
            set => Set( () => DispatchBoardVisible, value );
        }

        public bool DriversBoardVisible
        {
            get => Get( () => DriversBoardVisible, true );
            set => Set( () => DriversBoardVisible, value );
        }

        public bool RateWizardVisible
        {
            get => Get( () => RateWizardVisible, true );
            set => Set( () => RateWizardVisible, value );
        }

        public bool LogsVisible
        {
            get => Get( () => LogsVisible, true );
            set => Set( () => LogsVisible, value );
        }

        public bool ViewLogsVisible
        {
            get => Get( () => ViewLogsVisible, true );
            set => Set( () => ViewLogsVisible, value );
        }

        public bool ExploreLogsVisible
        {
            get => Get( () => ExploreLogsVisible, true );
            set => Set( () => ExploreLogsVisible, value );
        }

        public bool CustomersVisible
        {
            get => Get( () => CustomersVisible, true );
            set => Set( () => CustomersVisible, value );
        }

        public bool CustomerAccountsVisible
        {
            get => Get( () => CustomerAccountsVisible, true );
            set => Set( () => CustomerAccountsVisible, value );
        }

        public bool CustomerAddressesVisible
        {
            get => Get( () => CustomerAddressesVisible, true );
            set => Set( () => CustomerAddressesVisible, value );
        }

        public bool LanvariaVisible
        {
            get => Get( () => LanvariaVisible, IsInDesignMode );
            set => Set( () => LanvariaVisible, value );
        }

        /// <summary>
        /// HideMenuOptions does not reset this flag or LanvariaShipmentsVisible; only
        /// EnableMenuOptions sets them, to true for Ids users and from the roles for everyone else.
        /// </summary>
        public bool LanvariaProductsVisible
        {
            get => Get( () => LanvariaProductsVisible, true );
            set => Set( () => LanvariaProductsVisible, value );
        }

        public bool LanvariaShipmentsVisible
        {
            get => Get( () => LanvariaShipmentsVisible, true );
            set => Set( () => LanvariaShipmentsVisible, value );
        }

        #endregion

        #region Status Bar

        /// <summary>
        /// Status bar commands open tabs by program name, in the same way as the menu commands.
        /// </summary>
        public void Execute_ServerTime()
        {
            RunProgram("Server Time", true);
        }

        public void Execute_BackupRestore()
        {
            RunProgram("Backup/Restore", true);
        }

        public void Execute_TestReports()
        {
            RunProgram("Web Reports", true);
        }

        #endregion

        #region New Trip Entry

        public ICommand NewTripEntry { get => Commands[nameof(NewTripEntry)]; }

        public void Execute_NewTripEntry()
        {
        }

        #endregion

        #region Show Menu and Visibility Options

        /// <summary>
        /// Stays true in the designer so the menu can be seen there; changing it refreshes IsIds.
        /// </summary>
        public bool ShowMenu
        {
            get => Get( () => ShowMenu, IsInDesignMode );
            set => Set( () => ShowMenu, value );
        }

        /// <summary>
        /// IsIds is copied from Globals.Security each time ShowMenu changes, not when the security
        /// state itself changes.
        /// </summary>
        [DependsUpon(nameof(ShowMenu))]
        public void WhenShowMenuChanges()
        {
            IsIds = Globals.Security.IsIds;
        }

        /// <summary>
        /// Hides everything first, then shows menu entries for the user. Ids users get everything;
        /// any other user gets the union of the grants in their roles. The flags are written on the
        /// UI dispatcher after the roles request completes, so callers that await this method see
        /// the final state.
        /// </summary>
        public async Task EnableMenuOptions(string userName)
        {
            Protocol.Data.Roles? roles;
            HideMenuOptions();
            bool hasInventory = Globals.Modules.HasInventoryModule;
            // This value lasts only while the roles request is awaited; both branches below assign
            // Routes again.
            RoutesVisible = Globals.Modifications.IsPriority;
            bool isLanvaria = Globals.Modifications.IsLanvaria;
            bool isIds;
            // The designer gets an empty role list and is treated as Ids with inventory, so no
            // server call is made.
            if(IsInDesignMode)
            {
                roles = new Protocol.Data.Roles();
                isIds = true;
                hasInventory = true;
            }
            else
            {
                // Casts the shared Azure client to IdsClient and awaits the roles of this staff
                // member; the cast throws if the client is of another type.
                roles = await ( (IdsClient)AzureRemoteService.Azure.Client ).RequestStaffMemberRoles( userName );
                isIds = Globals.Security.IsIds;
            }

            // The flags are bound to the view, so they are changed on the UI dispatcher.
            XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke( () =>
            {
                // An Ids user sees every menu, and roles are not read; Inventory still depends on
                // the installed module.
                if(isIds)
                {
                    InventoryVisible = hasInventory;
                    PreferencesVisible = true;
                    RolesVisible = true;
                    ShipmentsVisible = true;
                    ShipmentVisible = true;
                    AdvancedShipmentVisible = true;
                    SearchVisible = true;
                    ReportsVisible = true;
                    AuditVisible = true;
                    AuditStaffVisible = true;
                    AuditTripVisible = true;
                    StaffVisible = true;
                    MaintainStaffVisible = true;
                    ShiftRatesVisible = true;
                    RoutesVisible = true;
                    BoardsVisible = true;
                    DispatchBoardVisible = true;
                    DriversBoardVisible = true;
                    RateWizardVisible = true;
                    LogsVisible = true;
                    ViewLogsVisible = true;
                    ExploreLogsVisible = true;
                    CustomersVisible = true;
                    CustomerAccountsVisible = true;
                    CustomerAddressesVisible = true;
                    LanvariaVisible = true;
                    LanvariaProductsVisible = true;
                    LanvariaShipmentsVisible = true;
                }
                else
                {
                    // Template granting everything, used in place of the stored JSON for
                    // administrator roles. Inventory and Lanvaria stay tied to the installed
                    // module and modification.
                    var role = new Protocol.Data.Role
                    {
                        Inventory = hasInventory,
                        Routes = true,
                        Roles = true,
                        CanCreate = true,
                        Preferences = true,
                        Shipment = true,
                        Shipments = true,
                        AdvancesShipment = true,
                        Search = true,
                        Reports = true,
                        Audit = true,
                        AuditStaff = true,
                        AuditTrip = true,
                        Staff = true,
                        MaintainStaff = true,
                        ShiftRates = true,
                        Boards = true,
                        DriversBoard = true,
                        DispatchBoard = true,
                        RateWizard = true,
                        Logs = true,
                        ViewLog = true,
                        ExploreLog = true,
                        Customers = true,
                        CustomerAccounts = true,
                        CustomerAddresses = true,
                        CanEdit = true,
                        CanDelete = true,
                        CanView = true,
                        Lanvaria = isLanvaria,
                        LanvariaProducts = isLanvaria,
                        LanvariaShipments = isLanvaria
                    };
                    
                    // LanvariaVisible starts from the modification flag, but any role that is read
                    // below assigns it again.
                    LanvariaVisible = Globals.Modifications.IsLanvaria;

                    // Flags are OR-ed over all roles, starting from hidden. For example, roles A
                    // with Search=true and B with Search=false leave SearchVisible true, and a
                    // grant never turns off once it is given.
                    foreach (Protocol.Data.Role currentRole in roles)
                    {
                        try
                        {
                            // An administrator role uses the template above instead of its JSON.
                            // For other roles, JSON that reads as null becomes a Role with its
                            // default flags. A role whose JSON fails to parse throws into the
                            // empty catch and adds nothing.
                            var serializeRole = ( currentRole.IsAdministrator ) ? role : JsonConvert.DeserializeObject<Protocol.Data.Role>( currentRole.JsonObject ) ?? new Protocol.Data.Role();
                            // Inventory needs both the role grant and the module: a role with
                            // Inventory=true leaves the entry hidden when the module is not
                            // installed.
                            InventoryVisible |= serializeRole.Inventory & hasInventory;
                            PreferencesVisible |= serializeRole.Preferences | isIds;
                            RolesVisible |= serializeRole.Roles;
                            ShipmentsVisible |= serializeRole.Shipments;
                            ShipmentVisible |= serializeRole.Shipment;
                            AdvancedShipmentVisible |= serializeRole.AdvancesShipment;
                            SearchVisible |= serializeRole.Search;
                            ReportsVisible |= serializeRole.Reports;
                            AuditVisible |= serializeRole.Audit;
                            AuditStaffVisible |= serializeRole.AuditStaff;
                            AuditTripVisible |= serializeRole.AuditTrip;
                            StaffVisible |= serializeRole.Staff;
                            MaintainStaffVisible |= serializeRole.MaintainStaff;
                            ShiftRatesVisible |= serializeRole.ShiftRates;
                            RoutesVisible |= serializeRole.Routes;
                            BoardsVisible |= serializeRole.Boards;
                            DispatchBoardVisible |= serializeRole.DispatchBoard;
                            DriversBoardVisible |= serializeRole.DriversBoard;
                            RateWizardVisible |= serializeRole.RateWizard;
                            LogsVisible |= serializeRole.Logs;
                            ViewLogsVisible |= serializeRole.ViewLog;
                            ExploreLogsVisible |= serializeRole.ExploreLog;
                            CustomersVisible |= serializeRole.Customers;
                            CustomerAccountsVisible |= serializeRole.CustomerAccounts;
                            CustomerAddressesVisible |= serializeRole.CustomerAddresses;
                            // Unlike the other flags, the Lanvaria flags are assigned, not OR-ed,
                            // so the last role read decides them. For example, roles [A:
                            // Lanvaria=true, B: Lanvaria=false] leave LanvariaVisible false.
                            if(isLanvaria)
                            {
                                LanvariaVisible = serializeRole.Lanvaria;
                                LanvariaProductsVisible = serializeRole.LanvariaProducts;
                                LanvariaShipmentsVisible = serializeRole.LanvariaShipments;
                            }
                            else
                            {
                                LanvariaVisible = false;
                                LanvariaProductsVisible = false;
                                LanvariaShipmentsVisible = false;
                            }
                            
                            // The administrator template already grants everything, and later
                            // roles could only change the Lanvaria flags, so stopping here keeps
                            // the template's values.
                            if (currentRole.IsAdministrator)
                            {
                                break;
                            }

                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    // Whatever the roles grant, Routes ends hidden for a user who is not Ids.
                    RoutesVisible = false;
                }
            } );
        }

        /// <summary>
        /// Resets the menu flags to false before roles are applied, so grants from a previous
        /// sign-in start over. LanvariaProductsVisible and LanvariaShipmentsVisible are left
        /// unchanged.
        /// </summary>
        private void HideMenuOptions()
        {
            InventoryVisible = false;
            PreferencesVisible = false;
            RolesVisible = false;
            ShipmentsVisible = false;
            ShipmentVisible = false;
            AdvancedShipmentVisible = false;
            SearchVisible = false;
            ReportsVisible = false;
            AuditVisible = false;
            AuditStaffVisible = false;
            AuditTripVisible = false;
            StaffVisible = false;
            MaintainStaffVisible = false;
            ShiftRatesVisible = false;
            RoutesVisible = false;
            BoardsVisible = false;
            DispatchBoardVisible = false;
            DriversBoardVisible = false;
            RateWizardVisible = false;
            LogsVisible = false;
            ViewLogsVisible = false;
            ExploreLogsVisible = false;
            CustomersVisible = false;
            CustomerAccountsVisible = false;
            CustomerAddressesVisible = false;
            LanvariaVisible = false;
        }

        #endregion
    }
}
