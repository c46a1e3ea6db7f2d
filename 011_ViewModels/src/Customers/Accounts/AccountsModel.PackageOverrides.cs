/*
 * Keeps a company's package overrides, package discounts (held as RedirectPackage objects) and
 * charge lists in step with the server. The save methods read the description strings in the
 * picker properties and resolve them to ids. When an item is being edited, they send a delete
 * request and then an add request for it, and update the local list together with its display list
 * at the same index. The load methods work the other way: they fill the pickers from a list row
 * and mark that row as selected, so the next save edits it. The charge loaders wrap Charge objects
 * as DisplayCharge rows for the raw list and for a dictionary keyed by customer code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.InteropServices;

using Protocol.Data;
using Ids;
using AzureRemoteService;
using Utils;
using Utils.Windows;
using WindowsUtils;
using EvveRen;
using ClosedXML.Excel;
using Microsoft.Win32;
using static AzureRemoteService.Azure;
using static Protocol.Data.Role;
using static Protocol.Data.Charge;
using XamlViewModel.Wpf;
using static Utils.Strings;

namespace ViewModels.Customers.Accounts
{
    public partial class AccountsModel : ViewModelBase
    {
        #region "Property Members"

        /// <summary>
        /// Saves the override chosen by description in the base and new pickers. With a
        /// SelectedPackageOverride it edits that object, otherwise it builds a new one with
        /// SortIndex -1; once saved, no override is selected. Returns false, and changes nothing,
        /// when either description matches no package type.
        /// </summary>
        public bool AddUpdatePackageOverride()
        {
            bool status = false;

            // Get the current package types
            PackageType BasePt = PackageTypes.Where(P => P.Description == SelectedOverrideBasePackageType).FirstOrDefault();
            // Each lookup takes the first package type whose Description matches. If two types
            // share a description, the later one can never be chosen here.
            PackageType NewPt = PackageTypes.Where(P => P.Description == SelectedOverrideNewPackageType).FirstOrDefault();

            if ((BasePt != null) && (NewPt != null))
            {
                OverridePackage Po;

                // The object being edited is the one LoadPackageOverride put into
                // SelectedPackageOverride. Only its two type ids change, so its CompanyId, Id and
                // SortIndex are kept.
                if (SelectedPackageOverride != null)
                {
                    Logging.WriteLogLine("Updating package override");
                    // Ok we have a selected override package
                    Po = SelectedPackageOverride;
                    Po.FromPackageTypeId = BasePt.PackageTypeId;
                    Po.ToPackageTypeId = NewPt.PackageTypeId;
                }
                else
                {
                    Logging.WriteLogLine("Adding package override");
                    Po = new OverridePackage
                    {
                        CompanyId = SelectedCompanyInternalId,
                        FromPackageTypeId = BasePt.PackageTypeId,
                        ToPackageTypeId = NewPt.PackageTypeId,
                        SortIndex = -1
                    };
                }

                Logging.WriteLogLine("DEBUG Adding/Updating PackageOverride:\n" +
                                                "CompanyId: " + Po.CompanyId + " " +
                                                "FromPackageTypeId: " + Po.FromPackageTypeId + " " +
                                                "ToPackageTypeId: " + Po.ToPackageTypeId + " " +
                                                "SortIndex: " + Po.SortIndex + "\n");


                // The original is deleted on the server by Id before the same object is sent again
                // below. Task.WaitAll blocks this thread until the delete request has finished, so
                // the delete is done before the add request starts.
                if (SelectedPackageOverride != null)
                {
                    Logging.WriteLogLine("Updating so deleting original");
                    Task.WaitAll(Task.Run(() =>
                    {
                        return Client.RequestDeletePackageOverride(Po.Id);
                    }));
                }

                // Now add to our local collections; an override already listed keeps its place and
                // its display string is replaced
                int Index = PackageOverrides.IndexOf(Po);
                // The display string is built from the picker descriptions, not from the resolved
                // ids.
                string S = FormatPackageOverride(SelectedOverrideBasePackageType, SelectedOverrideNewPackageType);
                // PackageOverrides and DisplayPackageOverrides are kept parallel by index. A new
                // override is appended to both lists. An edited override already in the list only
                // has its display string replaced at its index.
                if (Index < 0)
                {
                    PackageOverrides.Add(Po);
                    DisplayPackageOverrides.Add(S);
                }
                else
                    DisplayPackageOverrides[Index] = S;

                // Sends the new or edited override and blocks until the request has finished.
                Task.WaitAll(Task.Run(() =>
                {
                    return Client.RequestAddUpdatePackageOverride(Po);
                }));

                // Clearing the selection means the next save creates a new override unless a row
                // is loaded again.
                SelectedPackageOverride = null;
                status = true;
            }

            return status;
        }

        /// <summary>
        /// Reports a duplicate only while adding. If the base and new descriptions resolve to ids
        /// that an existing override already pairs, the result is true when nothing is selected and
        /// false when an override is being edited. It is also false when either description matches
        /// no package type.
        /// </summary>
        public bool DoesPackageOverrideExist(string basePackage, string newPackage)
        {
            bool found = false;

            // Get the current package types
            PackageType BasePt = PackageTypes.Where(P => P.Description == basePackage).FirstOrDefault();
            PackageType NewPt = PackageTypes.Where(P => P.Description == newPackage).FirstOrDefault();

            if ((BasePt != null) && (NewPt != null))
            {
                // Does an override exist for this combination?
                if (PackageOverrides.Where(P => ((P.FromPackageTypeId == BasePt.PackageTypeId) && (P.ToPackageTypeId == NewPt.PackageTypeId))).Any() == true)
                {
                    // if no selected override then it exists
                    if (SelectedPackageOverride == null)
                        found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Removes the override at a list row from the server and from both local lists.
        /// </summary>
        public void DeletePackageOverride(int selectedIndex)
        {
            // Any index outside 0 to Count-1 does nothing.
            if (selectedIndex > -1)
            {
                if (selectedIndex < PackageOverrides.Count)
                {
                    OverridePackage Po = PackageOverrides[selectedIndex];

                    Logging.WriteLogLine("DEBUG Deleting PackageOverride:\n" +
                                                "CompanyId: " + Po.CompanyId + " " +
                                                "FromPackageTypeId: " + Po.FromPackageTypeId + " " +
                                                "ToPackageTypeId: " + Po.ToPackageTypeId + " " +
                                                "SortIndex: " + Po.SortIndex + "\n");

                    // The delete request and both removals run through the dispatcher. RemoveAt
                    // uses the same index as the override, which keeps the display list aligned
                    // with PackageOverrides.
                    Task.Run(() =>
                    {
                        Dispatcher.Invoke(() =>
                        {
                            Client.RequestDeletePackageOverride(Po.Id);
                            PackageOverrides.Remove(Po);
                            DisplayPackageOverrides.RemoveAt(selectedIndex);
                        });
                    });

                    // Starts WhenSelectedAccountChanges on the thread pool. The method returns
                    // without waiting for it or for the removal above.
                    Dispatcher.Invoke(() =>
                    {
                        Task.Run(WhenSelectedAccountChanges);
                    });
                }
            }
        }

        /// <summary>
        /// Copies the override at a list row into the pickers and selects it, so the next
        /// AddUpdatePackageOverride edits it. An index out of range does nothing.
        /// </summary>
        public void LoadPackageOverride(int selectedIndex)
        {
            if (selectedIndex > -1)
            {
                if (PackageOverrides.Count > selectedIndex)
                {
                    OverridePackage Po = PackageOverrides[selectedIndex];

                    // The selection is set before the type lookups. The row is therefore selected
                    // even when a lookup fails.
                    SelectedPackageOverride = Po;
                    PackageType BasePt = PackageTypes.Where(P => P.PackageTypeId == Po.FromPackageTypeId).FirstOrDefault();
                    PackageType NewPt = PackageTypes.Where(P => P.PackageTypeId == Po.ToPackageTypeId).FirstOrDefault();

                    // If either type id has no matching package type, the pickers keep whatever
                    // they showed before.
                    if ((BasePt != null) && (NewPt != null))
                    {
                        // Set the labels
                        SelectedOverrideBasePackageType = BasePt.Description;
                        SelectedOverrideNewPackageType = NewPt.Description;
                    }
                }
            }
        }

        /// <summary>
        /// Saves a discount or charge for a package type, service level and zone pair. The service
        /// level is matched on OldName, not on a display name. Once saved, no discount is selected.
        /// Returns false when either the package type or the service level is not found.
        /// </summary>
        public bool AddUpdatePackageRedirect()
        {
            RedirectPackage Pr;
            bool status = false;

            // Get the current package types, services and zones
            PackageType Pt = PackageTypes.Where(P => P.Description == SelectedDiscountPackageType).FirstOrDefault();
            // The service level is matched on OldName, so the picker has to hold OldName values.
            // LoadPackageRedirect writes OldName back.
            ServiceLevel Sl = ServiceLevels.Where(S => S.OldName == SelectedDiscountServiceLevelName).FirstOrDefault();
            Zone FromZ = null;
            // A blank zone name leaves the zone null. A name that matches no zone also gives null.
            // That includes the "All" resource string, which is handled after the null checks
            // below.
            if (Strings.IsNotNullOrWhiteSpace(SelectedFromZone) == true)
            {
                FromZ = RawZones.Where(Z => Z.Name == SelectedFromZone).FirstOrDefault();
            }
            Zone ToZ = null;
            if (Strings.IsNotNullOrWhiteSpace(SelectedToZone) == true)
            {
                ToZ = RawZones.Where(Z => Z.Name == SelectedToZone).FirstOrDefault();
            }

            // The discount type is stored as its position in DiscountTypes. For example, if
            // SelectedDiscountType equals DiscountTypes[2], OverrideId becomes 2. If no entry
            // matches, it stays 0, which is the first type.
            int DType = 0;

            for (int i = 0; i < DiscountTypes.Count; i++)
            {
                if (SelectedDiscountType == DiscountTypes[i])
                {
                    DType = i;
                    break;
                }
            }

            // Zones are not required. Only the package type and the service level must resolve.
            if ((Pt != null) && (Sl != null))
            {

                // The selected discount is edited in place. Its CompanyId, Id and zone ids are
                // kept unless they are set below.
                if (SelectedPackageRedirect != null)
                {
                    Logging.WriteLogLine("Updating package redirect");
                    // Ok we have a selected redirect package
                    Pr = SelectedPackageRedirect;
                    Pr.Charge = Value;
                    Pr.OverrideId = DType;
                    Pr.PackageTypeId = Pt.PackageTypeId;
                    Pr.ServiceLevelId = Sl.ServiceLevelId;
                }
                else
                {
                    Logging.WriteLogLine("Adding package redirect");
                    Pr = new RedirectPackage
                    {
                        CompanyId = SelectedCompanyInternalId,
                        Charge = Value,
                        OverrideId = DType,
                        PackageTypeId = Pt.PackageTypeId,
                        ServiceLevelId = Sl.ServiceLevelId
                    };
                }

                // Zone ids follow three cases: a matched zone stores its ZoneId, the "All"
                // resource string stores -1, and anything else leaves the existing id unchanged.
                if (FromZ != null)
                {
                    Pr.FromZoneId = FromZ.ZoneId;
                }
                else
                {
                    if (SelectedFromZone == FindStringResource("AccountsPricingDiscountsAll"))
                        Pr.FromZoneId = -1;
                }
                if(ToZ != null)
                {
                    Pr.ToZoneId = ToZ.ZoneId;
                }
                else 
                {
                    if (SelectedToZone == FindStringResource("AccountsPricingDiscountsAll"))
                        Pr.ToZoneId = -1;
                }

                Logging.WriteLogLine("DEBUG Adding/Updating PackageRedirect:\n" +
                                                "CompanyId: " + Pr.CompanyId + " " +
                                                "Charge: " + Pr.Charge + " " +
                                                "FromZoneId: " + Pr.FromZoneId + " " +
                                                "ToZoneId: " + Pr.ToZoneId + " " +
                                                "OverrideId: " + Pr.OverrideId + " " +
                                                "PackageTypeId: " + Pr.PackageTypeId + " " +
                                                "ServiceLevelId: " + Pr.ServiceLevelId + "\n");



                // As with overrides, the original is deleted by Id and the call blocks until the
                // delete finishes. The same object is then added again.
                if (SelectedPackageRedirect != null)
                {
                    Logging.WriteLogLine("Updating so deleting original");
                    Task.WaitAll(Task.Run(() =>
                    {
                        return Client.RequestDeletePackageRedirect(Pr.Id);
                    }));
                }

                // Now update on the server / db
                Task.WaitAll(Task.Run(() =>
                {
                    // The server is updated before the local lists here, and the call blocks until
                    // the add request has finished.
                    return Client.RequestAddUpdatePackageRedirect(Pr);
                }));

                // Now add to our local collections; a discount already listed keeps its place and
                // its display row is replaced
                int Index = AccountDiscounts.IndexOf(Pr);
                // AccountDiscounts and DisplayAccountDiscounts share indexes. A new discount is
                // appended to both lists. An edited discount has its display row rebuilt from the
                // updated object at the same index.
                DisplayAccountDiscount Dad = RedirectPackageToDisplayAccountDiscount(Pr);
                if (Index < 0)
                {
                    AccountDiscounts.Add(Pr);
                    DisplayAccountDiscounts.Add(Dad);
                }
                else
                    DisplayAccountDiscounts[Index] = Dad;

                // Clearing the selection means the next save creates a new discount unless a row
                // is loaded again.
                SelectedPackageRedirect = null;
                status = true;
            }

            return status;
        }

        public bool DoesPackageRedirectExist()
        {
            bool found = false;


            return found;
        }

        /// <summary>
        /// Deletes the discount at a list row. An index out of range does nothing.
        /// </summary>
        public void DeletePackageRedirect(int selectedIndex)
        {
            if (selectedIndex > -1 && AccountDiscounts.Count > selectedIndex)
            {
                RedirectPackage Pr = AccountDiscounts[selectedIndex];

                Logging.WriteLogLine("DEBUG Deleting PackageRedirect:\n" +
                                                "CompanyId: " + Pr.CompanyId + " " +
                                                "Charge: " + Pr.Charge + " " +
                                                "FromZoneId: " + Pr.FromZoneId + " " +
                                                "ToZoneId: " + Pr.ToZoneId + " " +
                                                "OverrideId: " + Pr.OverrideId + " " +
                                                "PackageTypeId: " + Pr.PackageTypeId + " " +
                                                "ServiceLevelId: " + Pr.ServiceLevelId + "\n");


                // The caller blocks until the delete request has completed and the discount has
                // been taken out of AccountDiscounts. The removal runs only after the await.
                Task.WaitAll(Task.Run(async () =>
                {
                    await Client.RequestDeletePackageRedirect(Pr.Id);
                    AccountDiscounts.Remove(Pr);
                }));
            }
        }

        /// <summary>
        /// Reverses AddUpdatePackageRedirect. It selects the discount at a list row and fills the
        /// pickers and Value from it, so the next save edits it.
        /// </summary>
        public void LoadPackageRedirect(int selectedIndex)
        {
            if (selectedIndex > -1)
            {
                if (AccountDiscounts.Count > selectedIndex)
                {
                    RedirectPackage Pr = AccountDiscounts[selectedIndex];

                    SelectedPackageRedirect = Pr;
                    PackageType Pt = PackageTypes.Where(P => P.PackageTypeId == Pr.PackageTypeId).FirstOrDefault();
                    ServiceLevel Sl = ServiceLevels.Where(S => S.ServiceLevelId == Pr.ServiceLevelId).FirstOrDefault();

                    int ChargeType = Pr.OverrideId;
                    Zone FromZ = RawZones.Where(Z => Z.ZoneId == Pr.FromZoneId).FirstOrDefault();
                    Zone ToZ = RawZones.Where(Z => Z.ZoneId == Pr.ToZoneId).FirstOrDefault();
                    decimal Charge = Pr.Charge;

                    // A missing service level or package type leaves its picker empty instead of
                    // throwing.
                    SelectedDiscountServiceLevelName = Sl?.OldName ?? string.Empty;
                    SelectedDiscountPackageType = Pt?.Description ?? string.Empty;
                    // OverrideId is used directly as an index into DiscountTypes. This is the
                    // reverse of the position lookup done when saving.
                    SelectedDiscountType = DiscountTypes[ChargeType];
                    // A zone id of -1 shows the "All" resource string. An id that matches no zone
                    // shows an empty string.
                    if (FromZ != null)
                        SelectedFromZone = FromZ.Name;
                    else
                        SelectedFromZone = Pr.FromZoneId == -1 ? FindStringResource("AccountsPricingDiscountsAll") : "";
                    if (ToZ != null)
                        SelectedToZone = ToZ.Name;
                    else
                        SelectedToZone = Pr.ToZoneId == -1 ? FindStringResource("AccountsPricingDiscountsAll") : "";
                    Value = Charge;
                }
            }
        }
        #endregion

        #region Charges

        /// <summary>
        /// Holds every charge wrapped as a DisplayCharge. It is replaced, not modified, by both
        /// loaders below.
        /// </summary>
        public ObservableCollection<DisplayCharge> RawCharges
        {
            get { return Get(() => RawCharges, new ObservableCollection<DisplayCharge>()); }
            set { Set(() => RawCharges, value); }
        }

        /// <summary>
        /// A flat list of the account default charges for all customers, in the order GetRawCharges
        /// builds them.
        /// </summary>
        public List<DisplayCharge> DefaultCharges
        {
            get { return Get(() => DefaultCharges, new List<DisplayCharge>()); }
            set { Set(() => DefaultCharges, value); }
        }


        /// <summary>
        /// Maps a customer code to that customer's default charges. An entry is written for a code
        /// only when a loader processes that customer.
        /// </summary>
        public Dictionary<string, List<DisplayCharge>> DictAccountIdDefaultCharges
        {
            get { return Get(() => DictAccountIdDefaultCharges, new Dictionary<string, List<DisplayCharge>>()); }
            set { Set(() => DictAccountIdDefaultCharges, value); }
        }

        /// <summary>
        /// Collapsed is passed as the value to use when nothing has been set.
        /// </summary>
        public Visibility EditDefaultChargeValueVisibility
        {
            get { return Get(() => EditDefaultChargeValueVisibility, Visibility.Collapsed); }
            set { Set(() => EditDefaultChargeValueVisibility, value); }
        }

        /// <summary>
        /// A charge counts as a surcharge when its ChargeId starts with SURCHARGE_PREFIX.
        /// </summary>
        private static bool IsSurcharge(Charge charge)
        {
            return charge.ChargeId.StartsWith(SURCHARGE_PREFIX);
        }

        /// <summary>
        /// populate the Raw and Default Charge lists
        /// </summary>
        public void GetRawCharges()
        {
            // In design mode nothing is loaded and the existing lists stay as they are.
            if (!IsInDesignMode)
            {
                try
                {
                    List<DisplayCharge> charges = new List<DisplayCharge> { };

                    Logging.WriteLogLine("Getting charges...");

                    foreach (var charge in GlobalDataModel.Charges)
                    {
                        DisplayCharge displayCharge = new DisplayCharge(charge);
                        charges.Add(displayCharge);
                    }

                    // RawCharges keeps the order of GlobalDataModel.Charges. The
                    // ObservableCollection constructor copies the list, so clearing and reusing
                    // the list below leaves RawCharges intact.
                    RawCharges = new ObservableCollection<DisplayCharge>(charges);

                    charges.Clear();


                    // Loops over every customer in DictCustomerNamesIds and keys the results by
                    // customer code, not by the dictionary key.
                    foreach (var customer in DictCustomerNamesIds.Keys)
                    {
                        string Id = DictCustomerNamesIds[customer].CustomerCode;
                        // Takes the customer's default charges sorted by SortIndex. A charge is
                        // kept only if its ChargeId starts with ACCOUNT_CHARGE_PREFIX, IsOverride
                        // is false and AccountId equals the customer code.
                        var defaultCharges = GlobalDataModel.DefaultCharges.OrderBy((c) => c.SortIndex).Where((c) => c.ChargeId.StartsWith(ACCOUNT_CHARGE_PREFIX) &&
                                                                                                    !c.IsOverride &&
                                                                                                    c.AccountId == Id).ToList();
                        List<DisplayCharge> accountDefaultCharges = new List<DisplayCharge> { };

                        if (defaultCharges.Count > 0)
                        {
                            foreach (var charge in defaultCharges)
                            {
                                DisplayCharge displayCharge = new DisplayCharge(charge);
                                accountDefaultCharges.Add(displayCharge);
                                charges.Add(displayCharge);
                            }
                        }
                        // A customer with no matching charges still gets an empty list, so lookups
                        // by that code find an entry.
                        DictAccountIdDefaultCharges[Id] = accountDefaultCharges;
                    }
                    // Each DisplayCharge object is shared between its per-customer list and this
                    // flat list.
                    DefaultCharges = new List<DisplayCharge>(charges); 
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown: " + E);

                    // The error box is raised through the dispatcher, so it can be shown when the
                    // method runs off the UI thread.
                    Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show("Error fetching Charges\n" + E, "Error", MessageBoxButton.OK);
                    });
                }
            }
        }

        /// <summary>
        /// populates both the Default Charge and Raw Charge lists...
        /// ...mapping, taking overrides into account
        /// </summary>
        public void GetRawCharges_FromTerrysBranch()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    // Starts from the charge list fetched with an empty code. The selected
                    // account's charges are then swapped in over entries that have the same id.
                    List<Charge> allCharges = GetAccountCharges("");
                    int count = allCharges.Count;

                    string name = SelectedAccountName.Trim();
                    string customerCode = "";

                    // If the account name is blank or not in DictCustomerNamesIds, no account
                    // charges are merged and customerCode stays empty.
                    if (name != "" && DictCustomerNamesIds.TryGetValue(name, out CustomerCodeCompanyName ccn))
                    {
                        customerCode = ccn.CustomerCode;

                        List<Charge> accountCharges = GetAccountCharges(customerCode);

                        foreach (Charge accountCharge in accountCharges)
                        {
                            string accountChargeId = accountCharge.ChargeId;

                            // The account charge's id is cut to the text after its last
                            // underscore, and the charge object itself is changed. For example,
                            // "abc_def" becomes "def". An id with no underscore is kept as it is.
                            int pos = accountChargeId.LastIndexOf('_');

                            if (pos >= 0)
                            {
                                accountChargeId = accountChargeId.Substring(pos + 1);
                                accountCharge.ChargeId = accountChargeId;
                            }

                            // Replaces only the first general charge with that id. An account
                            // charge whose id matches none of them is dropped. The size of the
                            // list does not change, so count stays valid.
                            for (int i = 0; i < count; i++)
                            {
                                Charge c = allCharges[i];
                                if (c.ChargeId == accountChargeId)
                                {
                                    allCharges[i] = accountCharge;
                                    break;
                                }
                            }
                        }

                    }

                    // Sorting happens after the merge, so account charges are placed by their own
                    // SortIndex.
                    allCharges = allCharges.OrderBy(C => C.SortIndex).ToList();

                    // populate account/customer default charges dictionary
                    if (customerCode != "")
                    {
                        // Only the selected customer's entry is replaced, with every merged charge
                        // and not just the account-specific ones. Entries for other customers are
                        // left alone.
                        DictAccountIdDefaultCharges[customerCode] = new List<DisplayCharge>(allCharges.Select(C => new DisplayCharge(C)));
                    }

                    // populate raw charges
                    RawCharges = new ObservableCollection<DisplayCharge>(allCharges.Select(C => new DisplayCharge(C)));
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown: " + E);

                    Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show("Error fetching Charges\n" + E, "Error", MessageBoxButton.OK);
                    });
                }
            }
        }
        /// <summary>
        /// Awaits DoUpdateDefaultCharges with true as its argument.
        /// </summary>
        public async Task Execute_UpdateDefaultCharges()
        {
            await DoUpdateDefaultCharges(true);
        }
        #endregion
    }
}
