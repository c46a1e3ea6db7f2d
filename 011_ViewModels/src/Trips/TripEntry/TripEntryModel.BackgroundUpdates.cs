/*
 * Background work for the trip entry model: it creates missing server-side records (a reseller
 * company for the global address book and a driver named by a preference), posts verified trips,
 * and geocodes addresses through the Bing Maps REST Locations service. It also loads inventory and
 * fills in the barcode that matches the chosen inventory name. Three DispatcherTimers drive
 * periodic work: a one-minute global address tick, a 15-second account refresh, and a five-minute
 * company snapshot that stops itself after one save. A worker method fills the per-account company
 * summary and detail dictionaries in parallel and then saves them.
 */
using Ids;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml;
using Utils;
using ViewModels.GlobalData;
using ViewModels.Trips.Boards.Common;
using XamlViewModel.Wpf;

using Protocol.Data._Customers.Lanvaria;
using static Protocol.Data.TripUpdate;
using AzureRemoteService;
using Utils.Windows;
using static ViewModels.Trips.Boards.Common.DisplayTrip;

namespace ViewModels.Trips.TripEntry {

  // ********************************************************************
  public partial class TripEntryModel : ViewModelBase {

    // ----------------------------------------------------------------
    public async void EnsureResellerAccountExistsForGlobalAddressBook() {
      // Nothing is checked or created when GlobalAddressBookId is null.
      if (GlobalAddressBookId != null) {
        // Everything up to and including the first slash is dropped, and the result is written
        // back to the property. For example, "acme/Global" becomes "Global", so later calls see
        // the shortened id.
        if (GlobalAddressBookId.Contains("/")) GlobalAddressBookId = GlobalAddressBookId.Substring(GlobalAddressBookId.IndexOf("/") + 1);
        bool found = false;
        CompanyAddress globalCompany = await Azure.Client.RequestGetResellerCustomerCompany(GlobalAddressBookId);
        // The reseller company counts as present only if the lookup returns an object whose
        // CompanyName is not blank. A null result or a blank name both lead to creation below.
        if (globalCompany != null && globalCompany.CompanyName.IsNotNullOrWhiteSpace()) found = true;
        if (!found) {
          Logging.WriteLogLine($"Adding company {GlobalAddressBookId} for reseller to attach the global addresses to");
          Company BillingCompany = new Company();
          Company ShippingCompany = new Company();
          PrimaryCompany PrimaryCompany = new PrimaryCompany() { Company = { CompanyNumber = GlobalAddressBookId + "_PrimaryCompany" } };
          CompanyAddress ResellerCompany = new CompanyAddress() { CompanyName = GlobalAddressBookId.Trim(), CompanyNumber = GlobalAddressBookId.Trim() };
          // Company is the same object as PrimaryCompany.Company, so the assignments that follow
          // fill in the primary company's inner company.
          var Company = PrimaryCompany.Company;
          string AccountId = GlobalAddressBookId.Trim();
          // The same token becomes the password of the primary, billing and shipping companies and
          // of the AddUpdatePrimaryCompany request.
          string PWord = Encryption.ToTimeLimitedToken(GlobalAddressBookId);
          // The chained assignment gives both the primary company and the reseller address the
          // trimmed id as their company number.
          Company.CompanyNumber = ResellerCompany.CompanyNumber = AccountId;
          Company.CompanyName = ResellerCompany.CompanyName = GlobalAddressBookId;
          Company.UserName = GlobalAddressBookId;
          Company.Password = PWord;
          Company.ContactName = string.Empty;
          Company.Phone = string.Empty;
          BillingCompany.Suite = Company.Suite = string.Empty;
          BillingCompany.AddressLine1 = Company.AddressLine1 = string.Empty;
          BillingCompany.City = Company.City = string.Empty;
          BillingCompany.Region = Company.Region = string.Empty;
          BillingCompany.PostalCode = Company.PostalCode = string.Empty;
          BillingCompany.Country = Company.Country = string.Empty;
          Company.Notes = string.Empty;
          Company.ZoneName = string.Empty;
          Company.Phone = ResellerCompany.Phone = string.Empty;
          Company.Notes = string.Empty;
          Company.Enabled = true;
          ResellerCompany.Notes = string.Empty;
          Company.EmailAddress2 = ResellerCompany.EmailAddress2 = string.Empty;
          PrimaryCompany.BillingCompany = BillingCompany;
          PrimaryCompany.ShippingCompany = ShippingCompany;
          PrimaryCompany.CustomerCode = GlobalAddressBookId;
          PrimaryCompany.LoginCode = GlobalAddressBookId;
          PrimaryCompany.UserName = GlobalAddressBookId;
          PrimaryCompany.Password = PWord;
          BillingCompany.CompanyNumber = AccountId;
          BillingCompany.CompanyName = GlobalAddressBookId + "_Billing";
          BillingCompany.UserName = GlobalAddressBookId;
          BillingCompany.Password = PWord;
          BillingCompany.Phone = string.Empty;
          // One chained assignment sets every address field of both ResellerCompany and
          // BillingCompany to an empty string.
          ResellerCompany.Suite =
          ResellerCompany.AddressLine1 =
          ResellerCompany.City =
          ResellerCompany.Region =
          ResellerCompany.PostalCode =
          ResellerCompany.Country =
          BillingCompany.AddressLine1 =
          BillingCompany.City =
          BillingCompany.Region =
          BillingCompany.PostalCode =
          BillingCompany.Country =
          BillingCompany.Suite = string.Empty;
          BillingCompany.Notes = string.Empty;
          BillingCompany.ZoneName = string.Empty;
          ShippingCompany.CompanyNumber = AccountId;
          ShippingCompany.CompanyName = GlobalAddressBookId + "_Shipping";
          ShippingCompany.UserName = GlobalAddressBookId;
          ShippingCompany.Password = PWord;
          ShippingCompany.Phone = string.Empty;
          ShippingCompany.Suite = string.Empty;
          ShippingCompany.AddressLine1 = string.Empty;
          ShippingCompany.City = string.Empty;
          ShippingCompany.Region = string.Empty;
          ShippingCompany.PostalCode = string.Empty;
          ShippingCompany.Country = string.Empty;
          ShippingCompany.Notes = string.Empty;
          ShippingCompany.ZoneName = string.Empty;
          // CustomerCode is the trimmed billing company number, which is AccountId. So the primary
          // company and the customer company added below share the same customer code.
          AddUpdatePrimaryCompany UpdatePrimaryCompany = new AddUpdatePrimaryCompany("TripEntryModel") {
            Password = PWord,
            Company = Company,
            BillingCompany = BillingCompany,
            ShippingCompany = ShippingCompany,
            UserName = GlobalAddressBookId,
            CustomerCode = BillingCompany.CompanyNumber.Trim(),
            SuggestedLoginCode = "gabi"
          };
          // The reseller address is turned into a Company through BuildCompany, because
          // AddCustomerCompany takes a Company rather than a CompanyAddress.
          Company RCompany = BuildCompany(ResellerCompany);
          AddCustomerCompany Acc = new AddCustomerCompany("TripEntryModel") { Company = RCompany, CustomerCode = GlobalAddressBookId };
          // The primary company request is awaited before the customer company request, so the
          // customer is added only after the primary company call has finished. The outer await
          // holds this method until both calls complete.
          await Task.Run(async () => {
            await Azure.Client.RequestAddUpdatePrimaryCompany(UpdatePrimaryCompany);
            await Azure.Client.RequestAddCustomerCompany(Acc);
          });
        }
      }
    }

    // ----------------------------------------------------------------
    private void EnsurePredatesUserExistsIfEnabled() {
      string PredatesDriver = string.Empty;
      // Nothing happens if the preference list is null or empty.
      if (Prefs?.Count > 0) {
        // This takes the first preference whose description contains "Predates". A "Predates
        // Driver" entry also matches, so which preference gates the feature depends on list order.
        Preference PreferenceEnabled = Prefs.Where(P => P.Description.Contains("Predates")).FirstOrDefault();
        if (PreferenceEnabled != null && PreferenceEnabled.Enabled) {
          // The driver's staff id comes from the StringValue of the first preference whose
          // description contains "Predates Driver". A blank value stops the method.
          PreferenceEnabled = Prefs.Where(P => P.Description.Contains("Predates Driver")).FirstOrDefault();
          if (PreferenceEnabled != null && PreferenceEnabled.StringValue.IsNotNullOrWhiteSpace()) {
            PredatesDriver = PreferenceEnabled.StringValue;
            bool Found = false;
            // The staff member is created only when the global driver list is non-empty and the
            // name is not in it. If the list is null or empty, nothing is created.
            if (GlobalDataModel.Drivers?.Count > 0) {
              foreach (string Driver in GlobalDataModel.Drivers) {
                // The comparison is exact and case-sensitive, so "predates" does not match
                // "Predates".
                if (Driver == PredatesDriver) {
                  Found = true;
                  break;
                }
              }

              if (!Found) {
                Protocol.Data.Staff PredatesStaff = new Protocol.Data.Staff() {
                  StaffId = PredatesDriver,
                  FirstName = "DO NOT DELETE",
                  LastName = "DO NOT DELETE",
                  Password = Encryption.ToTimeLimitedToken(PredatesDriver),
                  Enabled = true
                };

                // Roles starts empty and is filled inside the task with every role whose IsDriver
                // is true. If the roles request returns null, the staff member is sent with no
                // roles.
                UpdateStaffMemberWithRolesAndZones UpdateData = new UpdateStaffMemberWithRolesAndZones("ZoneWizard", PredatesStaff) { Roles = new List<Role>() };
                // Task.WaitAll blocks the calling thread until the roles have been fetched and the
                // staff update has been sent.
                Task.WaitAll(Task.Run(async () => {
                  Protocol.Data.Roles RolesResponse = await Azure.Client.RequestRoles();
                  if (RolesResponse != null) {
                    foreach (Role Role in RolesResponse) {
                      if (Role.IsDriver) UpdateData.Roles.Add(Role);
                    }
                  }

                  await Azure.Client.RequestUpdateStaffMember(UpdateData);
                }));
              }
            }
          }
        }
      }
    }

    // ----------------------------------------------------------------
    static Company BuildCompany(CompanyBase ca) {
      // The source Phone is copied into both Phone1 and Phone. Fields not listed here keep the
      // defaults of a new Company.
      return new Company {
        Phone1 = ca.Phone,
        LocationBarcode = ca.LocationBarcode,
        Suite = ca.Suite,
        AddressLine1 = ca.AddressLine1,
        City = ca.City,
        Country = ca.Country,
        CompanyName = ca.CompanyName,
        PostalCode = ca.PostalCode,
        Region = ca.Region,
        Phone = ca.Phone,
        EmailAddress = ca.EmailAddress,
        EmailAddress2 = ca.EmailAddress2,
        Notes = ca.Notes
      };
    }

    // ----------------------------------------------------------------
    public void PostTrip() {
      // Only a trip whose display status is VERIFIED is posted; any other status, or no current
      // trip, does nothing.
      if(CurrentTrip != null && CurrentTrip.Status == DisplayTrip.STATUS.VERIFIED) {
        Logging.WriteLogLine($"Posting trip {CurrentTrip.TripId}");
        TripUpdateList tul = new TripUpdateList();
        // PostedTrip refers to the same object as CurrentTrip, not a copy, so the POSTED status and
        // broadcast flags also change the on-screen trip.
        Trip PostedTrip = CurrentTrip;
        PostedTrip.Status1 = Protocol.Data.STATUS.POSTED;
        // All three broadcast flags are set, so the posted trip goes to the dispatch board, the
        // driver and the driver board.
        PostedTrip.BroadcastToDispatchBoard = true;
        PostedTrip.BroadcastToDriver = true;
        PostedTrip.BroadcastToDriverBoard = true;
        // The one-trip list is the payload that RequestAddUpdateTrips sends.
        tul.Trips.Add(PostedTrip);
        Tasks.RunVoid(async () => { await Azure.Client.RequestAddUpdateTrips(tul); });
      }
    }

    // ----------------------------------------------------------------
    public string BingMapApiKey { get => Get(() => BingMapApiKey, ""); set => Set(() => BingMapApiKey, value); }

    // ----------------------------------------------------------------
    public async Task GetBingMapApiKey() {
      // If the key request returns null, BingMapApiKey keeps its previous value, which starts as
      // an empty string.
      MapApiKeys keys = await Azure.Client.RequestGetMapsApiKeys();
      if (keys != null) BingMapApiKey = keys.BingMapsKey;
    }
    // ----------------------------------------------------------------
    public (decimal latitude, decimal longitude) GeolocateAddress(string addressLine1, string city, string region, string country, string postalCode) {
      // Both coordinates stay 0 if any step throws or no point is found. The caller then gets (0,
      // 0), the same as a real location at zero latitude and longitude.
      decimal latitudeDecimal = 0;
      decimal longitudeDecimal = 0;
      try {
        string requestQuery = BuildAddressQuery(country, region, city, postalCode, addressLine1);
        // o=xml asks for an XML response, which GetPointD then reads with XPath. The key is
        // appended as it is.
        string requestUrl = $@"https://dev.virtualearth.net/REST/v1/Locations?{requestQuery}&o=xml&key={BingMapApiKey}";

        // The HTTP call is synchronous, so this method blocks its thread until the service
        // answers.
        XmlDocument xmlDoc = GetXmlResponse(requestUrl);
        (string latitude, string longitude) = GetPointD(xmlDoc);
        // decimal.Parse uses the invariant culture, so a value like "43.65" is read with a dot
        // decimal separator whatever the current culture is.
        latitudeDecimal = decimal.Parse(latitude, System.Globalization.CultureInfo.InvariantCulture);
        longitudeDecimal = decimal.Parse(longitude, System.Globalization.CultureInfo.InvariantCulture);
        Logging.WriteLogLine("DEBUG latitude: " + latitudeDecimal + ", longitude: " + longitudeDecimal);
      } catch (Exception ex) {
        // Every exception is caught here, including network errors, HTTP errors and parse errors.
        // They are logged and not rethrown.
        Logging.WriteLogLine("Can't find get gps location " + ex.ToString());
      }

      return (latitudeDecimal, longitudeDecimal);
    }
    // ----------------------------------------------------------------
    static string BuildAddressQuery(string country, string region, string city, string postalCode, string addressLine) {
      // Each placeholder @1 to @5 is replaced either by the escaped value or by nothing, so all
      // five parameters are always present, some perhaps empty.
      string requestParamtersFormat = @"countryRegion=@1&adminDistrict=@2&locality=@3&postalCode=@4&addressLine=@5";

      // For example, country "Canada", city "New York" and the rest blank give
      // "countryRegion=Canada&adminDistrict=&locality=New%20York&postalCode=&addressLine=".
      // EscapeDataString turns "@" into %40, so a value cannot bring in a placeholder that a later
      // Replace would substitute.
      if (country.IsNotNullOrWhiteSpace())
        requestParamtersFormat = requestParamtersFormat.Replace("@1", Uri.EscapeDataString(country));
      else
        requestParamtersFormat = requestParamtersFormat.Replace("@1", "");
           
      if (region.IsNotNullOrWhiteSpace())
        requestParamtersFormat = requestParamtersFormat.Replace("@2", Uri.EscapeDataString(region));
      else
        requestParamtersFormat = requestParamtersFormat.Replace("@2", "");

      if (city.IsNotNullOrWhiteSpace())
        requestParamtersFormat = requestParamtersFormat.Replace("@3", Uri.EscapeDataString(city));
      else
        requestParamtersFormat = requestParamtersFormat.Replace("@3", "");

      if (postalCode.IsNotNullOrWhiteSpace())
        requestParamtersFormat = requestParamtersFormat.Replace("@4", Uri.EscapeDataString(postalCode));
      else
        requestParamtersFormat = requestParamtersFormat.Replace("@4", "");

      if (addressLine.IsNotNullOrWhiteSpace())
        requestParamtersFormat = requestParamtersFormat.Replace("@5", Uri.EscapeDataString(addressLine));
      else
        requestParamtersFormat = requestParamtersFormat.Replace("@5", "");

      return requestParamtersFormat;
    }

    private XmlDocument GetXmlResponse(string requestUrl) {
      XmlDocument xmlResponse = new XmlDocument();
      // If the cast to HttpWebRequest fails, an empty XmlDocument is returned. GetPointD then
      // finds no point and yields "0.0" for both values.
      HttpWebRequest request = WebRequest.Create(requestUrl) as HttpWebRequest;
      if (request != null) {
        // The using block disposes the response once the stream has been loaded. GetResponse
        // itself throws a WebException for error status codes before the check below is reached.
        using (HttpWebResponse response = request.GetResponse() as HttpWebResponse) {
          if (response != null && response.StatusCode != HttpStatusCode.OK)
            throw new Exception(String.Format("Server error (HTTP {0}: {1}).",
            response.StatusCode,
            response.StatusDescription));
          System.IO.Stream responseStream = response?.GetResponseStream();
          // With no response stream, the document stays empty rather than failing here.
          if (responseStream != null) xmlResponse.Load(responseStream);
        }
      }
      return xmlResponse;
    }
    // ----------------------------------------------------------------
    private (string latitude, string longitude) GetPointD(XmlDocument xmlDoc) {
      string latitude = "0.0";
      string longitude = "0.0";
      // The namespace manager binds the prefix "rest" to the namespace of the Bing response.
      // Without it, the XPath below would not match the namespaced elements.
      var namespacemgr = new XmlNamespaceManager(xmlDoc.NameTable);
      namespacemgr.AddNamespace("rest", "http://schemas.microsoft.com/search/local/ws/rest/v1");

      // Only the first Point found anywhere in the document is used; any further matches are
      // ignored.
      XmlNodeList pointNodes = xmlDoc.SelectNodes("//rest:Point", namespacemgr);
      if (pointNodes != null && pointNodes.Count > 0) {
        // A Point that lacks a Latitude or Longitude child gives "0" for that value, so the parse
        // in GeolocateAddress still succeeds.
        latitude = pointNodes[0].SelectSingleNode(".//rest:Latitude", namespacemgr)?.InnerText ?? "0";
        longitude = pointNodes[0].SelectSingleNode(".//rest:Longitude", namespacemgr)?.InnerText ?? "0";
      } else
        Logging.WriteLogLine("Error: no location found");
      return (latitude, longitude);
    }

    // ----------------------------------------------------------------
    #region Inventory
    public ObservableCollection<LanvariaInventory> Inventory { get => Get(() => Inventory, new ObservableCollection<LanvariaInventory>()); set => Set(() => Inventory, value); }
    /// <summary>
    /// The names mirror the Description of each inventory item, with an empty entry first, as built
    /// in GetInventory.
    /// </summary>
    public ObservableCollection<string> InventoryNames { get => Get(() => InventoryNames, new ObservableCollection<string>()); set => Set(() => InventoryNames, value); }
    public ICollection<LanvariaInventory> SelectedInventory { get => Get(() => SelectedInventory, new Collection<LanvariaInventory>()); set => Set(() => SelectedInventory, value); }
    public string SelectedInventoryName { get => Get(() => SelectedInventoryName, ""); set => Set(() => SelectedInventoryName, value); }
    public string SelectedInventoryBarcode { get => Get(() => SelectedInventoryBarcode, ""); set => Set(() => SelectedInventoryBarcode, value); }
    /// <summary>
    /// This runs when SelectedInventoryName changes and keeps SelectedInventoryBarcode in step with
    /// it.
    /// </summary>
    [DependsUpon(nameof(SelectedInventoryName))]
    public void WhenSelectedInventoryNameChanges() {
      Logging.WriteLogLine("New Inventory name: " + SelectedInventoryName);
      // A non-blank name takes the barcode of the first item with that exact description. If no
      // item matches, the barcode keeps its previous value. A blank name clears it.
      if(SelectedInventoryName.IsNotNullOrWhiteSpace()) {
        foreach(var II in Inventory) {
          if(II.Description == SelectedInventoryName) {
            SelectedInventoryBarcode = II.Barcode;
            break;
          }
        }
      } else
        SelectedInventoryBarcode = string.Empty;
    }
    // ----------------------------------------------------------------
    public async Task GetInventory() {
      // In design mode nothing is requested and the collections keep their defaults.
      if(!IsInDesignMode) {
        Logging.WriteLogLine("Loading Inventory");
        var Inv = await Azure.Client.RequestLANVARIA_GetInventory();
        if(Inv != null) {
          List<string> Names = new List<string>();
          ObservableCollection<LanvariaInventory> List = new ObservableCollection<LanvariaInventory>();
          foreach(var I in Inv) {
            List.Add(I);
            Names.Add(I.Description);
          }
          // An empty result leaves the existing Inventory and InventoryNames untouched.
          if(Names.Count > 0) {
            // The blank first entry lets the user pick "no inventory", which clears the barcode.
            // Because of it, InventoryNames[i + 1] corresponds to Inventory[i].
            Names.Insert(0, "");
            Inventory = List;
            InventoryNames = new ObservableCollection<string>(Names);
          }
        }
      }
    }
    #endregion

    // ----------------------------------------------------------------

    #region UpdateGlobalAddresses
    public void StartUpdateGlobalAddressesTimer() {
      Logging.WriteLogLine("Starting UpdateGlobalAddressesTimer...");
      // A new timer is created on every start and ticks once a minute on the dispatcher thread.
      UpdateGlobalAddressesTimer = new DispatcherTimer();
      UpdateGlobalAddressesTimer.Tick += UpdateGlobalAddresses_Tick;
      UpdateGlobalAddressesTimer.Interval = new TimeSpan(0, 1, 0);
      UpdateGlobalAddressesTimer.Start();
    }
    // ----------------------------------------------------------------
    public void StopUpdateGlobalAddressesTimer() {
      Logging.WriteLogLine("Stopping UpdateGlobalAddressesTimer...");
      // The null check lets this be called before any start.
      UpdateGlobalAddressesTimer?.Stop();
    }
    // ----------------------------------------------------------------
    void UpdateGlobalAddresses_Tick(object sender, EventArgs e) {
    }
    // ----------------------------------------------------------------
    public bool IsUpdateGlobalAddressesTimerRunning() {
      // The field is copied into a local so the null check and the IsEnabled read use the same
      // timer object. Running means a timer exists and is enabled.
      DispatcherTimer Timer = UpdateGlobalAddressesTimer;
      return Timer != null && Timer.IsEnabled;
    }
    #endregion

    // ----------------------------------------------------------------

    #region UpdateAddress
    public void StopUpdateAddresses() {
      Logging.WriteLogLine("Stopping timer");
      // The null check lets this be called before StartUpdateAddresses.
      UpdateAddressesTimer?.Stop();
    }
    // ----------------------------------------------------------------
    public void StartUpdateAddresses() {
      Logging.WriteLogLine("Starting timer");
      UpdateAddressesTimer = new DispatcherTimer();
      UpdateAddressesTimer.Tick += UpdateAddresses_Tick;
      // The account refresh runs every 15 seconds on the dispatcher thread.
      UpdateAddressesTimer.Interval = new TimeSpan(0, 0, 15);
      UpdateAddressesTimer.Start();
    }
    // ----------------------------------------------------------------
    private void UpdateAddresses_Tick(object sender, EventArgs e) {
      // Both province/state selections are saved before WhenAccountChanges and restored after it.
      // Whatever that refresh does to them, the user's choices from before the tick are kept.
      var pstate = PickupProvState;
      var dstate = DeliveryProvState;
      WhenAccountChanges();
      PickupProvState = pstate;
      DeliveryProvState = dstate;
    }
    #endregion

    // ----------------------------------------------------------------
    #region UpdateCompanyInfo
    public void StopUpdateCompanyData() {
      Logging.WriteLogLine("Stopping timer");
      // Stopping twice, or before any start, is harmless.
      UpdateCompanyDataTimer?.Stop();
    }
    // ----------------------------------------------------------------
    public void StartUpdateCompanyData() {
      UpdateCompanyDataTimer = new DispatcherTimer();
      UpdateCompanyDataTimer.Tick += UpdateCompanyData_Tick;
      // The first tick comes five minutes after start.
      UpdateCompanyDataTimer.Interval = new TimeSpan(0, 5, 0);
      UpdateCompanyDataTimer.Start();
    }
    // ----------------------------------------------------------------
    private void UpdateCompanyData_Tick(object sender, EventArgs e) {
      CompanyData TmpCompanyData = new CompanyData();
      // The snapshot takes the current Companies and CompanyNames.
      TmpCompanyData.CompanyAddresses.AddRange(Companies);
      // The cast needs CompanyNames to be a List<string> at runtime; any other collection type
      // throws InvalidCastException here.
      TmpCompanyData.EnabledNames.AddRange((List<string>)CompanyNames);
      SaveCompanyData(TmpCompanyData);
      // The timer stops itself after its first save, so each StartUpdateCompanyData call gives one
      // snapshot five minutes later.
      StopUpdateCompanyData();
    }
    #endregion
    private async void Worker_DoWorkLoadAddressesForCompanies(object sender, DoWorkEventArgs e) {
      Logging.WriteLogLine($"Starting to load addresses for companies");
      CustomerCodeList Names = await Azure.Client.RequestGetCustomerCodeList();
      if (Names != null) {
        // The global address book account is left out, and the rest are sorted by their lower-case
        // form, so "beta" comes before "Charlie".
        var CoNames = Names.Where(N => N != GlobalAddressBookId).OrderBy(N => N.ToLower()).ToList();
        // Caching runs only for fewer than 10 accounts. With 10 or more, nothing is fetched or
        // saved and only a log line is written.
        if (CoNames.Count < 10) {
          await new Utils.Tasks.Task<string>().RunAsync(CoNames, async coName => {
            bool HasName;
            // The lambdas for different accounts can run at the same time, so every ContainsKey
            // and Add on the shared dictionaries holds a lock on that dictionary. The network
            // await sits outside the lock, because C# does not allow await inside a lock.
            lock (DictCompanySummaryListsByAccountId) { HasName = DictCompanySummaryListsByAccountId.ContainsKey(coName); }
            if (!HasName) {
              var Csl = await Azure.Client.RequestGetCustomerCompaniesSummary(coName);
              // A null reply is not stored, so that account is requested again on a later run.
              // Accounts already in the dictionary are skipped.
              if (Csl != null) {
                lock (DictCompanySummaryListsByAccountId) {
                  DictCompanySummaryListsByAccountId.Add(coName, Csl);
                }
              }
            }
            // Detail lists are cached the same way as the summaries, with a separate check and a
            // separate lock.
            lock (DictCompanyDetailListsByAccountId) { HasName = DictCompanyDetailListsByAccountId.ContainsKey(coName); }
            if (!HasName) {
              var Cdl = await Azure.Client.RequestGetCustomerCompaniesDetailed(coName);
              if (Cdl != null) {
                lock (DictCompanyDetailListsByAccountId) {
                  DictCompanyDetailListsByAccountId.Add(coName, Cdl);
                }
              }
            }
          }, 5);
          // Both dictionaries, including entries from earlier runs, are handed to
          // SaveCompanyAddressData once every account has been processed.
          CompanyAddressData TmpCompanyAddressData = new CompanyAddressData() {
            DictCompanySummarysList = DictCompanySummaryListsByAccountId,
            DictCompanyDetailsList = DictCompanyDetailListsByAccountId
          };
          SaveCompanyAddressData(TmpCompanyAddressData);
        } else Logging.WriteLogLine($"NOT caching addresses for companies - too many");
      }
    }

    // ----------------------------------------------------------------
    private static void Worker_Completed(object sender, RunWorkerCompletedEventArgs e) {
      // Completion only logs, whatever the result or error in the event arguments.
      Logging.WriteLogLine($"Worker completed");
    }
  }
}
