/*
 * Keeps per-carrier, encrypted JSON caches of company addresses and of per-account company
 * summaries and details in the user's local application data folder, and restores them into this
 * view model. Each save serializes with Newtonsoft.Json, encrypts the text and overwrites the
 * file. Each load reads, decrypts and deserializes, then assigns only non-empty collections on the
 * UI dispatcher. When a load fails, the cache file is overwritten with an empty object, which the
 * next load will not assign. The rest of the file declares the shared dictionaries, lists and key
 * strings used elsewhere in the class.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System;
using System.Linq;
using Newtonsoft.Json;
using Utils;
using Windows = Utils.Windows;
using XamlViewModel = XamlViewModel.Wpf;
using System.Threading;

namespace ViewModels.Trips.TripEntry
{
    public partial class TripEntryModel : global::XamlViewModel.Wpf.ViewModelBase
    { 
        /// <summary>
        /// Built once when the type initializes, so it carries the version that was current at that
        /// moment.
        /// </summary>
        public static readonly string PROGRAM = $"Shipment Entry ({Globals.CurrentVersion.APP_VERSION})";
        private readonly CancellationTokenSource CancellationToken = new CancellationTokenSource();
        /// <summary>
        /// An initial and maximum count of 1 means only one holder can be inside at a time.
        /// </summary>
        private static readonly SemaphoreSlim MultiEntrySem = new SemaphoreSlim(1, 1);

        #region Public Methods

        /// <summary>
        /// Errors are logged and swallowed, so callers go on even if nothing was written. In design
        /// mode nothing touches the disk.
        /// </summary>
        private void SaveCompanyAddressData(CompanyAddressData data)
        {
            if (!IsInDesignMode)
            {
                try
                {
                    string contents = JsonConvert.SerializeObject(data);
                    contents = Encryption.Encrypt(contents);

                    // Getting the name also creates the settings directory if it is missing, so
                    // the write does not fail on a first run.
                    string fullname = MakeCompanyAddressDataFileName();
                    Windows.Logging.WriteLogLine($"Saving company address data to {fullname}");
                    File.WriteAllText(fullname, contents);
                }
                catch (Exception ex)
                {
                    Windows.Logging.WriteLogLine($"ERROR: unable to save company data: {ex}"); 
                }
            }
        }
        /// <summary>
        /// If the file does not exist, nothing is assigned and the current dictionaries stay as
        /// they are.
        /// </summary>
        private void LoadCachedCompanyAddressData()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    string fullname = MakeCompanyAddressDataFileName();
                    if (File.Exists(fullname))
                    {
                        Windows.Logging.WriteLogLine($"Loading company address data from {fullname}");
                        string contents = File.ReadAllText(fullname);
                        // The file must have been written by the matching Encrypt call in
                        // SaveCompanyAddressData. Any decrypt or parse failure goes to the catch
                        // below.
                        contents = Encryption.Decrypt(contents);
                        CompanyAddressData cad = JsonConvert.DeserializeObject<CompanyAddressData>(contents);
                        if (cad != null)
                        {
                            // Invoke runs the assignments on the dispatcher's thread and waits
                            // until they finish before the method returns.
                            Dispatcher.Invoke(() =>
                            {
                                // Only non-empty dictionaries replace the current ones, so an
                                // empty cache cannot wipe data that is already in memory.
                                if (cad.DictCompanySummarysList.Count > 0)
                                    DictCompanySummaryListsByAccountId = cad.DictCompanySummarysList;
                                if (cad.DictCompanyDetailsList.Count > 0)
                                    DictCompanyDetailListsByAccountId = cad.DictCompanyDetailsList;

                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Windows.Logging.WriteLogLine($"ERROR: unable to load company address data: {ex}");
                    Windows.Logging.WriteLogLine($"Deleting bad company address data file");
                    // Writes a fresh object with empty dictionaries over the file rather than
                    // deleting it. If that save also fails, the failure is only logged.
                    CompanyAddressData data = new CompanyAddressData();
                    SaveCompanyAddressData(data);
                }
            }
        }
        /// <summary>
        /// Trimming drops trailing backslashes, so "...\Local\App\Settings\" becomes
        /// "...\Local\App\Settings" and the separator added below is not doubled.
        /// </summary>
        private string MakeCompanyAddressDataFileName()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string settingsDir = (dir + @"\" + ProductName + @"\" + SettingsFolder).TrimEnd(new[] { '\\' });
            if (!Directory.Exists(settingsDir))
                Directory.CreateDirectory(settingsDir);

            // The carrier ID prefixes the file name, so each carrier gets its own cache, e.g.
            // carrier "abc" gives "abc-companyaddressdata.json".
            string id = Globals.Company.CarrierId;
            return settingsDir + @"\" + id + "-companyaddressdata.json";
        }

        /// <summary>
        /// Only logs. Its signature matches BackgroundWorker.RunWorkerCompleted.
        /// </summary>
        private static void Worker_SaveCompanyDataCompleted(
    object sender,
    RunWorkerCompletedEventArgs e)
        {
            Windows.Logging.WriteLogLine("Worker completed");
        }

        /// <summary>
        /// Follows the same pattern as SaveCompanyAddressData: design-mode skip, serialize,
        /// encrypt, overwrite, and log on error. It writes to the company-data file.
        /// </summary>
        private void SaveCompanyData(CompanyData companyData)
        {
            if (!IsInDesignMode)
            {
                try
                {
                    string contents = JsonConvert.SerializeObject(companyData);
                    contents = Encryption.Encrypt(contents);

                    string fullname = MakeCompanyDataFileName();
                    Windows.Logging.WriteLogLine($"Saving company data to {fullname}");
                    File.WriteAllText(fullname, contents);
                }
                catch (Exception ex)
                {
                    Windows.Logging.WriteLogLine($"ERROR: unable to save company data: {ex}"); 
                }
            }
        }

        private void LoadCachedCompanyData()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    // Each list is null-checked as well as count-checked before being assigned,
                    // unlike the dictionaries in the address loader.
                    string fullname = MakeCompanyDataFileName(); 
                    if (File.Exists(fullname))
                    {
                        Windows.Logging.WriteLogLine($"Loading company data from {fullname}");
                        string contents = File.ReadAllText(fullname);
                        contents = Encryption.Decrypt(contents);
                        CompanyData cd = JsonConvert.DeserializeObject<CompanyData>(contents);
                        if (cd != null)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                if (cd.CompanyAddresses != null && cd.CompanyAddresses.Count > 0)
                                    Companies = cd.CompanyAddresses;
                                if (cd.EnabledNames != null && cd.EnabledNames.Count > 0)
                                    CompanyNames = cd.EnabledNames;
                            });
                        }
                        // This runs after the dispatcher call, on the calling thread. It rebuilds
                        // the name index from Companies whether or not the cache replaced that
                        // list.
                        CompanyFullNames.Clear();
                        foreach (Protocol.Data.CompanyAddress tmpAddr in Companies)
                        {
                            // When names are duplicated, the first address with that name is kept
                            // and later ones are ignored.
                            if (!CompanyFullNames.ContainsKey(tmpAddr.CompanyName))
                                CompanyFullNames.Add(tmpAddr.CompanyName, tmpAddr);
                        }

                    }
                }
                catch (Exception ex)
                {
                    Windows.Logging.WriteLogLine($"ERROR: unable to load company data: {ex}");
                    Windows.Logging.WriteLogLine($"Deleting bad company data file");
                    // Overwrites the file with empty lists, so the next load finds nothing to
                    // assign.
                    CompanyData data = new CompanyData();
                    SaveCompanyData(data);
                }
            }
        }

        /// <summary>
        /// Uses the same directory rules as MakeCompanyAddressDataFileName but a different suffix,
        /// so the two caches sit side by side per carrier.
        /// </summary>
        private string MakeCompanyDataFileName()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string settingsDir = (dir + @"\" + ProductName + @"\" + SettingsFolder).TrimEnd(new[] { '\\' });
            if (!Directory.Exists(settingsDir))
                Directory.CreateDirectory(settingsDir);

            string id = Globals.Company.CarrierId;
            return settingsDir + @"\" + id + "-companydata.json";
        }

        /// <summary>
        /// CompanyAddressData json object
        /// </summary>
        public class CompanyAddressData
        {
            /// <summary>
            /// Keys are account pelrimex, matching the dictionaries they are loaded into.
            /// </summary>
            public Dictionary<string, Protocol.Data.CompanySummaryList> DictCompanySummarysList { get; set; } = new Dictionary<string, Protocol.Data.CompanySummaryList>();
            /// <summary>
            /// Keyed the same way as the summary dictionary. Both start empty, so a new instance
            /// serializes as two empty dictionaries.
            /// </summary>
            public Dictionary<string, Protocol.Data.CompanyDetailList> DictCompanyDetailsList { get; set; } = new Dictionary<string, Protocol.Data.CompanyDetailList>();
        }

        /// <summary>
        /// CompanyData json object 
        /// </summary>
        public class CompanyData
        {
            /// <summary>
            /// Loaded into Companies and, through it, used to rebuild CompanyFullNames.
            /// </summary>
            public List<Protocol.Data.CompanyAddress> CompanyAddresses { get; set; } = new List<Protocol.Data.CompanyAddress>();
            /// <summary>
            /// Loaded into CompanyNames.
            /// </summary>
            public List<string> EnabledNames { get; set; } = new List<string>();
        }

        private readonly BackgroundWorker Worker = new BackgroundWorker();

        /// <summary>
        /// Replaced wholesale by LoadCachedCompanyAddressData when the cache holds entries; it is
        /// not merged.
        /// </summary>
        public Dictionary<string, Protocol.Data.CompanySummaryList> DictCompanySummaryListsByAccountId = new Dictionary<string, Protocol.Data.CompanySummaryList>();
        public Dictionary<string, Protocol.Data.CompanyDetailList> DictCompanyDetailListsByAccountId = new Dictionary<string, Protocol.Data.CompanyDetailList>();
        public string GlobalAddressBookId = Globals.DataContext.MainDataContext.GLOBAL_ADDRESS_BOOK_NAME;
        /// <summary>
        /// SortedDictionary keeps the int keys in ascending order when enumerated.
        /// </summary>
        public SortedDictionary<int, List<ExtendedInventory>> TripItemsInventory = new SortedDictionary<int, List<ExtendedInventory>>();

        public readonly List<Protocol.Data.ServiceLevel> CompleteServiceLevels = new List<Protocol.Data.ServiceLevel>();
        private readonly List<string> AllPackageTypes = new List<string>();

        public readonly List<Protocol.Data.PackageType> PackageTypeObjects = new List<Protocol.Data.PackageType>();

        /// <summary>
        /// Getter-only with an initializer, so it stays 6 for the life of the instance.
        /// </summary>
        public int NumberOfChargesPerColumn { get; } = 6;
        public readonly string ACCOUNT_CHARGE_PREFIX = Globals.DataContext.MainDataContext.ACCOUNT_CHARGE_PREFIX;
        public readonly string SURCHARGE_PREFIX = Globals.DataContext.MainDataContext.SURCHARGE_PREFIX;
        public readonly string DEFAULTS_PREFERENCE_NAME = "Trip Entry: Shipment Entry Defaults";
        public readonly string DEFAULT_PREFIX_PICKUP = "pu|";
        public readonly string DEFAULT_PREFIX_DELIVERY = "del|";
        public readonly string DEFAULT_PREFIX_PACKAGE_TYPE = "_packagetype";
        public readonly string DEFAULT_PREFIX_SERVICE_LEVEL = "_servicelevel";
        public readonly string DEFAULT_PREFIX_PIECES = "_pieces";
        public readonly string DEFAULT_PREFIX_WEIGHT = "_weight";
        public readonly string DEFAULT_PREFIX_READY_TIME = "_readytime";
        public readonly string DEFAULT_PREFIX_DUE_BY_TIME = "_duebytime";
        public readonly string QUOTES_CHARGE_AND_PACKAGETYPE_ID = "QUOTES";
        /// <summary>
        /// Keys stay sorted by the default string comparer. Entries can be removed through
        /// RemoveDefault.
        /// </summary>
        public SortedDictionary<string, string> Defaults { get; set; } = new SortedDictionary<string, string>();
        public string OldPickupZone { get; set; } = string.Empty;
        public string OldDeliveryZone { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to the identity function, returning its input unchanged until it is reassigned.
        /// </summary>
        public Func<string, string> FormatData = (string data) => data;
        /// <summary>
        /// Also defaults to the identity function, handing back the same lookup object it receives.
        /// </summary>
        public Func<Protocol.Data.LogLookup, Protocol.Data.LogLookup> RequestOverride = (Protocol.Data.LogLookup lookup) => lookup;
        #endregion

        #region Debug Methods

        /// <summary>
        /// Does nothing if Defaults is null or the name is absent. Otherwise it logs the current
        /// value before removing the entry.
        /// </summary>
        private void RemoveDefault(string name)
        {
            if (Defaults  != null && Defaults.ContainsKey(name))
            {
                Windows.Logging.WriteLogLine($"Removing default: {name} with value: {Defaults[name]}");
                Defaults.Remove(name);
            }
        }

        #endregion

    }
}
