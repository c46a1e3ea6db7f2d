/*
 * Keeps one lazily created view model that caches the program's customer companies and the global
 * address book. It fetches them through the Azure client and saves them to encrypted JSON files
 * under the local application data folder. The private constructor restores both cache files
 * first. A one-shot timer then runs the startup work off the UI thread: it reads preferences,
 * starts the periodic global address reload, refreshes the company list and starts a background
 * worker that caches address lists for each account. Global address loaders key entries by
 * lower-cased company name, and the case-insensitive lookups compare against those keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Threading;
using Protocol.Data;
using System.Collections.ObjectModel;
using System.IO;
using ViewModels.Trips.TripEntry;
using Newtonsoft.Json;
using Utils;
using Utils.Windows;
using AzureRemoteService;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using EvveRen.TabControl;
using XamlViewModel.Wpf;

namespace ViewModels.Customers
{
  public class GlobalAddressesModel : ViewModelBase
  {
    /// <summary>
    /// Serialized shape of the per-account address cache file; both dictionaries are keyed by the
    /// account names returned from the customer code list.
    /// </summary>
    public class CompanyAddressData
    {
      public Dictionary<string, CompanySummaryList> DictCompanySummarysList { get; set; } = new Dictionary<string, CompanySummaryList>();
      public Dictionary<string, CompanyDetailList> DictCompanyDetailsList { get; set; } = new Dictionary<string, CompanyDetailList>();
    }

    /// <summary>
    /// Serialized shape of the company cache file: the enabled companies and their sorted names,
    /// written by SaveCompanyData and read back by LoadCachedCompanyData.
    /// </summary>
    public class CompanyData
    {
      public List<CompanyAddress> CompanyAddresses { get; set; } = new List<CompanyAddress>();
      public List<string> EnabledNames { get; set; } = new List<string>();
    }

    private static readonly SemaphoreSlim MultiEntrySem = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Shared instance handed out by GetInstance and cleared by Close.
    /// </summary>
    private static GlobalAddressesModel instance;
    /// <summary>
    /// Periodic reload timer; StartUpdateGlobalAddressesTimer creates it on the application
    /// dispatcher.
    /// </summary>
    private DispatcherTimer UpdateGlobalAddressesTimer;
    /// <summary>
    /// Summary address lists per account name, filled from the cached address file and by the
    /// background worker, which locks on the dictionary itself while it runs.
    /// </summary>
    public Dictionary<string, CompanySummaryList> DictCompanySummaryListsByAccountId { get; set; } = new Dictionary<string, CompanySummaryList>();
    public Dictionary<string, CompanyDetailList> DictCompanyDetailListsByAccountId { get; set; } = new Dictionary<string, CompanyDetailList>();
    public static string GlobalAddressBookId = Globals.DataContext.MainDataContext.GLOBAL_ADDRESS_BOOK_NAME;
    /// <summary>
    /// One-shot timer with a 1 ms interval that moves the startup sequence out of the constructor;
    /// AutoReset false makes it fire once.
    /// </summary>
    Timer CreateTimer = new Timer(1) { AutoReset = false };
    /// <summary>
    /// Reload period in minutes for the global address timer; GetPreferences replaces it when a
    /// matching preference has a nonzero value.
    /// </summary>
    int TimerInterval = 120;
    /// <summary>
    /// Checked between company requests in GetCompaniesAndUpdateCurrentCollectionAsync, so a cancel
    /// stops that loop before the lists are replaced.
    /// </summary>
    readonly CancellationTokenSource CancellationToken = new CancellationTokenSource();
    /// <summary>
    /// Runs Worker_DoWorkLoadAddressesForCompanies once, after the startup company refresh.
    /// </summary>
    readonly BackgroundWorker Worker = new BackgroundWorker();

    private GlobalAddressesModel()
    {
      Logging.WriteLogLine("Creating GlobalAddressModel...");
      // Cached files are read synchronously, so Companies and CompanyNames hold the last saved
      // data as soon as GetInstance returns, before any server reply.
      LoadCachedCompanyData();
      LoadCachedCompanyAddressData();

      // Runs on a thread-pool thread. Preferences come first so TimerInterval is set before the
      // reload timer is built, and the first tick is fired by hand so the global book loads now
      // instead of after a full interval.
      CreateTimer.Elapsed += async (_, args) =>
      {
        CreateTimer.Enabled = false;
        await GetPreferences();
        if (!IsUpdateGlobalAddressesTimerRunning())
        {
          StartUpdateGlobalAddressesTimer();
          UpdateGlobalAddresses_Tick(null, null);
        } // if
        await GetCompaniesAndUpdateCurrentCollectionAsync();
        Worker.DoWork += Worker_DoWorkLoadAddressesForCompanies;
        Worker.RunWorkerCompleted += Worker_Completed;
        Worker.RunWorkerAsync();
        CreateTimer = null;
        Logging.WriteLogLine("DEBUG Loaded == true");
        Loaded = true;
      };
      // The constructor returns at once; the elapsed handler does the slow server work about 1 ms
      // later.
      CreateTimer.Enabled = true;
    }

    public static bool Loaded { get; private set; }

    /// <summary>
    /// The caller argument plays no part in the result.
    /// </summary>
    public static GlobalAddressesModel GetInstance(object caller)
    {
      return instance ?? (instance = new GlobalAddressesModel());
    }

    /// <summary>
    /// Empties the collections and forgets the instance, so the next GetInstance builds a fresh one
    /// that reloads from cache and server.
    /// </summary>
    public static void Close()
    {
      if (instance != null)
      {
        Logging.WriteLogLine("Deleting GlobalAddressesModel instance");
        instance.EmptyData();
        instance = null;
      } // if
    }

    /// <summary>
    /// Merges one change into the working lists and saves them. A new trimmed name is inserted in
    /// case-insensitive order. The address with the same CompanyNumber is replaced, or dropped when
    /// the new one is disabled. Either argument may be null to change only the other.
    /// </summary>
    public void AddUpdateCompany(string companyName, CompanyAddress companyAddress)
    {
      if (companyName != null)
      {
        Logging.WriteLogLine("Updating " + companyName + " in local storage");
        companyName = companyName.Trim();
        if (!CompanyNames.Contains(companyName))
        { // it's definitely not there yet, so add it
          // Example: adding "beta" to ["Alpha", "Gamma"] builds ["beta", "Alpha", "Gamma"], which
          // is then ordered by lower case to ["Alpha", "beta", "Gamma"] and assigned through the
          // property setter.
          List<string> NewNames = new List<string>(1 + CompanyNames.Count) { companyName };
          NewNames.AddRange(CompanyNames);
          CompanyNames = new List<string>();
          CompanyNames.AddRange(NewNames.OrderBy(n => n.ToLower()));
        } // if
      } // if

      if (companyAddress != null)
      {
        CompanyAddress C = Companies.Where(c => c.CompanyNumber == companyAddress.CompanyNumber).FirstOrDefault();
        if (C != null)
        {
          // Removing first means a disabled update takes the company out entirely instead of
          // leaving the old copy.
          Companies.Remove(C);
        } // if
        if (companyAddress.Enabled)
        {
          Companies.Add(companyAddress);
        } // if
      } // if

      Logging.WriteLogLine("Saving updated companies locally");
      CompanyData Cd = new CompanyData();
      Cd.CompanyAddresses.AddRange(Companies);
      Cd.EnabledNames.AddRange(CompanyNames);
      SaveCompanyData(Cd);
      // Pushes the changed list to every open shipment entry tab.
      ReloadCompaniesInTabs();
    }

    /// <summary>
    /// Finds tabs whose content is a TripEntry and calls ReloadPrimaryCompanies on its
    /// TripEntryModel through the dispatcher, because callers may be off the UI thread.
    /// </summary>
    public void ReloadCompaniesInTabs()
    {
      ObservableCollection<PageTabItem> PageTabItems = Globals.DataContext.MainDataContext.ProgramTabItems;
      foreach (PageTabItem Ti in PageTabItems)
      {
        if (Ti.Content is TripEntry)
        {
          Logging.WriteLogLine("Updating Accounts in extant Shipment Entry tabs");
          Dispatcher.Invoke(new Action(() =>
          {
            ((TripEntryModel)Ti.Content.DataContext).ReloadPrimaryCompanies();
          })); // method and Invoke
        } // if
      } // foreach
    }

    /// <summary>
    /// Replaces both global address collections with the caller's; caller is unused, and cas must
    /// not be null because its Count is logged.
    /// </summary>
    public void UpdateGlobalAddresses(object caller, SortedDictionary<string, CompanyByAccountSummary> cas, SortedDictionary<string, CompanyDetail> cds)
    {
      Logging.WriteLogLine($"Updating {cas.Count} global addresses");
      GlobalAddresses = cas;
      GlobalDetailedAddresses = cds;
    }

    /// <summary>
    /// Merges server companies into the working lists, matching by CompanyName. A new company is
    /// appended and its CompanyNumber goes into CompanyNames; a known one is replaced at the same
    /// index. Null or empty input changes and saves nothing.
    /// </summary>
    public void UpdateGlobalCompanies(List<CompanyAddress> cas)
    {
      if (cas != null && cas.Count > 0)
      {
        foreach (CompanyAddress ca in cas)
        {
          Logging.WriteLogLine("Processing " + ca.CompanyName + " (" + ca.CompanyNumber + ")");
          bool CoInWorkingCopy = Companies.Where(C => C.CompanyName == ca.CompanyName).Any();
          if (!CoInWorkingCopy)
          {
            Logging.WriteLogLine("\tAdding " + ca.CompanyNumber);
            Companies.Add(ca);
            CompanyNames.Add(ca.CompanyNumber);
          } // if
          else
          {
            Logging.WriteLogLine("\tUpdating " + ca.CompanyName);
            for (int I = 0; I < Companies.Count; I++)
            {
              if (Companies[I].CompanyName == ca.CompanyName)
              {
                Companies.RemoveAt(I);
                Companies.Insert(I, ca);
                break;
              }  // if
            } // for
            for (int I = 0; I < CompanyNames.Count; I++)
            {
              if (CompanyNames[I] != null)
              {
                if (CompanyNames[I] == ca.CompanyNumber)
                {
                  CompanyNames.RemoveAt(I);
                  CompanyNames.Insert(I, ca.CompanyNumber);
                  break;
                }  // if
              }  // if
            } // for
          } // else
        } // foreach

        // Both lists are re-sorted case-insensitively after the merge so appended entries land in
        // order; CompanyName must be non-null for ToLower.
        Companies = Companies.OrderBy(obj => obj.CompanyName.ToLower()).ToList();
        CompanyNames.Sort(StringComparer.CurrentCultureIgnoreCase);

        Logging.WriteLogLine("Saving updated companies locally");
        CompanyData Cd = new CompanyData();
        Cd.CompanyAddresses.AddRange(Companies);
        Cd.EnabledNames.AddRange(CompanyNames);
        SaveCompanyData(Cd);
      } // if
    }

    /// <summary>
    /// Linear scan of the GlobalAddresses keys after trimming and lower-casing the input. Returns
    /// (true, stored key) on a match, otherwise (false, original input); null or blank input
    /// returns (false, input). Example: " Acme Ltd" matches key "acme ltd" and returns (true, "acme
    /// ltd").
    /// </summary>
    public (bool,string) DoesGlobalAddressIncludeAddressCaseInsensitive(string address)
    {
      bool Found = false;
      string RealAddress = address;
      if (address.IsNotNullOrWhiteSpace())
      {
        address = address.Trim().ToLower();
        foreach (string A in GlobalAddresses.Keys)
        {
          if (A.ToLower() == address)
          {
            Logging.WriteLogLine("Found match: looking for " + address + ", found " + A);
            Found = true;
            RealAddress = A;
            break;
          }
        }
      }
      return (Found, RealAddress);
    }

    /// <summary>
    /// Same scan as DoesGlobalAddressIncludeAddressCaseInsensitive, but over the
    /// GlobalDetailedAddresses keys.
    /// </summary>
    public (bool,string) DoesGlobalDetailedAddressIncludeAddressCaseInsensitive(string address)
    {
      bool Found = false;
      string RealAddress = address;
      if (address.IsNotNullOrWhiteSpace())
      {
        address = address.Trim().ToLower();
        foreach (string A in GlobalDetailedAddresses.Keys)
        {
          if (A.ToLower() == address)
          {
            Logging.WriteLogLine("Found match: looking for " + address + ", found " + A);
            Found = true;
            RealAddress = A;
            break;
          }
        }
      }
      return (Found, RealAddress);
    }

    /// <summary>
    /// Pelrimex are kept to 100 characters or fewer. A longer id is cut to 94 characters, then "_"
    /// and a counter 0 to 9999 are added, giving at most 100.
    /// </summary>
    public string BuildSecondaryId(string accountId, string companyName)
    {
      string secondaryId = accountId + "_" + companyName;
      if (secondaryId.Length > 100)
      {
        bool Unique = false;
        secondaryId = secondaryId.Substring(0, 94);
        secondaryId += "_";
        string Prefix = secondaryId;
        // Tries suffixes from 0 upward and keeps the first id that no entry in Companies already
        // uses as SecondaryId. Example: a 120-character id becomes its first 94 characters plus
        // "_0", 96 characters, when that is free.
        for (int I = 0; I < 10000; I++)
        {
          secondaryId = Prefix + I.ToString();
          if (!Companies.Where(c => c.SecondaryId == secondaryId).Any())
          {
            Unique = true;
            break;
          }
        }
        if (!Unique)
        {
          // Length check: accountId, one "_" and 100 - (accountId.Length + 2) random characters
          // give 99 characters in all.
          string FallbackId = accountId + "_" + RandomString(100 - (accountId.Length + 2));
          Logging.WriteLogLine("ERROR Can't make a secondary id for " + secondaryId + " - using " + FallbackId);
          secondaryId = FallbackId;
        }
      }
      return secondaryId;
    }

    /// <summary>
    /// Fills the requested length with random letters and digits, seeding Random from the current
    /// clock ticks cast to int.
    /// </summary>
    internal static string RandomString(int length)
    {
      const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
      char[] Chars = new char[length];
      Random Rand = new Random((int)DateTime.Now.Ticks);
      for (int I = 0; I < length; I++)
        Chars[I] = Alphabet[Rand.Next(Alphabet.Length)];
      return new string(Chars);
    }

    /// <summary>
    /// Stored through the base class Get/Set, with the second argument as the default value.
    /// </summary>
    public SortedDictionary<string, CompanyByAccountSummary> GlobalAddresses { get => Get(() => GlobalAddresses, new SortedDictionary<string, CompanyByAccountSummary>()); set => Set(() => GlobalAddresses, value); }
    public SortedDictionary<string, CompanyDetail> GlobalDetailedAddresses { get => Get(() => GlobalDetailedAddresses, new SortedDictionary<string, CompanyDetail>()); set => Set(() => GlobalDetailedAddresses, value); }
    public List<string> CompanyNames { get { return Get(() => CompanyNames, new List<string>()); } set { Set(() => CompanyNames, value); } }
    public List<CompanyAddress> Companies { get { return Get(() => Companies, new List<CompanyAddress>()); } set { Set(() => Companies, value); } }
    /// <summary>
    /// Case-insensitive index from CompanyName to company, one entry per name; rebuilt from
    /// Companies after loads.
    /// </summary>
    public SortedDictionary<string, CompanyAddress> CompanyFullNames { get { return Get(() => CompanyFullNames, new SortedDictionary<string, CompanyAddress>(StringComparer.OrdinalIgnoreCase)); } set { Set(() => CompanyFullNames, value); } }

    /// <summary>
    /// Assigns new empty collections instead of clearing the old ones, so anything still holding
    /// the old collections keeps their contents.
    /// </summary>
    private void EmptyData()
    {
      Logging.WriteLogLine("Closing GlobalAddressesModel - emptying collections");
      GlobalAddresses = new SortedDictionary<string, CompanyByAccountSummary>();
      GlobalDetailedAddresses = new SortedDictionary<string, CompanyDetail>();
      DictCompanyDetailListsByAccountId = new Dictionary<string, CompanyDetailList>();
      DictCompanySummaryListsByAccountId = new Dictionary<string, CompanySummaryList>();
      CompanyNames = new List<string>();
      Companies = new List<CompanyAddress>();
      CompanyFullNames = new SortedDictionary<string, CompanyAddress>();
    }

    /// <summary>
    /// Fetches the global book's summary and detailed lists in parallel, but builds the address
    /// book from the detailed list alone; the summary list is only logged. Each kept detail becomes
    /// a summary entry keyed by its lower-cased address company name. It then replaces
    /// GlobalAddresses and marks every open TripEntryModel as loaded on the UI thread.
    /// </summary>
    private async Task LoadGlobalAddressBook()
    {
      SortedDictionary<string, CompanyByAccountSummary> AddressBook = new SortedDictionary<string, CompanyByAccountSummary>();
      bool loaded = false;

      if (!loaded)
      {
        Logging.WriteLogLine("Loading global addresses from server");
        Task[] Tasks = { Azure.Client.RequestGetCustomerCompaniesSummary(GlobalAddressBookId), Azure.Client.RequestGetCustomerCompaniesDetailed(GlobalAddressBookId) };
        await Task.WhenAll(Tasks);
        // Casting back to the typed tasks is valid because WhenAll has finished, so Result does
        // not block.
        CompanySummaryList Csl = ((Task<CompanySummaryList>)Tasks[0]).Result;
        CompanyDetailList Cdl = ((Task<CompanyDetailList>)Tasks[1]).Result;
        Logging.WriteLogLine($"CompanySummaryList is loaded - {Csl?.Count} entries");
        Logging.WriteLogLine($"CompanyDetailList is loaded - {Cdl?.Count} entries");
        if (Cdl != null)
        {
          foreach (CompanyDetail Detail in Cdl)
          {
            // Leaves out blank names and the global book's own record. Detail.Company must not be
            // null.
            if (Detail.Company.CompanyName.IsNotNullOrWhiteSpace() &&
                Detail.Company.CompanyNumber != GlobalAddressBookId && 
                Detail.Company.CompanyName != GlobalAddressBookId && 
                !GlobalDetailedAddresses.ContainsKey(Detail.Company.CompanyName.ToLower()))
            {
              // GlobalDetailedAddresses is added to, not rebuilt, so a reload keeps existing
              // entries and only adds new names; the first detail per lower-cased name wins.
              GlobalDetailedAddresses.Add(Detail.Company.CompanyName.ToLower(), Detail);
              // This key comes from Address.CompanyName, which can differ from the
              // Company.CompanyName used for the detailed key.
              if (!AddressBook.ContainsKey(Detail.Address.CompanyName.ToLower()))
              {
                // CustomerCode takes the address's CompanyNumber, and Found starts false on every
                // built entry.
                CompanyByAccountSummary Cbas = new CompanyByAccountSummary()
                {
                  AddressLine1 = Detail.Address.AddressLine1,
                  AddressLine2 = Detail.Address.AddressLine2,
                  City = Detail.Address.City,
                  CompanyName = Detail.Address.CompanyName,
                  CountryCode = Detail.Address.CountryCode,
                  CustomerCode = Detail.Address.CompanyNumber,
                  DisplayCompanyName = Detail.Address.CompanyName,
                  Enabled = Detail.Company.Enabled,
                  Found = false,
                  LocationBarcode = Detail.Address.LocationBarcode,
                  PostalCode = Detail.Address.PostalCode,
                  Region = Detail.Address.Region,
                  Suite = Detail.Address.Suite
                };
                AddressBook.Add(Cbas.CompanyName.ToLower(), Cbas);
              }

            }
          }
        }

        GlobalAddresses = AddressBook;
        Logging.WriteLogLine($"GlobalAddressBook has {GlobalAddresses.Count} addresses");
        // Set before tabs are told, so code checking Loaded sees the new book.
        Loaded = true;
        RaisePropertyChanged(nameof(GlobalAddresses));

        ObservableCollection<PageTabItem> Tis = Globals.DataContext.MainDataContext.ProgramTabItems;
        if (Tis != null && Tis.Count > 0)
        {
          // Invoke runs synchronously on the UI thread, which owns the tab collection and its view
          // models, while this method runs on a pool thread.
          Dispatcher.Invoke(new Action(() =>
          {
            foreach (PageTabItem Ti in Tis)
            {
              if (Ti.DataContext is TripEntryModel TripEntry)
              {
                Logging.WriteLogLine("DEBUG Found TripEntryModel");
                TripEntry.Loaded = true;
              } // if
            } // foreach
          })); // method and Invoke
        } // if
      } // if
    }

    /// <summary>
    /// Alternative loader. It fills GlobalDetailedAddresses the same way, then adds summary entries
    /// whose CustomerCode matches a CompanyNumber in the fetched detailed list but in no kept
    /// detail. When exactly one entry results, it also builds summaries from every detail.
    /// </summary>
    private async Task LoadGlobalAddressBook_V1()
    {
      SortedDictionary<string, CompanyByAccountSummary> AddressBook = new SortedDictionary<string, CompanyByAccountSummary>();
      bool loaded = false;

      if (!loaded)
      {
        Logging.WriteLogLine("Loading global addresses from server");
        Task[] Tasks = { Azure.Client.RequestGetCustomerCompaniesSummary(GlobalAddressBookId), Azure.Client.RequestGetCustomerCompaniesDetailed(GlobalAddressBookId) };
        await Task.WhenAll(Tasks);
        CompanySummaryList Csl = ((Task<CompanySummaryList>)Tasks[0]).Result;
        CompanyDetailList Cdl = ((Task<CompanyDetailList>)Tasks[1]).Result;

        if (Cdl != null)
        {
          Logging.WriteLogLine($"CompanyDetailList is loaded - {Cdl.Count} entries");
          foreach (var Detail in Cdl)
          {
            if (Detail.Company.CompanyName.StartsWith("0123456789"))
            {
              Logging.WriteLogLine($"\tDEBUG {Detail.Company.CompanyName} - CompanyNumber: {Detail.Company.CompanyNumber} - Id: {Detail.Company.CompanyId}");
            }
            if (Detail.Company.CompanyName.IsNotNullOrWhiteSpace() &&
                Detail.Company.CompanyNumber != GlobalAddressBookId && 
                Detail.Company.CompanyName != GlobalAddressBookId && 
                !GlobalDetailedAddresses.ContainsKey(Detail.Company.CompanyName.ToLower()))
            {
              GlobalDetailedAddresses.Add(Detail.Company.CompanyName.ToLower(), Detail);
            }
          } // foreach
        } // if

        if (Csl != null)
        {
          Logging.WriteLogLine($"CompanySummaryList is loaded - {Csl.Count} entries");
          foreach (CompanyByAccountSummary Cs in Csl)
          {
            if (Cs.CompanyName.StartsWith("0123456789"))
            {
              Logging.WriteLogLine($"\tDEBUG {Cs.CompanyName} - CustomerCode: {Cs.CustomerCode} - CompanyId: {Cs.CompanyId}");
            }
            // A summary is kept only when no kept detail has its customer code but the raw
            // detailed list does, that is, when the filter above skipped that detail, for instance
            // for a blank or repeated lower-cased name.
            CompanyDetail Cd = GlobalDetailedAddresses.Values.Where(d => d.Company.CompanyNumber == Cs.CustomerCode).FirstOrDefault();
            if (Cd == null && DoesCustomerCompaniesDetailedContainCompanySummaryListItem(Cdl, Cs))
            {
              if (Cs.CompanyName.IsNotNullOrWhiteSpace() && Cs.CompanyName != GlobalAddressBookId)
                if (!AddressBook.ContainsKey(Cs.CompanyName.ToLower()))
                  AddressBook.Add(Cs.CompanyName.ToLower(), Cs);
            } // if
          } // foreach
        } // if

        // With exactly one summary entry, the book is also filled from the detailed list; keys
        // already present are kept.
        if (AddressBook.Keys.Count == 1 && Cdl != null)
        {
          Logging.WriteLogLine($"Loading address book with {Cdl.Count} addresses");
          foreach (CompanyDetail Detail in Cdl)
          {
            CompanyByAccountSummary Cbas = new CompanyByAccountSummary()
            {
              AddressLine1 = Detail.Address.AddressLine1,
              AddressLine2 = Detail.Address.AddressLine2,
              City = Detail.Address.City,
              CompanyName = Detail.Address.CompanyName,
              CountryCode = Detail.Address.CountryCode,
              CustomerCode = Detail.Address.CompanyNumber,
              DisplayCompanyName = Detail.Address.CompanyName,
              Enabled = Detail.Company.Enabled,
              Found = false,
              LocationBarcode = Detail.Address.LocationBarcode,
              PostalCode = Detail.Address.PostalCode,
              Region = Detail.Address.Region,
              Suite = Detail.Address.Suite
            };
            if (!AddressBook.ContainsKey(Cbas.CompanyName.ToLower()))
              AddressBook.Add(Cbas.CompanyName.ToLower(), Cbas);
          }
        }
        GlobalAddresses = AddressBook;
        Logging.WriteLogLine($"GlobalAddressBook has {GlobalAddresses.Count} addresses");
        Loaded = true;
        RaisePropertyChanged(nameof(GlobalAddresses));

        ObservableCollection<PageTabItem> Tis = Globals.DataContext.MainDataContext.ProgramTabItems;
        if (Tis != null && Tis.Count > 0)
        {
          Dispatcher.Invoke(new Action(() =>
          {
            foreach (PageTabItem Ti in Tis)
            {
              if (Ti.DataContext is TripEntryModel TripEntry)
              {
                Logging.WriteLogLine("DEBUG Found TripEntryModel");
                TripEntry.Loaded = true;
              } // if
            } // foreach
          })); // method and Invoke
        } // if
      } // if
    }

    /// <summary>
    /// True when any detail's Company.CompanyNumber equals the summary's CustomerCode; a null list
    /// gives false.
    /// </summary>
    private static bool DoesCustomerCompaniesDetailedContainCompanySummaryListItem(CompanyDetailList Cdl, CompanyByAccountAndCompanyName Cbas)
    {
      bool IsEqual = false;

      if (Cdl != null)
        if (Cdl.Where(c => c.Company.CompanyNumber == Cbas.CustomerCode).Any())
          IsEqual = true;

      return IsEqual;
    }

    public Preferences Prefs { get => Get(() => Prefs, new Preferences()); set => Set(() => Prefs, value); }

    /// <summary>
    /// Finds the reload period by matching part of a preference's description text; a missing
    /// preference or a zero value sets 120 minutes. In design mode TimerInterval is left as it is.
    /// </summary>
    private async Task GetPreferences()
    {
      if (!IsInDesignMode)
      {
        Logging.WriteLogLine("Getting Preferences");
        // A failed request returns null, which leaves the 120-minute default below.
        Prefs = await Azure.Client.RequestPreferences();
        Logging.WriteLogLine("Found " + Prefs?.Count + " preferences;");

        Preference Pref = Prefs?.Where(P => P.Description?.Contains("Reload Global Address Book from Server period (default 120 mins)") == true).FirstOrDefault();
        if (Pref != null && Pref.IntValue != 0)
          TimerInterval = Pref.IntValue;
        else
          TimerInterval = 120;
      }
    }

    public void StartUpdateGlobalAddressesTimer()
    {
      Logging.WriteLogLine("Starting UpdateGlobalAddressesTimer...");
      // Each call makes a new timer without stopping the old one, so call it only when
      // IsUpdateGlobalAddressesTimerRunning is false. It runs on the UI thread's dispatcher, as
      // this is called from a pool thread that has none running.
      UpdateGlobalAddressesTimer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
      UpdateGlobalAddressesTimer.Tick += UpdateGlobalAddresses_Tick;
      // TimerInterval is read only here, so a later change applies only to a timer started
      // afterwards. Example: 120 gives a two-hour period.
      UpdateGlobalAddressesTimer.Interval = new TimeSpan(0, TimerInterval, 0);
      UpdateGlobalAddressesTimer.Start();
    }

    public void StopUpdateGlobalAddressesTimer()
    {
      Logging.WriteLogLine("Stopping UpdateGlobalAddressesTimer...");
      UpdateGlobalAddressesTimer?.Stop();
    }

    /// <summary>
    /// Starts the reload on a pool thread and returns at once, so the dispatcher tick never waits
    /// on the network. The constructor also calls it once directly, with null arguments.
    /// </summary>
    private void UpdateGlobalAddresses_Tick(object sender, EventArgs e)
    {
      Logging.WriteLogLine("Reloading the Global Address Book...");
      Task.Run(async () => { await LoadGlobalAddressBook(); Logging.WriteLogLine("Reloading the Global Address Book - Done"); Loaded = true; });
    }

    private void UpdateCallersWithNewGlobalAddressBook(object caller = null)
    {
    }

    /// <summary>
    /// False both before the timer exists and after it is stopped.
    /// </summary>
    public bool IsUpdateGlobalAddressesTimerRunning()
    {
      return UpdateGlobalAddressesTimer?.IsEnabled == true;
    }

    /// <summary>
    /// Serializes to JSON, encrypts and overwrites the address cache file for the current carrier;
    /// failures are logged, not thrown.
    /// </summary>
    private void SaveCompanyAddressData(CompanyAddressData data)
    {
      if (!IsInDesignMode)
      {
        try
        {
          string TheData = JsonConvert.SerializeObject(data);
          TheData = Encryption.Encrypt(TheData);
          string FileName = MakeCompanyAddressDataFileName();
          Logging.WriteLogLine("Saving company address data to " + FileName);
          File.WriteAllText(FileName, TheData);
        }
        catch (Exception e)
        {
          Logging.WriteLogLine("ERROR: unable to save company data: " + e?.ToString());
        }
      } // if
    }

    /// <summary>
    /// Restores the per-account dictionaries from the encrypted file; an empty dictionary in the
    /// file leaves the current one. Any read, decrypt or parse failure overwrites the file with an
    /// empty cache, so the next start does not fail the same way.
    /// </summary>
    private void LoadCachedCompanyAddressData()
    {
      if (!IsInDesignMode)
      {
        try
        {
          string FileName = MakeCompanyAddressDataFileName();
          if (File.Exists(FileName))
          {
            Logging.WriteLogLine("Loading company address data from " + FileName);
            string TheData = File.ReadAllText(FileName);
            TheData = Encryption.Decrypt(TheData);
            CompanyAddressData Cad = JsonConvert.DeserializeObject<CompanyAddressData>(TheData);
            if (Cad != null)
            {
              if (Cad.DictCompanySummarysList.Count > 0)
                DictCompanySummaryListsByAccountId = Cad.DictCompanySummarysList;
              if (Cad.DictCompanyDetailsList.Count > 0)
                DictCompanyDetailListsByAccountId = Cad.DictCompanyDetailsList;
            } // if
          } // if
        }
        catch (Exception e)
        {
          Logging.WriteLogLine("ERROR: unable to load company address data: " + e?.ToString());
          Logging.WriteLogLine("Deleting bad company address data file");
          CompanyAddressData Cd = new CompanyAddressData();
          SaveCompanyAddressData(Cd);
        }
      } // if
    }

    /// <summary>
    /// Rebuilds Companies and CompanyNames from the server. It fetches all customer codes, drops
    /// blanks and the global book, then requests each company in turn and keeps only enabled ones.
    /// Both lists are replaced together and saved at the end, so a cancel or error partway leaves
    /// the previous lists and cache as they were.
    /// </summary>
    private async Task GetCompaniesAndUpdateCurrentCollectionAsync()
    {
      if (!IsInDesignMode)
      {
        try
        {
          CancellationToken Token = CancellationToken.Token;
          if (!Token.IsCancellationRequested)
          {
            try
            {
              Logging.WriteLogLine("Loading Company Names");
              CustomerCodeList Names = await Azure.Client.RequestGetCustomerCodeList();
              Logging.WriteLogLine($"Loaded {Names.Count} company names");
              if (!Token.IsCancellationRequested)
                if (Names != null)
                {
                  List<string> CoNames = Names.Where(N => N != GlobalAddressBookId && N.IsNotNullOrWhiteSpace()).OrderBy(N => N.ToLower()).ToList();
                  List<CompanyAddress> CompanyAddresses = new List<CompanyAddress>();
                  List<string> EnabledNames = new List<string>();
                  foreach (string CoName in CoNames)
                  {
                    if (Token.IsCancellationRequested) return;
                    CompanyAddress Company = await Azure.Client.RequestGetResellerCustomerCompany(CoName);
                    if (Company != null)
                    {
                      // A company with no number gets its customer code, so later matching by
                      // CompanyNumber finds it.
                      if (Company.CompanyNumber.IsNullOrWhiteSpace())
                        Company.CompanyNumber = CoName;
                      if (Company.Enabled)
                      {
                        CompanyAddresses.Add(Company);
                        EnabledNames.Add(CoName);
                      } // if
                    }
                    else
                      Logging.WriteLogLine("Can't get Company for " + CoName);
                  } // foreach
                  Logging.WriteLogLine("Finished getting companies (found " + CompanyAddresses.Count + ")");
                  EnabledNames = EnabledNames.OrderBy(E => E.ToLower()).ToList();
                  Companies = CompanyAddresses;
                  CompanyNames = EnabledNames;
                  Logging.WriteLogLine("Finished updating Companies");
                  Logging.WriteLogLine("Saving updated companies locally");
                  CompanyData Cd = new CompanyData();
                  Cd.CompanyAddresses.AddRange(Companies);
                  Cd.EnabledNames.AddRange(CompanyNames);
                  SaveCompanyData(Cd);
                } // if
            }
            catch (Exception E)
            {
              Logging.WriteLogLine("Exception thrown: " + E?.ToString());
              MessageBox.Show("Error fetching Company Names\n" + E?.ToString(), "Error");
            }
          } // if
        }
        catch
        {
        }
      } // if
      Logging.WriteLogLine("DEBUG Done");
    }

    /// <summary>
    /// Builds LocalAppData\ProductName\SettingsFolder\CarrierId-companyaddressdata.json and creates
    /// the folder when needed; TrimEnd removes trailing backslashes before the file name is joined.
    /// </summary>
    private string MakeCompanyAddressDataFileName()
    {
      string LocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      string DataPath = (LocalAppDataPath + @"\" + ProductName + @"\" + SettingsFolder).TrimEnd(new[] { '\\' });
      if (!Directory.Exists(DataPath))
        Directory.CreateDirectory(DataPath);
      string Id = Globals.Company.CarrierId;
      return DataPath + @"\" + Id + "-companyaddressdata.json";
    }

    /// <summary>
    /// Same folder as the address cache, with one -companydata.json file per carrier id.
    /// </summary>
    private string MakeCompanyDataFileName()
    {
      string LocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      string DataPath = (LocalAppDataPath + @"\" + ProductName + @"\" + SettingsFolder).TrimEnd(new[] { '\\' });
      if (!Directory.Exists(DataPath))
        Directory.CreateDirectory(DataPath);
      string Id = Globals.Company.CarrierId;
      return DataPath + @"\" + Id + "-companydata.json";
    }

    /// <summary>
    /// Caches summary and detailed lists for each account when there are fewer than ten accounts;
    /// with ten or more, nothing is fetched or saved. Accounts already cached from file are
    /// skipped, and the full dictionaries are saved at the end. As an async void handler it returns
    /// to the BackgroundWorker at its first await, so Worker_Completed is logged before this work
    /// ends.
    /// </summary>
    private async void Worker_DoWorkLoadAddressesForCompanies(object sender, DoWorkEventArgs e)
    {
      Logging.WriteLogLine("Starting to load addresses for companies");
      CustomerCodeList Names = await Azure.Client.RequestGetCustomerCodeList();
      if (Names != null)
      {
        List<string> CoNames = Names.Where(N => N != GlobalAddressBookId).OrderBy(N => N.ToLower()).ToList();
        if (CoNames.Count < 10)
        {
          await new Tasks.Task<string>().RunAsync(CoNames, async coName =>
          {
            Logging.WriteLogLine("DEBUG Loading addresses for " + coName);
            bool HasName;
            // The check and the add take the lock separately, so the server request runs outside
            // the lock while other callbacks proceed.
            lock (DictCompanySummaryListsByAccountId)
              HasName = DictCompanySummaryListsByAccountId.ContainsKey(coName);
            if (!HasName)
            {
              CompanySummaryList Csl = await Azure.Client.RequestGetCustomerCompaniesSummary(coName);
              if (Csl != null)
              {
                lock (DictCompanySummaryListsByAccountId)
                {
                  DictCompanySummaryListsByAccountId.Add(coName, Csl);
                  Logging.WriteLogLine("DEBUG Found " + Csl.Count + " summary addresses for " + coName);
                } // lock
              } // if
            } // if
            lock (DictCompanyDetailListsByAccountId)
              HasName = DictCompanyDetailListsByAccountId.ContainsKey(coName);
            if (!HasName)
            {
              CompanyDetailList Cdl = await Azure.Client.RequestGetCustomerCompaniesDetailed(coName);
              if (Cdl != null)
              {
                lock (DictCompanyDetailListsByAccountId)
                {
                  DictCompanyDetailListsByAccountId.Add(coName, Cdl);
                  Logging.WriteLogLine("DEBUG Found " + Cdl.Count + " detailed addresses for " + coName);
                } // lock
              } // if
            } // if
          }, 5); // method, foreach, Task

          // The cache object wraps the live dictionaries, not copies.
          CompanyAddressData Cad = new CompanyAddressData() { DictCompanySummarysList = DictCompanySummaryListsByAccountId, DictCompanyDetailsList = DictCompanyDetailListsByAccountId };
          SaveCompanyAddressData(Cad);
        } // if
        else
          Logging.WriteLogLine("NOT caching addresses for companies - too many");
      } // if
    }

    private static void Worker_Completed(object sender, RunWorkerCompletedEventArgs e)
    {
      Logging.WriteLogLine("Worker completed");
    }

    private static void Worker_SaveCompanyDataCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      Logging.WriteLogLine("DEBUG worker completed");
    }

    /// <summary>
    /// Same format and error handling as SaveCompanyAddressData, written to the company data file.
    /// </summary>
    private void SaveCompanyData(CompanyData companyData)
    {
      if (!IsInDesignMode)
      {
        try
        {
          string TheData = JsonConvert.SerializeObject(companyData);
          TheData = Encryption.Encrypt(TheData);
          string FileName = MakeCompanyDataFileName();
          Logging.WriteLogLine("Saving company data to " + FileName);
          File.WriteAllText(FileName, TheData);
        }
        catch (Exception e)
        {
          Logging.WriteLogLine("ERROR: unable to save company data: " + e?.ToString());
        }
      } // if
    }

    /// <summary>
    /// Restores Companies and CompanyNames from the encrypted file when each is non-empty, then
    /// rebuilds CompanyFullNames. A failure overwrites the file with an empty cache.
    /// </summary>
    private void LoadCachedCompanyData()
    {
      if (!IsInDesignMode)
      {
        try
        {
          string FileName = MakeCompanyDataFileName();
          if (File.Exists(FileName))
          {
            Logging.WriteLogLine("Loading company data from " + FileName);
            string TheData = File.ReadAllText(FileName);
            TheData = Encryption.Decrypt(TheData);
            CompanyData Cd = JsonConvert.DeserializeObject<CompanyData>(TheData);
            if (Cd != null)
            {
              if (Cd.CompanyAddresses != null && Cd.CompanyAddresses.Count > 0)
                Companies = Cd.CompanyAddresses;
              if (Cd.EnabledNames != null && Cd.EnabledNames.Count > 0)
                CompanyNames = Cd.EnabledNames;
            } // if
            // Runs only when the file exists; the first company for each case-insensitive name is
            // kept.
            CompanyFullNames.Clear();
            foreach (var C in Companies)
              if (!CompanyFullNames.ContainsKey(C.CompanyName))
                CompanyFullNames.Add(C.CompanyName, C);
          } // if
        }
        catch (Exception e)
        {
          Logging.WriteLogLine("ERROR: unable to load company data: " + e?.ToString());
          Logging.WriteLogLine("Deleting bad company data file");
          CompanyData Cd = new CompanyData();
          SaveCompanyData(Cd);
        }
      } // if
    }

    /// <summary>
    /// Fire-and-forget refresh of every customer code and its company with no filtering: disabled
    /// companies and the global book stay in, and a request that throws is logged and left out.
    /// </summary>
    private void ReloadPrimaryCompanies()
    {
      Logging.WriteLogLine("Reloading Primary Companies");
      if (!IsInDesignMode)
      {
        Tasks.RunVoid(async () =>
        {
          CustomerCodeList Names = await Azure.Client.RequestGetCustomerCodeList();
          if (Names != null)
          {
            // Ordered with the default string comparer on the original name, not on the
            // lower-cased copy.
            var TmpCoNames = Names.Select(N => new { Ln = N, LCs = N.ToLower() }).OrderBy(a => a.Ln).OrderBy(a => a.Ln);
            List<string> CoNames = TmpCoNames.Select(N => N.Ln).ToList();
            List<CompanyAddress> CompanyAddresses = new List<CompanyAddress>();
            await new Tasks.Task<string>().RunAsync(CoNames, async coName =>
            {
              try
              {
                CompanyAddress Company = await Azure.Client.RequestGetResellerCustomerCompany(coName);
                lock (CompanyAddresses)
                  CompanyAddresses.Add(Company);
              }
              catch (Exception Exception)
              {
                Logging.WriteLogLine("Exception thrown: " + Exception?.ToString());
              }
            }, 5); // method, foreach, Task
            CompanyNames = CoNames;
            Companies = CompanyAddresses;
          } // if
        });
      } // if
    }

    /// <summary>
    /// Concurrent form of the company refresh. Each account is requested through RunAsync, and
    /// enabled companies are collected under one lock. The cache is saved when NamesToDelete
    /// becomes empty, and the final sorted lists are assigned after all callbacks finish.
    /// </summary>
    private async Task GetCompanyNames()
    {
      if (!IsInDesignMode)
      {
        try
        {
          Logging.WriteLogLine("Loading Company Names");
          CustomerCodeList Names = await Azure.Client.RequestGetCustomerCodeList();
          if (Names != null)
          {
            List<string> CoNames = Names.Where(N => N != GlobalAddressBookId).OrderBy(N => N.ToLower()).ToList();
            List<string> NamesToDelete = Names.Where(N => N != GlobalAddressBookId).OrderBy(N => N.ToLower()).ToList();
            List<CompanyAddress> CompanyAddresses = new List<CompanyAddress>();
            List<string> EnabledNames = new List<string>();
            object CoNamesLock = new object();
            await new Tasks.Task<string>().RunAsync(CoNames, async coName =>
            {
              try
              {
                CompanyAddress Company = await Azure.Client.RequestGetResellerCustomerCompany(coName);
                lock (CoNamesLock)
                {
                  if (Company?.Enabled == true)
                  {
                    if (coName != GlobalAddressBookId)
                    {
                      if (Company.CompanyNumber.IsNullOrWhiteSpace())
                      {
                        Company.CompanyNumber = coName;
                      } // if
                      if (!EnabledNames.Contains(coName))
                        EnabledNames.Add(coName);
                      if (!CompanyAddresses.Contains(Company))
                        CompanyAddresses.Add(Company);
                    } // if
                  } // if

                  // Each handled account removes its name, and the one that empties the list saves
                  // the collected data inside the lock. An account whose request throws never
                  // removes its name, so no save happens in that run.
                  lock (NamesToDelete)
                  {
                    NamesToDelete.Remove(coName);
                    if (NamesToDelete.Count == 0)
                    {
                      CompanyData Cd = new CompanyData();
                      Cd.CompanyAddresses.AddRange(CompanyAddresses);
                      Cd.EnabledNames.AddRange(EnabledNames);
                      SaveCompanyData(Cd);
                    } // if
                  } // lock
                } // lock
              }
              catch (Exception Exception)
              {
                Logging.WriteLogLine("Exception thrown: " + Exception?.ToString());
              }
            }, 5); // method, foreach, Task

            // Sorted case-insensitively here because the concurrent callbacks finish in arbitrary
            // order.
            EnabledNames = EnabledNames.Where(Tmp => Tmp != GlobalAddressBookId).OrderBy(Tmp => Tmp.ToLower()).ToList();

            CompanyNames = EnabledNames;
            Companies = CompanyAddresses;

            // Rebuilds the name index, skipping the global book and later entries with a name
            // already present.
            CompanyFullNames.Clear();
            foreach (var ca in Companies)
              if (!CompanyFullNames.ContainsKey(ca.CompanyName) && ca.CompanyNumber != GlobalAddressBookId && ca.CompanyName != GlobalAddressBookId)
                CompanyFullNames.Add(ca.CompanyName, ca);
          } // if
        }
        catch (Exception E)
        {
          Logging.WriteLogLine("Exception thrown: " + E?.ToString());
          MessageBox.Show("Error fetching Company Names\n" + E?.ToString(), "Error");
        }
      } // if
      Logging.WriteLogLine("DEBUG Done");
    }
  }
}
