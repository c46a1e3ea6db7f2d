/*
 * Imports shipments from a CSV file as trips. LoadSettings restores the mode options and mandatory
 * fields from the user's staff note, and SaveSettings writes them back. CheckHeaders must run
 * first: it builds DictInputFileMapping from the header line, and Value reads every cell through
 * that mapping. CheckFileContents then checks each data line. ImportShipments reads the file again
 * and builds one trip per line with a fresh trip id. It sends the trip through the request that
 * fits the mode and writes a per-line report. Server calls are waited on synchronously, one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data;
using Utils;
using Utils.Csv;
using Utils.Windows;
using ViewModels.GlobalData;

namespace ViewModels.Trips.ImportShipments
{
    /// <summary>
    /// Model of the Import Shipments dialog: a CSV file with one shipment per line (first line the
    /// field names) is checked and sent as trips. Check mode rejects accounts, service levels and
    /// package types the carrier does not have; Create mode lets the server create them (and, when
    /// chosen, add the addresses to the address book); Ignore mode sends the lines as they are.
    /// </summary>
    public class ImportShipmentsModel : XamlViewModel.Wpf.ViewModelBase
    {
        public const string PROGRAM = "Import Shipments";
        /// <summary>
        /// The id of the staff note that holds the serialized Settings.
        /// </summary>
        public const string SETTINGS_NOTE = "!!!GLOBAL!!!USER!!!SETTINGS!!!IMPORTSHIPMENTS";

        #region Settings
        /// <summary>
        /// Holds field names, not field numbers, so a saved list survives any change in numbering.
        /// </summary>
        public class MandatoryFields
        {
            public List<string> Fields { get; set; } = new List<string>();
        }

        /// <summary>
        /// Check starts true, so an unsaved user begins in Check mode.
        /// </summary>
        public class Settings
        {
            public MandatoryFields MandatoryFieldsSettings { get; set; } = new MandatoryFields();
            public bool Check { get; set; } = true;
            public bool Create { get; set; }
            public bool Ignore { get; set; }
            public bool UpdateAddresses { get; set; }
        }

        public Settings ImportShipmentsSettings { get; set; }

        /// <summary>
        /// Reads the user's saved options and mandatory fields (a staff note); the basic mandatory
        /// fields apply until some are saved.
        /// </summary>
        public new void LoadSettings()
        {
            // This method hides the base LoadSettings with new. Loaded stays null in design mode,
            // when no note exists, or on error, and the defaults are then used.
            Settings Loaded = null;
            if (!IsInDesignMode)
            {
                try
                {
                    var StaffId = Globals.DataContext.MainDataContext.UserName;
                    // The work runs on the thread pool and the caller blocks until it ends; a
                    // failure comes out of WaitAll as an AggregateException and is caught below.
                    Task.WaitAll(Task.Run(async () =>
                    {
                        var Notes = await Azure.Client.RequestGetStaffNotes(StaffId);
                        // Only the first note with the settings id is read.
                        var Note = Notes?.FirstOrDefault(N => N.NoteId == SETTINGS_NOTE);
                        if (Note != null)
                            Loaded = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(Note.Text);
                    }));
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("ERROR loading import settings: " + E);
                }
            }

            ImportShipmentsSettings = Loaded ?? new Settings();
            IsCheckChecked = ImportShipmentsSettings.Check;
            IsCreateSlsPtsAndAccountsChecked = ImportShipmentsSettings.Create;
            IsIgnoreChecked = ImportShipmentsSettings.Ignore;
            IsUpdateAddressesChecked = ImportShipmentsSettings.UpdateAddresses;

            // An empty saved list means the basic mandatory fields apply. Names go back through
            // DictFieldNames, so unknown names are dropped and numbers match. For example,
            // ["Account","Weight"] gives {0:"Account", 29:"Weight"}.
            var Fields = ImportShipmentsSettings.MandatoryFieldsSettings.Fields.Count > 0 ? ImportShipmentsSettings.MandatoryFieldsSettings.Fields : DictBasicMandatoryFields.Values.ToList();
            DictMandatoryFields = DictFieldNames.Where(F => Fields.Contains(F.Value)).ToDictionary(F => F.Key, F => F.Value);
        }

        /// <summary>
        /// Stores the options and mandatory fields in the user's staff note (in the background).
        /// </summary>
        public void SaveSettings(Settings settings)
        {
            // A null settings object or the designer means nothing is saved.
            if (settings == null || IsInDesignMode)
                return;

            // The passed object is changed in place to hold the current checkboxes before it is
            // serialized.
            settings.Check = IsCheckChecked;
            settings.Create = IsCreateSlsPtsAndAccountsChecked;
            settings.Ignore = IsIgnoreChecked;
            settings.UpdateAddresses = IsUpdateAddressesChecked;

            var StaffId = Globals.DataContext.MainDataContext.UserName;
            var Body = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
            // The save runs in the background and the method returns before it ends; a failed save
            // is only logged.
            Task.Run(async () =>
            {
                try
                {
                    await Azure.Client.RequestAddUpdateStaffNote(PROGRAM, StaffId, SETTINGS_NOTE, Body);
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("ERROR saving import settings: " + E);
                }
            });
        }
        #endregion

        #region Options
        /// <summary>
        /// Decides in BuildTrip whether a trip starts ACTIVE and is broadcast to the dispatch
        /// board, or starts NEW.
        /// </summary>
        public bool AddShipmentsToDispatch { get => Get(() => AddShipmentsToDispatch, false); set => Set(() => AddShipmentsToDispatch, value); }
        public bool IsCheckChecked { get => Get(() => IsCheckChecked, true); set => Set(() => IsCheckChecked, value); }
        public bool IsCreateSlsPtsAndAccountsChecked { get => Get(() => IsCreateSlsPtsAndAccountsChecked, false); set => Set(() => IsCreateSlsPtsAndAccountsChecked, value); }
        public bool IsIgnoreChecked { get => Get(() => IsIgnoreChecked, false); set => Set(() => IsIgnoreChecked, value); }
        public bool IsUpdateAddressesChecked { get => Get(() => IsUpdateAddressesChecked, false); set => Set(() => IsUpdateAddressesChecked, value); }
        public bool IsBrowseButtonEnabled { get => Get(() => IsBrowseButtonEnabled, false); set => Set(() => IsBrowseButtonEnabled, value); }
        public bool IsImportButtonEnabled { get => Get(() => IsImportButtonEnabled, false); set => Set(() => IsImportButtonEnabled, value); }

        /// <summary>
        /// A change of mode needs the file checked again before it can be imported.
        /// </summary>
        public void WhenOptionsChanged()
        {
            // Browsing is allowed once at least one of the three modes is chosen.
            IsBrowseButtonEnabled = IsCheckChecked || IsCreateSlsPtsAndAccountsChecked || IsIgnoreChecked;
            IsImportButtonEnabled = false;
        }
        #endregion

        #region File
        public string SelectedImportFile { get => Get(() => SelectedImportFile, ""); set => Set(() => SelectedImportFile, value); }
        /// <summary>
        /// The report text of the last import.
        /// </summary>
        public string Results { get => Get(() => Results, ""); set => Set(() => Results, value); }

        /// <summary>
        /// The trips of the last import.
        /// </summary>
        public List<Trip> Trips { get; set; } = new List<Trip>();

        /// <summary>
        /// The fields a file may hold, by number; the header line names them.
        /// </summary>
        public Dictionary<int, string> DictFieldNames { get; } = new[]
        {
            "Account", "AccountName", "BillingCompany", "Reference", "CallerName", "CallerPhone",
            "ShippingCompany", "PickupContact", "PickupPhone", "PickupSuite", "PickupStreet", "PickupCity", "PickupRegion", "PickupCountry", "PickupPostalCode", "PickupNotes",
            "DeliveryCompany", "DeliveryContact", "DeliveryPhone", "DeliverySuite", "DeliveryStreet", "DeliveryCity", "DeliveryRegion", "DeliveryCountry", "DeliveryPostalCode", "DeliveryNotes",
            "ServiceLevel", "PackageType", "Pieces", "Weight", "ReadyTime", "DueTime"
        }.Select((Name, Index) => (Name, Index)).ToDictionary(F => F.Index, F => F.Name);

        /// <summary>
        /// Recomputed on every read: the seven fields a file needs when the user has saved none.
        /// </summary>
        public Dictionary<int, string> DictBasicMandatoryFields => DictFieldNames.Where(F => new[] { "Account", "PickupStreet", "PickupCity", "DeliveryStreet", "DeliveryCity", "ServiceLevel", "PackageType" }.Contains(F.Value)).ToDictionary(F => F.Key, F => F.Value);

        /// <summary>
        /// Filled by LoadSettings and read by both checks.
        /// </summary>
        public Dictionary<int, string> DictMandatoryFields { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Field number to the column that holds it in the chosen file.
        /// </summary>
        public Dictionary<int, int> DictInputFileMapping { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Each call reads the file from disk again, so checking and importing each see its current
        /// contents.
        /// </summary>
        private Csv ReadFile() => Csv.ReadFromFile(SelectedImportFile);

        /// <summary>
        /// Maps the header line onto the known fields. Unknown names and missing mandatory fields
        /// are errors.
        /// </summary>
        public (bool headerOk, List<string> errors) CheckHeaders()
        {
            var Errors = new List<string>();
            // Cleared first, so a mapping from an earlier file cannot survive a failed check.
            DictInputFileMapping.Clear();
            try
            {
                var Csv = ReadFile();
                if (Csv.RowCount == 0)
                    Errors.Add("The file is empty: " + SelectedImportFile);
                else
                {
                    var Header = Csv[0];
                    for (var Column = 0; Column < Header.Count; Column++)
                    {
                        // Cells are trimmed and blank header cells are skipped, so their columns
                        // are ignored.
                        var Name = Header[Column].AsString.Trim();
                        if (Name.IsNullOrWhiteSpace())
                            continue;
                        // Matching ignores case, so "pickupcity" maps to PickupCity. With no match
                        // FirstOrDefault returns the default pair, whose Value is null, hence the
                        // null test. A repeated name maps to its last column.
                        var Field = DictFieldNames.FirstOrDefault(F => string.Equals(F.Value, Name, StringComparison.OrdinalIgnoreCase));
                        if (Field.Value == null)
                            Errors.Add("Unknown field: " + Name);
                        else
                            DictInputFileMapping[Field.Key] = Column;
                    }
                    // Each mandatory field with no column in the header is reported once.
                    foreach (var Mandatory in DictMandatoryFields.Where(M => !DictInputFileMapping.ContainsKey(M.Key)))
                        Errors.Add("Missing field: " + Mandatory.Value);
                }
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception thrown while reading file: " + SelectedImportFile + ": " + E);
                Errors.Add("Unable to read the file: " + SelectedImportFile);
            }
            // The header passes only when no error of any kind was found.
            return (Errors.Count == 0, Errors);
        }

        private string Value(Row row, string field)
        {
            // First throws for a name not in DictFieldNames, so callers must pass exact listed
            // names. A field with no column in the file reads as "".
            var Key = DictFieldNames.First(F => F.Value == field).Key;
            return DictInputFileMapping.TryGetValue(Key, out var Column) ? row[Column].AsString.Trim() : "";
        }

        /// <summary>
        /// Every line must have its mandatory fields; in Check mode its account, service level and
        /// package type must also exist.
        /// </summary>
        public (bool contentsOk, List<string> errors) CheckFileContents()
        {
            var Errors = new List<string>();
            try
            {
                var Csv = ReadFile();
                // The account set is loaded only in Check mode outside the designer; while it is
                // null, accounts are not checked.
                HashSet<string> Accounts = null;
                if (IsCheckChecked && !IsInDesignMode)
                {
                    CustomerCodeList Codes = null;
                    Task.WaitAll(Task.Run(async () => Codes = await Azure.Client.RequestGetCustomerCodeList()));
                    // Accounts match without regard to case; a null reply gives an empty set, so
                    // then every account is reported missing.
                    Accounts = new HashSet<string>(Codes ?? new CustomerCodeList(), StringComparer.OrdinalIgnoreCase);
                }
                var Data = GlobalDataModel.GetInstance();

                for (var R = 1; R < Csv.RowCount; R++)
                {
                    var Row = Csv[R];
                    // Rows whose cells are all blank are skipped here and also in ImportShipments.
                    if (Row.All(C => C.AsString.IsNullOrWhiteSpace()))
                        continue;

                    foreach (var Mandatory in DictMandatoryFields.Values)
                    {
                        if (Value(Row, Mandatory).IsNullOrWhiteSpace())
                            Errors.Add($"Line {R + 1}: {Mandatory} is empty");
                    }

                    if (IsCheckChecked)
                    {
                        var Account = Value(Row, "Account");
                        // Empty values are skipped, since an empty mandatory field was already
                        // reported above.
                        if (Account.IsNotNullOrWhiteSpace() && Accounts != null && !Accounts.Contains(Account))
                            Errors.Add($"Line {R + 1}: account {Account} does not exist");
                        var Service = Value(Row, "ServiceLevel");
                        if (Service.IsNotNullOrWhiteSpace() && !Data.ServiceLevels.Contains(Service))
                            Errors.Add($"Line {R + 1}: service level {Service} does not exist");
                        var Package = Value(Row, "PackageType");
                        if (Package.IsNotNullOrWhiteSpace() && !Data.PackageTypes.Contains(Package))
                            Errors.Add($"Line {R + 1}: package type {Package} does not exist");
                    }
                }
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception thrown while checking file: " + SelectedImportFile + ": " + E);
                Errors.Add("Unable to read the file: " + SelectedImportFile);
            }
            return (Errors.Count == 0, Errors);
        }

        /// <summary>
        /// Both parsers use the current culture; an unreadable number becomes 0, and an unreadable
        /// time becomes null so BuildTrip uses the current time.
        /// </summary>
        private static decimal Number(string s) => decimal.TryParse(s, out var N) ? N : 0;

        private static DateTimeOffset? Time(string s) => DateTimeOffset.TryParse(s, out var T) ? T : (DateTimeOffset?)null;

        private Trip BuildTrip(Row row, string tripId)
        {
            // Pieces and weight go both on the trip and on its single package line.
            var Pieces = Number(Value(row, "Pieces"));
            var Weight = Number(Value(row, "Weight"));
            // Billing company falls back to the account name when blank; call time, and any
            // missing ready or due time, are set to now.
            var Trip = new Trip
            {
                TripId = tripId,
                Program = PROGRAM,
                Status1 = AddShipmentsToDispatch ? STATUS.ACTIVE : STATUS.NEW,
                AccountId = Value(row, "Account"),
                BillingCompanyName = Value(row, "BillingCompany").IsNotNullOrWhiteSpace() ? Value(row, "BillingCompany") : Value(row, "AccountName"),
                Reference = Value(row, "Reference"),
                CallerName = Value(row, "CallerName"),
                CallerPhone = Value(row, "CallerPhone"),
                CallTakerId = Globals.DataContext.MainDataContext.UserName,
                CallTime = DateTimeOffset.Now,
                PickupCompanyName = Value(row, "ShippingCompany"),
                PickupContact = Value(row, "PickupContact"),
                PickupAddressPhone = Value(row, "PickupPhone"),
                PickupAddressSuite = Value(row, "PickupSuite"),
                PickupAddressAddressLine1 = Value(row, "PickupStreet"),
                PickupAddressCity = Value(row, "PickupCity"),
                PickupAddressRegion = Value(row, "PickupRegion"),
                PickupAddressCountry = Value(row, "PickupCountry"),
                PickupAddressPostalCode = Value(row, "PickupPostalCode"),
                PickupNotes = Value(row, "PickupNotes"),
                DeliveryCompanyName = Value(row, "DeliveryCompany"),
                DeliveryContact = Value(row, "DeliveryContact"),
                DeliveryAddressPhone = Value(row, "DeliveryPhone"),
                DeliveryAddressSuite = Value(row, "DeliverySuite"),
                DeliveryAddressAddressLine1 = Value(row, "DeliveryStreet"),
                DeliveryAddressCity = Value(row, "DeliveryCity"),
                DeliveryAddressRegion = Value(row, "DeliveryRegion"),
                DeliveryAddressCountry = Value(row, "DeliveryCountry"),
                DeliveryAddressPostalCode = Value(row, "DeliveryPostalCode"),
                DeliveryNotes = Value(row, "DeliveryNotes"),
                ServiceLevel = Value(row, "ServiceLevel"),
                PackageType = Value(row, "PackageType"),
                Pieces = Pieces,
                Weight = Weight,
                ReadyTime = Time(Value(row, "ReadyTime")) ?? DateTimeOffset.Now,
                DueTime = Time(Value(row, "DueTime")) ?? DateTimeOffset.Now,
                BroadcastToDispatchBoard = AddShipmentsToDispatch
            };
            // One package line is made, carrying the trip's package type, pieces and weight.
            Trip.Packages = new List<TripPackage> { new TripPackage { PackageType = Trip.PackageType, Pieces = Pieces, Weight = Weight } };
            return Trip;
        }

        /// <summary>
        /// Sends one trip per line and returns a report of what was created.
        /// </summary>
        public string ImportShipments()
        {
            var Report = new StringBuilder();
            // Replaced at the start, so Trips holds only this run's trips.
            Trips = new List<Trip>();
            try
            {
                var Csv = ReadFile();
                // Each row waits for its server calls before the next begins, so trips are created
                // in file order and the shared list and report are never touched at once.
                for (var R = 1; R < Csv.RowCount; R++)
                {
                    var Row = Csv[R];
                    if (Row.All(C => C.AsString.IsNullOrWhiteSpace()))
                        continue;

                    Task.WaitAll(Task.Run(async () =>
                    {
                        // A new trip id is requested from the server for each line.
                        var Trip = BuildTrip(Row, await Azure.Client.RequestGetNextTripId());
                        var Ok = true;
                        // In Create mode the server's reply decides success, and UpdateAddresses
                        // picks whether addresses are also saved. Check and Ignore modes use the
                        // plain request, whose result is not read, so Ok stays true.
                        if (IsCreateSlsPtsAndAccountsChecked)
                            Ok = IsUpdateAddressesChecked ? await Azure.Client.RequestAddUpdateTripAutoCreate(Trip) : await Azure.Client.RequestAddUpdateTripAutoCreateDontUpdateAddresses(Trip);
                        else
                            await Azure.Client.RequestAddUpdateTrip(Trip);

                        if (Ok)
                        {
                            Trips.Add(Trip);
                            Report.AppendLine($"Line {R + 1}: created shipment {Trip.TripId}");
                        }
                        else
                            Report.AppendLine($"Line {R + 1}: not created");
                    }));
                }
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception thrown while importing: " + SelectedImportFile + ": " + E);
                Report.AppendLine("Import stopped: " + E.Message);
            }
            // The count line is always appended, including after a stop.
            Report.AppendLine($"{Trips.Count} shipments imported from {SelectedImportFile}");
            IsImportButtonEnabled = false;
            // The report is stored in Results for the view and also returned.
            return Results = Report.ToString();
        }
        #endregion
    }
}
