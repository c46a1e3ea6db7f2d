/*
 * Prices trips for trip entry. PriceTrip rebuilds a TripEntryModel's trip charges and totals from
 * a dictionary that maps selected charge ids to entered text. It sorts the charges by kind, swaps
 * generic charges for the selected account's own versions, and prices each one. It then adds fuel
 * surcharges, computed on the delivery charges plus eligible charges, and finally taxes.
 * RePriceTrip rates a stored Trip's packages again through GetRateForTripPackage, which reads the
 * rate matrix after applying account package overrides and redirects that are fetched remotely per
 * company. The private helpers read the static Model and DefaultCharges fields, which PriceTrip
 * sets, so they price against whichever model was priced last.
 */
using CommandViewModel;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using ViewModels.ChargesWizard;
using ViewModels.RateWizard;
using Utils;
using Utils.Windows;

namespace ViewModels.Trips.TripEntry
{
    /// <summary>
    /// Every member is static, so the cached company, override and redirect lists, Model and
    /// DefaultCharges are shared by every caller of this helper.
    /// </summary>
    public static class PriceTripHelper
    {
        /// <summary>
        /// Compared with RedirectPackage.OverrideId in GetRateForTripPackage. With this value the
        /// redirect's Charge becomes the package rate outright, and the rate matrix is not
        /// consulted.
        /// </summary>
        public static readonly int ACCOUNT_DISCOUNT_OVERRIDE = 0;
        /// <summary>
        /// With this value the matrix rate is reduced by the redirect's Charge as a fraction. For
        /// example, a Charge of 0.1 turns a rate of 20 into 20 × (1 − 0.1) = 18.
        /// </summary>
        public static readonly int ACCOUNT_DISCOUNT_PERCENTAGE = 1;

        /// <summary>
        /// Values of Charge.DisplayType, compared after a cast to int. CalculateCharge uses them to
        /// decide how the entered text turns into a quantity and a value.
        /// </summary>
        private const int ShowListOrToggleChargeDisplayType = 0;
        private const int ShowAlwaysChargeDisplayType = 1;
        private const int ShowAsNegativeTextboxChargeDisplayType = 2;
        private const int ShowAsTextboxChargeDisplayType = 3;
        private const int ShowAlwaysReadOnlyChargeDisplayType = 4;

        /// <summary>
        /// Values of Charge.ChargeType, compared after a cast to int in GetResult. The type picks
        /// how a charge's Value is combined with the entered number or the delivery charges.
        /// </summary>
        private const int ChargeChargeType = 0;
        /// <summary>
        /// Charges of this type are priced as Value × TotalDeliveryCharges. Fuel surcharges of this
        /// type are priced as Value × the base passed in.
        /// </summary>
        private const int ChargeCharge = 1;
        private const int TaxChargeType = 2;
        private const int PackageChargeType = 3;

        /// <summary>
        /// Cached result of the remote company lookup by customer code. It is fetched again only
        /// when the account differs from its CompanyNumber.
        /// </summary>
        private static PrimaryCompany Company = null;
        /// <summary>
        /// Set at the start of PriceTrip and read by GetResult, CalculateCharge, GetChargesByType,
        /// FindDefaultChargeForCharge and the fuel surcharge and tax steps. While it is null,
        /// GetResult returns 0 and CalculateCharge returns a charge with only its id set.
        /// </summary>
        private static TripEntryModel Model;
        /// <summary>
        /// Overwritten by each fetch in GetOverridesAndRedirects(long) and set to null when the
        /// cached company changes. Callers receive copies in new lists, not these references.
        /// </summary>
        private static List<OverridePackage> PackageOverrides;
        private static List<RedirectPackage> PackageRedirects;
        /// <summary>
        /// The selected account's default charges, loaded at the start of each PriceTrip run.
        /// FindDefaultChargeForCharge searches this list.
        /// </summary>
        private static List<Charge> DefaultCharges;

        /// <summary>
        /// Looks up an application resource by key. TryFindResource gives null for a missing key,
        /// so the result is null then. A resource that is not a string makes the cast throw.
        /// </summary>
        public static string FindStringResource(string name)
        {
#pragma warning disable IDE0051
            return (string)System.Windows.Application.Current.TryFindResource(name);
#pragma warning restore IDE0051
        }

        /// <summary>
        /// The caller's dict is modified in place: always-applied charges are added to it, and
        /// generic ids are re-keyed to account-specific ids. Each run clears Model.TripCharges and
        /// recomputes every total from Model.TotalDeliveryCharges, so repeated calls do not
        /// accumulate.
        /// </summary>
        public static void PriceTrip(TripEntryModel model, Dictionary<string, string> dict)
        {
            // The model is stored statically before any helper runs, because the helpers read
            // Model instead of taking it as a parameter.
            Model = model;
            Model.TripCharges.Clear();
            Model.TotalPayroll = Model.TotalBeforeTax = Model.TotalTaxes = Model.TotalDiscount =
                Model.TotalFuelSurcharges = Model.TotalCharges = 0;
            // TotalBeforeTax and TotalTotal start at the delivery charges, so the charges, fuel
            // surcharges and taxes added below build on top of them. The zero set for
            // TotalBeforeTax on the line above is replaced here.
            Model.TotalBeforeTax = Model.TotalTotal = Model.TotalDeliveryCharges;

            // Loaded before the pricing loop, because FindDefaultChargeForCharge searches this
            // list for each charge.
            DefaultCharges = Model.GetDefaultChargesForAccount(Model.SelectedAccount);
            foreach (Charge c in Model.Charges)
            {
                // Always-applied charges are added with an empty value, and a value the caller
                // already entered is kept. Override charges are never added here. In
                // CalculateCharge an empty value fails to parse, so only the ShowAlways display
                // type then yields a value, namely the charge's Value.
                if (c.AlwaysApplied && !c.IsOverride && !dict.ContainsKey(c.ChargeId))
                    dict.Add(c.ChargeId, string.Empty);
            }

            // With an empty dict, TripCharges stays empty and the totals stay as set above.
            if (dict.Count > 0)
            {
                var (taxes, include, fscs, chargecs, payrollcs, otherCs) = GetChargesByType(dict);
                
                if(otherCs.Count > 0)
                {
                    for (int i = 0; i < otherCs.Count; i++)
                    {
                        Charge c = otherCs[i];

                        // When the account has its own version of this charge, that version is
                        // priced instead. For example, for account A12, an entry "XYZ" → "3"
                        // becomes prefix+"A12_XYZ" → "3", and c becomes the account charge.
                        Charge defc = FindDefaultChargeForCharge(c);
                        if(defc != null)
                        {
                            // Reduces c's id to its generic id. A generic id comes back unchanged,
                            // and an account-specific id such as prefix+"A12_XYZ" gives "XYZ". The
                            // generic entry is removed so that it is not priced a second time.
                            string chargeId = GetChargeIdFromDefaultTripCharge(c.ChargeId, Model.SelectedAccount);
                            string entered = string.Empty;
                            if (dict.ContainsKey(chargeId))
                            {
                                entered = dict[chargeId];
                                dict.Remove(chargeId);
                            }
                            c = defc;
                            // If the account-specific id is already in the dict, its own value is
                            // kept and the value moved from the generic entry is dropped.
                            if(!dict.ContainsKey(c.ChargeId))
                            {
                                dict.Add(c.ChargeId, entered);
                            }
                        }

                        // Text charges only carry their text and never add to any total.
                        if(!c.IsText)
                        {
                            // An account charge added above carries the value entered for the
                            // generic charge. An empty value takes CalculateCharge's non-numeric path.
                            TripCharge tc = CalculateCharge(c, dict[c.ChargeId], null);
                            Model.TripCharges.Add(tc);
                            // Each priced charge raises TotalCharges, TotalBeforeTax and
                            // TotalTotal by the same amount.
                            Model.TotalCharges += tc.Value;
                            Model.TotalBeforeTax += tc.Value;
                            Model.TotalTotal += tc.Value;
                        }
                        else
                        {
                            TripCharge tc = new TripCharge
                            {
                                ChargeId = c.ChargeId,
                                Text = dict[c.ChargeId],
                            };
                            Model.TripCharges.Add(tc);
                        }
                    }
                }

                // Runs after the loop because fuel surcharges read the values that the loop stored
                // in Model.TripCharges. chargecs, the charges not excluded from fuel surcharges,
                // is passed as the base list.
                if (fscs.Count > 0)
                    CalclulateFuelSurcharges(fscs, chargecs, dict);
                // Runs last, so the fuel surcharge TripCharges already exist when taxable charges
                // are looked up. CalculateTaxes is the only step that sets TotalPayroll, so when
                // no tax is selected TotalPayroll stays 0.
                if (taxes.Count > 0)
                    CalculateTaxes(taxes, include);
            }
        }

        /// <summary>
        /// Mutates and returns the same Trip, and a null trip is returned as null. Package values
        /// come from the rate lookup. Existing trip charge values are only summed into the totals,
        /// not recalculated.
        /// </summary>
        public static Trip RePriceTrip(Trip trip,
            List<PackageType> packageTypeObjects,
            List<ServiceLevel> completeServiceLevels,
            List<Zone> zoneObjects,
            List<RateMatrixItem> rateMatrixItems,
            List<Charge> allCharges,
            List<Charge> surchargeCharges)
        {
            if (trip != null)
            {
                Logging.WriteLogLine($"Before repricing trip:\n" +
                                     $"\ttrip.DeliveryAmount: {trip.DeliveryAmount} " +
                                     $"trip.TotalFixedAmount {trip.TotalFixedAmount} " +
                                     $"trip.TotalPayrollAmount {trip.TotalPayrollAmount}  " +
                                     $"trip.TotalTaxAmount {trip.TotalTaxAmount} " +
                                     $"trip.TotalAmount {trip.TotalAmount}\n");
                // All totals are reset first, so the sums below never include the previous
                // amounts.
                trip.DeliveryAmount = trip.TotalFixedAmount = trip.TotalPayrollAmount = trip.TotalTaxAmount = trip.TotalAmount = 0;

                // A trip with no packages keeps DeliveryAmount at 0, and its totals come only from
                // its charges.
                if (trip.Packages?.Count > 0)
                {
                    decimal deliveryAmount = 0;

                    for (int i = 0; i < trip.Packages.Count; i++)
                    {
                        // Uses the trip's account, zones and service level. If any lookup fails,
                        // the rate is 0.
                        decimal rate = GetRateForTripPackage(trip.AccountId,
                            trip.Packages[i],
                            trip.PickupZone,
                            trip.DeliveryZone,
                            trip.ServiceLevel,
                            packageTypeObjects,
                            completeServiceLevels,
                            zoneObjects,
                            rateMatrixItems,
                            surchargeCharges);
                        // Each package's stored Value is overwritten with the new rate.
                        trip.Packages[i].Value = rate;
                        deliveryAmount += rate;
                    }

                    // The delivery amount seeds the fixed, payroll and total amounts. Charges are
                    // added to them below.
                    trip.DeliveryAmount = deliveryAmount;
                    trip.TotalFixedAmount = deliveryAmount;
                    trip.TotalPayrollAmount = deliveryAmount;
                    trip.TotalAmount = deliveryAmount;
                }

                if (trip.TripCharges?.Count > 0)
                {
                    for (int i = 0; i < trip.TripCharges.Count; i++)
                    {
                        // Only positive charge values count, so zero and negative charges change
                        // no total.
                        if(trip.TripCharges[i].Value > 0)
                        {
                            decimal value = trip.TripCharges[i].Value;
                            // A charge whose id matches a tax in allCharges adds to the tax and
                            // grand totals only.
                            if(allCharges.Where(C => C.ChargeId == trip.TripCharges[i].ChargeId && C.IsTax).Any())
                            {
                                trip.TotalTaxAmount += value;
                                trip.TotalAmount += value;
                            }
                            else
                            {
                                // Fuel surcharges add only to TotalAmount. Other charges,
                                // including ids not found in allCharges, also add to the fixed and
                                // payroll amounts. For example, delivery 50, a charge of 10, a
                                // fuel surcharge of 5 and a tax of 3 give Fixed 60, Payroll 60,
                                // Tax 3 and Total 68.
                                if(!allCharges.Where(C => C.ChargeId == trip.TripCharges[i].ChargeId && C.IsFuelSurcharge).Any())
                                {
                                    trip.TotalFixedAmount += value;
                                    trip.TotalPayrollAmount += value;
                                }
                                trip.TotalAmount += value;
                            }
                        }
                    }
                }

                Logging.WriteLogLine($"Repriced trip:\n" +
                                     $"\ttrip.DeliveryAmount: {trip.DeliveryAmount} " +
                                     $"trip.TotalFixedAmount {trip.TotalFixedAmount} " +
                                     $"trip.TotalPayrollAmount {trip.TotalPayrollAmount} " +
                                     $"trip.TotalTaxAmount {trip.TotalTaxAmount} " +
                                     $"trip.TotalAmount {trip.TotalAmount}\n");
            }

            return trip;
        }

        /// <summary>
        /// Builds the account-specific id as prefix + accountId + "_" + chargeId, so account "A12"
        /// and charge "XYZ" give prefix+"A12_XYZ". GetChargeIdFromDefaultTripCharge reverses this.
        /// </summary>
        public static string MakeDefaultChargeId(string accountId, string chargeId)
        {
            // Pelrimex already containing the account prefix are returned unchanged. This keeps
            // the call idempotent, so repeated calls never double the prefix.
            return !chargeId.Contains(Globals.DataContext.MainDataContext.ACCOUNT_CHARGE_PREFIX) ? Globals.DataContext.MainDataContext.ACCOUNT_CHARGE_PREFIX + accountId + "_" + chargeId : chargeId;
        }

        /// <summary>
        /// Depends on Model and DefaultCharges from the current PriceTrip run. Returns null when
        /// the account has no default charges or none has the derived id. An id that already
        /// carries the account prefix is looked up as it is.
        /// </summary>
        private static Charge FindDefaultChargeForCharge(Charge charge)
        {
                Charge ret = null;
                if (DefaultCharges?.Count > 0)
                {
                    string ChargeId = MakeDefaultChargeId(Model?.SelectedAccount, charge.ChargeId);
                    if (charge.ChargeId.Contains(Globals.DataContext.MainDataContext.ACCOUNT_CHARGE_PREFIX))
                    {
                        ChargeId = charge.ChargeId;
                    }
                    ret = DefaultCharges.Where(C => C.ChargeId == ChargeId).FirstOrDefault();
                }
                return ret;
        }

        /// <summary>
        /// A Min or Max of zero or less disables that bound. For example, with Min 5, a result of 3
        /// becomes 5, and with Max 10, a result of 12 becomes 10. Min is applied first, so if Min
        /// exceeds Max the result ends at Max.
        /// </summary>
        public static decimal CheckMinMax(Charge charge, decimal result)
        {
            if(charge.Min > 0 && result < charge.Min)
            {
                Logging.WriteLogLine("Result " + result.ToString() + " is less than charge.Min: " + charge.Min.ToString() + " setting to Min");
                result = charge.Min;
            }
            if(charge.Max > 0 && result > charge.Max)
            {
                Logging.WriteLogLine("Result " + result.ToString() + " is greater than charge.Max: " + charge.Max.ToString() + " setting to Max");
                result = charge.Max;
            }
            return result;
        }

        private static Charge FindApplicableOverride(Charge charge, TripPackage tp)
        {
            Charge ret = null;

            string pmlabel = FindStringResource("ChargesWizardOverridesTabLabelPackageMarker");
            string sllabel = FindStringResource("ChargesWizardOverridesTabLabelServiceMarker");


            string cid = charge.ChargeId + "_override";

            Charge over = Model?.Charges.Where(C => C.IsOverride && C.ChargeId.StartsWith(cid)).FirstOrDefault();
            if(over != null)
            {
                bool pm = over.Label.Contains(pmlabel);
                bool sl = over.Label.Contains(sllabel);

                if (pm)
                {
                    string[] pairs = Regex.Split(over.Label, pmlabel);
                    if(pairs.Length == 2)
                    {
                        string value = pairs[1].Trim();
                        if(tp.PackageType == value)
                        {
                            ret = over;
                        }
                    }
                }
                else if (sl)
                {
                    string[] pairs = Regex.Split(over.Label, sllabel);
                    if (pairs.Length == 2)
                    {
                        string value = pairs[1].Trim();
                        if (Model?.ServiceLevel == value)
                        {
                            ret = over;
                        }
                    }
                }
            }

            return ret;
        }

        private static Dictionary<string, string> CheckForOverrides(Dictionary<string, string> dict)
        {
            Dictionary<string, string> overrides = new Dictionary<string, string>();

            foreach (string chargeId in dict.Keys)
            {
                Charge overr = Model?.Charges.Where(C => C.IsOverride && C.ChargeId.Contains(chargeId)).FirstOrDefault();
                if (overr != null)
                {

                }
            }

            return overrides;
        }

        private static TripCharge CalculateCharge_V1(Charge charge, string fromTextBox, List<Charge> include)
        {
            TripCharge tc = new TripCharge
            {
                ChargeId = charge.ChargeId
            };
            if (charge != null && Model != null)
            {
                if (charge.IsText)
                {
                    tc.Text = fromTextBox;
                    Model.TripCharges.Add(tc);
                }
                else
                {
                    switch ((int)charge.DisplayType)
                    {
                        //ShowListOrToggle
                        case ShowListOrToggleChargeDisplayType:
                            {
                                tc.Value = GetResult(charge, 0);
                            }
                            break;
                        //ShowAlways
                        case ShowAlwaysChargeDisplayType:
                            {
                                tc.Value = GetResult(charge, decimal.MinValue);
                            }
                            break;
                        //ShowAsNegativeTextbox
                        case ShowAsNegativeTextboxChargeDisplayType:
                            {
                                bool tryParse = decimal.TryParse(fromTextBox, out decimal afterChange);
                                tc.Value = tryParse ? GetResult(charge, afterChange) : 0;
                            }
                            break;
                        // ShowAsTextBox
                        case ShowAsTextboxChargeDisplayType:
                            {
                                bool tryParse = decimal.TryParse(fromTextBox, out decimal afterChange);
                                tc.Value = tryParse ? GetResult(charge, afterChange) : 0;
                            }
                            break;
                        //ShowAlwaysReadOnly
                        case ShowAlwaysReadOnlyChargeDisplayType:
                            tc.Value = charge.Value;
                            break;
                        default:
                            Logging.WriteLogLine("Found unrecognised DisplayType: " + charge.DisplayType.ToString() + " in charge: " + charge.ChargeId);
                            break;
                    }
                }
            }

            return tc;
        }

        /// <summary>
        /// Returns a TripCharge whose Quantity and Value depend on whether the entered text parses
        /// as a decimal and on the charge's DisplayType. The include argument is not read.
        /// </summary>
        private static TripCharge CalculateCharge(Charge charge, string fromTextBox, List<Charge> include)
        {
            TripCharge tc = new TripCharge
            {
                ChargeId = charge.ChargeId
            };
            if (charge != null && Model != null)
            {
                // A text charge with non-blank text keeps the text and is added to
                // Model.TripCharges here as well as being returned. A text charge with blank text
                // goes on to the numeric path.
                if (charge.IsText && Strings.IsNotNullOrWhiteSpace(fromTextBox))
                {
                    tc.Text = fromTextBox;
                    Model.TripCharges.Add(tc);
                }
                else
                {
                    // Parsing decides which branch runs: a number is priced by DisplayType, while
                    // empty or non-numeric text uses the fallback branch further down.
                    bool tryParse = decimal.TryParse(fromTextBox, out decimal afterChange);
                    if (tryParse)
                    {
                        switch ((int)charge.DisplayType)
                        {
                            //ShowListOrToggle
                            case ShowListOrToggleChargeDisplayType:
                                {
                                    // The toggle passes a field of 0 to GetResult. A non-formula
                                    // ChargeChargeType or PackageChargeType charge then gives 0,
                                    // because the field or Value × 0 is used. A ChargeCharge-type
                                    // charge gives Value × TotalDeliveryCharges.
                                    tc.Quantity = 1;
                                    tc.Value = GetResult(charge, 0);
                                }
                                break;
                            //ShowAlways
                            case ShowAlwaysChargeDisplayType:
                                {
                                    tc.Quantity = 1;
                                    // decimal.MinValue means "no entered number", so
                                    // ChargeChargeType and PackageChargeType charges take their
                                    // own Value. GetResult skips Min/Max for this field.
                                    tc.Value = GetResult(charge, decimal.MinValue);
                                }
                                break;
                            //ShowAsNegativeTextbox
                            case ShowAsNegativeTextboxChargeDisplayType:
                                {
                                    tc.Quantity = 1;
                                    // The entered number is the field, and the quantity stays 1. A
                                    // negative or zero entry skips the Min/Max clamp in GetResult.
                                    tc.Value = GetResult(charge, afterChange);
                                }
                                break;
                            // ShowAsTextBox
                            case ShowAsTextboxChargeDisplayType:
                                {
                                    // The entered number is both the quantity and the field. For
                                    // example, a multiplier charge with Value 2.5 and an entry of
                                    // 4 gives Quantity 4 and Value 10, then clamped by Min/Max.
                                    tc.Quantity = afterChange;
                                    tc.Value = GetResult(charge, afterChange);
                                }
                                break;
                            //ShowAlwaysReadOnly
                            case ShowAlwaysReadOnlyChargeDisplayType:
                                // Read-only charges always take their configured Value, and
                                // Quantity is left unset.
                                tc.Value = charge.Value;
                                break;
                            default:
                                // An unrecognised display type leaves Value at 0 after logging.
                                Logging.WriteLogLine("Found unrecognised DisplayType: " + charge.DisplayType.ToString() + " in charge: " + charge.ChargeId);
                                break;
                        }
                    }
                    else
                    {
                        // Fallback for empty or non-numeric text. Only the toggle and ShowAlways
                        // display types produce a value here. Every other display type yields
                        // Value 0.
                        decimal minValue = decimal.MinValue;

                        if ((int)charge.DisplayType == ShowListOrToggleChargeDisplayType)
                        {
                            // A toggle with non-blank text counts as selected and is priced with
                            // no field, so its own Value is used for ChargeChargeType and
                            // PackageChargeType. Blank text leaves Value 0.
                            if (fromTextBox != null && fromTextBox.Trim() != string.Empty)
                            {
                                tc.Quantity = 1;
                                tc.Value = GetResult(charge, minValue);
                            }
                        }
                        else if ((int)charge.DisplayType == ShowAlwaysChargeDisplayType)
                        {
                            // ShowAlways takes the charge's Value whatever the text holds,
                            // including the empty value given to always-applied charges.
                            tc.Quantity = 1;
                            tc.Value = charge.Value;
                        }
                    }
                }
            }

            return tc;
        }

        /// <summary>
        /// Returns, in order, taxes, tax-included charges, fuel surcharges, the fuel-surcharge base
        /// charges, payroll charges and the charges to price, all drawn from Model.Charges. A
        /// charge counts as selected when the dict holds its id. When Model is null, all six lists
        /// are empty.
        /// </summary>
        private static (List<Charge>, List<Charge>, List<Charge>, List<Charge>, List<Charge>, List<Charge>) GetChargesByType(Dictionary<string, string> dict)
        {
            List<Charge> taxes = new List<Charge>();
            List<Charge> include = new List<Charge>();
            List<Charge> fscs = new List<Charge>();
            List<Charge> payrollcs = new List<Charge>();
            List<Charge> chargecs = new List<Charge>();
            List<Charge> otherCs = new List<Charge>();

            if (Model != null)
            {
                // Selected taxes, which CalculateTaxes applies.
                taxes = Model?.Charges.Where(C => dict.ContainsKey(C.ChargeId) && C.IsTax).ToList();
                // Charges that taxes apply to: non-tax charges not excluded from taxes. A charge
                // is included when it is selected under its own id or under the selected account's
                // id for it.
                foreach (Charge c in Model.Charges)
                {
                    if (dict.ContainsKey(c.ChargeId) && !c.IsTax && !c.ExcludeFromTaxes)
                    {
                        include.Add(c);
                    }
                    else
                    {
                        // Catches a generic charge whose account-specific version was selected.
                        // CalculateTaxes then finds its value through the same account-specific
                        // id.
                        string id = MakeDefaultChargeId(Model.SelectedAccount, c.ChargeId);
                        if (dict.ContainsKey(id) && !c.IsTax && !c.ExcludeFromTaxes)
                        {
                            include.Add(c);
                        }
                    }
                }
                // Fuel surcharges selected in the dict.
                fscs = Model?.Charges.Where(C => dict.ContainsKey(C.ChargeId) && C.IsFuelSurcharge).ToList();
                // The base for fuel surcharges: selected charges that are neither fuel surcharges
                // nor taxes and are not excluded from fuel surcharges.
                chargecs = Model?.Charges.Where(C => dict.ContainsKey(C.ChargeId) && !C.IsFuelSurcharge && !C.IsTax && !C.ExcludeFromFuelSurcharge).ToList();
                payrollcs = Model?.Charges.Where(C => dict.ContainsKey(C.ChargeId) && !C.IsTax && !C.ExcludeFromPayroll).ToList();
                // The charges PriceTrip prices one by one. Taxes and fuel surcharges are left out
                // because they are computed afterwards.
                otherCs = Model?.Charges.Where(C => dict.ContainsKey(C.ChargeId) && !C.IsTax && !C.IsFuelSurcharge).ToList();

                // Each default charge of the selected account that is selected in the dictionary,
                // under its own or its generic id, is appended to or replaces entries in otherCs.
                List<Charge> defCs = Model?.GetDefaultChargesForAccount(Model?.SelectedAccount).Where(C => !C.IsTax && !C.IsFuelSurcharge && (dict.ContainsKey(C.ChargeId) || dict.ContainsKey(GetChargeIdFromDefaultTripCharge(C.ChargeId, Model?.SelectedAccount)))).ToList();
                if (defCs.Count > 0 )
                {
                    foreach (Charge c in defCs)
                    {
                        // The generic id this account charge replaces. For example,
                        // prefix+"A12_XYZ" gives "XYZ" for account A12.
                        string defChargeId = GetChargeIdFromDefaultTripCharge(c.ChargeId, Model?.SelectedAccount);
                        Charge tempc = otherCs.Where(C => C.ChargeId == defChargeId).FirstOrDefault();
                        if(tempc != null)
                        {
                            Logging.WriteLogLine("Replacing charge " + defChargeId + " with " + c.ChargeId);
                            // The generic charge is removed before the account charge is added, so
                            // that only one of the pair is priced.
                            otherCs.Remove(tempc);
                            otherCs.Add(c);
                        }
                        else
                        {
                            otherCs.Add(c);
                        }
                    }
                }
            }

            return (taxes, include, fscs, chargecs, payrollcs, otherCs);
        }

        public static string GetChargeIdFromDefaultTripCharge(string chargeId, string accountId)
        {
            // With a null account id the id is only trimmed.
            string ret = chargeId.Trim();
            if (accountId != null)
            {
                // The charge id is split on the account id. The text after it, minus the first
                // character, is the base id. For example, with account "A12", "<prefix>A12_XYZ"
                // gives "XYZ". Pelrimex that do not split into exactly two parts are returned
                // trimmed and unchanged.
                string[] pairs = chargeId.Split(new string[] { accountId.Trim() }, StringSplitOptions.RemoveEmptyEntries);
                if (pairs.Length == 2)
                {
                    ret = pairs[1].Substring(1);
                }
            }

            return ret;
        }

        private static (List<Charge>, List<Charge>, List<Charge>, List<Charge>) GetChargesByType_V1(Dictionary<string, string> dict)
        {
            List<Charge> taxes = Model?.Charges.Where(C => dict.ContainsKey(C.ChargeId) && C.IsTax).ToList();
            List<Charge> fscs = Model?.Charges.Where(C => dict.ContainsKey(C.ChargeId) && C.IsFuelSurcharge).ToList();
            List<Charge> include = Model?.Charges.Where(C => dict.ContainsKey(C.ChargeId) && C.ExcludeFromTaxes).ToList();
            List<Charge> excludes = Model?.Charges.Where(C => dict.ContainsKey(C.ChargeId) && C.ExcludeFromFuelSurcharge).ToList();

            return (taxes, fscs, include, excludes);
        }

        /// <summary>
        /// Turns a charge and a field into an amount according to ChargeType. decimal.MinValue as
        /// the field means that no number was entered. Returns 0 when Model is null or the type is
        /// not recognised.
        /// </summary>
        private static decimal GetResult(Charge charge, decimal field)
        {
            decimal ret = 0;
            if (Model != null)
            {
                switch ((int)charge.ChargeType)
                {
                    case ChargeChargeType:
                        {
                            if (!charge.IsFormula)
                            {
                                // A non-multiplier charge returns the field itself. A multiplier
                                // scales its Value by the field; for example, 1.5 × 4 = 6. With no
                                // field input (decimal.MinValue) the charge's Value is used.
                                ret = field == decimal.MinValue ? charge.Value : !charge.IsMultiplier ? field : charge.Value * field;
                            }
                            else
                                ret = EvaluateChargeFormulaHelper.EvaluateFullFormula(charge.Formula, Model.TotalPieces, Model.TotalWeight, field);
                        }
                        break;
                    // For example, a non-tax charge with Value 0.15 and delivery charges of 200
                    // gives 30. A fuel surcharge with Value 0.1 and a field of 120 gives 12. A
                    // fuel surcharge with no field, and a tax, give 0.
                    case ChargeCharge:
                        {
                            if (!charge.IsTax && !charge.IsFuelSurcharge)
                                ret = charge.Value * Model.TotalDeliveryCharges;
                            else if (charge.IsFuelSurcharge && field > decimal.MinValue)
                                ret = charge.Value * field;
                        }
                        break;
                    // Taxes yield 0 here. CalculateTaxes computes them from the delivery charges
                    // and the included charges.
                    case TaxChargeType:
                        break;
                    // Priced exactly as ChargeChargeType: the field, Value × field, Value, or the
                    // formula result.
                    case PackageChargeType:
                        {
                            if (!charge.IsFormula)
                            {
                                ret = field == decimal.MinValue ? charge.Value : !charge.IsMultiplier ? field : charge.Value * field;
                            }
                            else
                                ret = EvaluateChargeFormulaHelper.EvaluateFullFormula(charge.Formula, Model.TotalPieces, Model.TotalWeight, field);
                        }
                        break;
                    default:
                        Logging.WriteLogLine("ERROR No match for " + charge.ChargeType.ToString() + " in charge: " + charge.ChargeId);
                        break;
                }
                // Min/Max is applied only for a positive field, so results from 0, negative
                // entries or decimal.MinValue are returned unclamped.
                if(field > 0)
                {
                    ret = CheckMinMax(charge, ret);
                }
            }
            return ret;
        }

        /// <summary>
        /// Each fuel surcharge is priced on its own base, made of the delivery charges plus the
        /// values already stored in Model.TripCharges for the base charges. Each one adds a
        /// TripCharge. The dict is not read.
        /// </summary>
        private static void CalclulateFuelSurcharges(List<Charge> fscs, List<Charge> include, Dictionary<string, string> dict)
        {
            if (Model != null)
            {
                decimal totalFuelSurcharges = 0;

                if (fscs?.Count > 0)
                {
                    foreach (Charge c in fscs)
                    {
                        // The base restarts from the delivery charges for each fuel surcharge. The
                        // base charges exclude fuel surcharges, so one fuel surcharge never enters
                        // another's base.
                        decimal tripTotal = Model.TotalDeliveryCharges;

                        foreach (Charge inc in include)
                        {
                            // A charge may have been priced under its generic id or under the
                            // account-specific id, so both are tried. A base charge with no
                            // TripCharge adds nothing.
                            TripCharge tc = Model.TripCharges.Where(T => T.ChargeId == inc.ChargeId).FirstOrDefault();
                            if (tc == null)
                            {
                                string id = MakeDefaultChargeId(Model.SelectedAccount, inc.ChargeId);
                                tc = Model.TripCharges.Where(T => T.ChargeId == id).FirstOrDefault();
                            }
                            if (tc != null)
                            {
                                // For example, delivery 100 and base charges of 15 and 5 give a
                                // base of 120. A ChargeCharge-type surcharge with Value 0.1 then
                                // yields 12.
                                tripTotal += tc.Value;
                            }
                        }

                        decimal value = GetResult(c, tripTotal);

                        totalFuelSurcharges += value;

                        TripCharge tc2 = new TripCharge
                        {
                            ChargeId = c.ChargeId,
                            Value = value,
                        };
                        Model.TripCharges.Add(tc2);
                    }
                }

                // TotalFuelSurcharges is replaced, while TotalBeforeTax and TotalTotal grow by the
                // same sum. With no fuel surcharges the sum is 0.
                Model.TotalFuelSurcharges = totalFuelSurcharges;
                Model.TotalBeforeTax += totalFuelSurcharges;
                Model.TotalTotal += totalFuelSurcharges;
            }
        }

        private static void CalclulateFuelSurcharges_V1(List<Charge> fscs, List<Charge> include, Dictionary<string, string> dict)
        {
            if (Model != null)
            {
                decimal totalFuelSurcharges = 0;

                if (fscs?.Count > 0)
                {
                    totalFuelSurcharges = Model.TotalDeliveryCharges;
                    foreach (Charge c in fscs)
                    {
                        foreach (string key in dict.Keys)
                        {
                            Charge tempCharge = include.Where(C => C.ChargeId == key).FirstOrDefault();
                            if (tempCharge != null)
                            {
                                Charge c2 = Model.Charges.Where(C => C.ChargeId == key).FirstOrDefault();

                                decimal value = 0;
                                var tryParse = decimal.TryParse(dict[key], out decimal afterChange);
                                if (tryParse)
                                    value = GetResult(c, afterChange);
                                else
                                    value = GetResult(c, decimal.MinValue);

                                totalFuelSurcharges += value;
                            }
                        }
                    }
                }

                Model.TotalFuelSurcharges = totalFuelSurcharges;
            }
        }

        /// <summary>
        /// Adds one TripCharge per tax. Its value is the tax rate times the delivery charges plus
        /// the rate times each included charge's stored value. The sum of these values becomes
        /// TotalTaxes.
        /// </summary>
        private static void CalculateTaxes(List<Charge> taxes, List<Charge> include)
        {
            if (Model != null)
            {
                // Reset so that TotalTaxes holds only this run's taxes.
                Model.TotalTaxes = 0;
                if(taxes.Count > 0)
                {
                    foreach(Charge c in taxes)
                    {
                        // Each tax's Value is used as a rate. For example, delivery 100 at 0.05
                        // gives 5.
                        Model.TotalTaxes += Model.TotalDeliveryCharges * c.Value;
                        decimal x = Model.TotalDeliveryCharges * c.Value;
                        // An included charge with no TripCharge under either id adds nothing. A
                        // taxable fuel surcharge is found here because the fuel surcharges were
                        // added before this step runs.
                        foreach(Charge c2 in include)
                        {
                            TripCharge tc = Model.TripCharges.Where(T => T.ChargeId == c2.ChargeId).FirstOrDefault();
                            if(tc != null)
                            {
                                Model.TotalTaxes += tc.Value * c.Value;
                                x += tc.Value * c.Value;
                            }
                            else
                            {
                                string id = MakeDefaultChargeId(Model.SelectedAccount, c2.ChargeId);
                                tc = Model.TripCharges.Where(T => T.ChargeId == id).FirstOrDefault();
                                if (tc != null)
                                {
                                    Model.TotalTaxes += tc.Value * c.Value;
                                    x += tc.Value * c.Value;
                                }
                            }
                        }
                        // For example, delivery 100 and an included charge of 20 at rate 0.05 give
                        // a tax line of 5 + 1 = 6. Tax values are not clamped by Min/Max.
                        TripCharge tc2 = new TripCharge
                        {
                            ChargeId = c.ChargeId,
                            Value = x,
                        };
                        Model.TripCharges.Add(tc2);
                    }
                }

                // Payroll is set to the pre-tax total: delivery charges, priced charges and fuel
                // surcharges.
                Model.TotalPayroll = Model.TotalBeforeTax;
                // The taxes are added once, after all taxes are summed, so TotalTotal includes
                // each tax once.
                Model.TotalTotal += Model.TotalTaxes;
            }
        }

        /// <summary>
        /// Convenience overload that takes the zones, service level and lookup lists from the model
        /// and its GlobalDataModel. model.Account serves as the account id. A null package or model
        /// gives 0.
        /// </summary>
        public static decimal GetRateForTripPackage(TripEntryModel model, TripPackage tp)
        {
            decimal ret = 0;
            if (tp != null && model != null)
            {
                string pickupZone = model.PickupZone;
                string deliveryZone = model.DeliveryZone;
                string serviceLevel = model.ServiceLevel;

                List<PackageType> packageTypeObjects = model.GlobalDataModel.PackageTypeObjects;
                List<ServiceLevel> completeServiceLevels = model.GlobalDataModel.CompleteServiceLevels;
                List<Zone> zoneObjects = model.GlobalDataModel.ZoneObjects;
                List<RateMatrixItem> rateMatrixItems = model.GlobalDataModel.RateMatrixItems;
                List<Charge> surchargeCharges = model.GlobalDataModel.SurchargeCharges;

                ret = GetRateForTripPackage(model.Account, tp, pickupZone, deliveryZone, serviceLevel, packageTypeObjects, completeServiceLevels, zoneObjects, rateMatrixItems, surchargeCharges);
            }
            else
                Logging.WriteLogLine("ERROR TripPackage is null");

            return ret;
        }

        /// <summary>
        /// Returns 0 unless both zones are given and the package type, service level and both zones
        /// are found. Account overrides and redirects are fetched on every call. The
        /// surchargeCharges list is not read.
        /// </summary>
        public static decimal GetRateForTripPackage(string accountId,
            TripPackage tp,
            string pickupZone, 
            string deliveryZone, 
            string serviceLevel, 
            List<PackageType> packageTypeObjects, 
            List<ServiceLevel> completeServiceLevels, 
            List<Zone> zoneObjects, 
            List<RateMatrixItem> rateMatrixItems,
            List<Charge> surchargeCharges)
        {
            decimal ret = 0;
            if (tp != null)
            {

                if (Strings.IsNotNullOrWhiteSpace(pickupZone) && Strings.IsNotNullOrWhiteSpace(deliveryZone))
                {
                    // Blocks until the remote override and redirect lists arrive. The company
                    // record is cached, but both lists are requested again on each call.
                    var (overrides, redirects) = GetOverridesAndRedirects(accountId);

                    // Package types are matched by Description, service levels by OldName and
                    // zones by Name. In each case the first match is used.
                    PackageType pt = packageTypeObjects.Where(P => P.Description == tp.PackageType).FirstOrDefault();
                    ServiceLevel sl = completeServiceLevels.Where(S => S.OldName == serviceLevel).FirstOrDefault();
                    Zone fz = zoneObjects.Where(Z => Z.Name == pickupZone).FirstOrDefault();
                    Zone tz = zoneObjects.Where(Z => Z.Name == deliveryZone).FirstOrDefault();

                    if(pt != null && sl != null && fz != null && tz !=null)
                    {
                        // An account package override swaps the package type before the redirect
                        // and rate matrix lookups, so those lookups use the replacement type.
                        PackageType ptover = CheckForPackageOverride(pt, overrides, packageTypeObjects);
                        if (ptover != null)
                        {
                            Logging.WriteLogLine("Found Override Package - changing '" + pt.Description + "' to '" + ptover.Description + "'");
                            pt = ptover;
                        }

                        RedirectPackage rd = CheckForAccountDiscount(pt, sl, fz, tz, redirects);
                        // A fixed-price redirect sets the rate to its Charge, and the matrix
                        // branch below is then skipped.
                        if (rd != null && rd.OverrideId == ACCOUNT_DISCOUNT_OVERRIDE)
                        {
                            ret = rd.Charge;
                            Logging.WriteLogLine("Discount is an override: " + rd.Charge.ToString() + " Result: " + ret.ToString());
                        }

                        // The matrix is read when there is no redirect or the redirect is a
                        // percentage discount. A redirect with any other OverrideId leaves the
                        // rate at 0.
                        if (rd == null || (rd != null && rd.OverrideId == ACCOUNT_DISCOUNT_PERCENTAGE))
                        {
                            // A rate entry is looked for in the trip's direction first and then in
                            // the reverse direction, so one entry can serve both directions.
                            RateMatrixItem item = rateMatrixItems.Where(R => R.FromZoneId == fz.ZoneId && R.ToZoneId == tz.ZoneId && R.PackageTypeId == pt.PackageTypeId && R.ServiceLevelId == sl.ServiceLevelId).FirstOrDefault();
                            if (item == null)
                                item = rateMatrixItems.Where(R => R.FromZoneId == tz.ZoneId && R.ToZoneId == fz.ZoneId && R.PackageTypeId == pt.PackageTypeId && R.ServiceLevelId == sl.ServiceLevelId).FirstOrDefault();

                            if (item != null)
                            {
                                // Without a formula, the entry's Value is the rate.
                                if (Strings.IsNullOrWhiteSpace(item.Formula))
                                {
                                    ret = item.Value;
                                }
                                else
                                {
                                    // With a formula, Value is truncated to an int that picks the
                                    // lane's formula. If no formula is found for that lane, the
                                    // whole formula text is evaluated instead.
                                    int lanes = (int)item.Value;
                                    string formula = EvaluateRateFormulaHelper.GetFormulaForLane(item.Formula, lanes);
                                    if (Strings.IsNullOrWhiteSpace(formula))
                                    {
                                        Logging.WriteLogLine("Couldn't find a formula for lane " + lanes + " in formula " + item.Formula);
                                        formula = item.Formula;
                                    }

                                    // The flag is set when the selected text is not a formula. The
                                    // package's pieces and weight are the inputs.
                                    bool isResultValueChecked = !EvaluateRateFormulaHelper.IsFormula(formula);
                                    ret = EvaluateRateFormulaHelper.EvaluateFullFormula(formula, tp.Pieces, tp.Weight, 0, isResultValueChecked);
                                }
                                // A percentage redirect is applied after either pricing path,
                                // matrix value or formula.
                                if (rd != null)
                                {
                                    decimal before = ret;
                                    ret = ret * (1 - rd.Charge);
                                    Logging.WriteLogLine("Discount is a percentage: " + rd.Charge.ToString() + " Result before: " + before.ToString() + " - after: " + ret.ToString());
                                }
                            }
                        }
                    }

                }
            }
            else
                Logging.WriteLogLine("ERROR TripPackage is null");

            return ret;
        }

        /// <summary>
        /// Same as the string overload, keyed on model.Account. A null model gives two empty lists
        /// without any remote call.
        /// </summary>
        public static (List<OverridePackage>, List<RedirectPackage>) GetOverridesAndRedirects(TripEntryModel model)
        {
            List<OverridePackage> overrides = new List<OverridePackage>();
            List<RedirectPackage> redirects = new List<RedirectPackage>();

            if (model != null)
            {
                // Task.WaitAll blocks the calling thread until the remote calls finish. The lambda
                // assigns the captured overrides and redirects, which are therefore set when they
                // are returned.
                Task.WaitAll(new Task[] { Task.Run(async () =>
                {
                    // The company is looked up again only when the account changes. The cached
                    // override and redirect lists are cleared at the same time, so entries from
                    // the previous company are not kept.
                    if(Company == null || Company.Company.CompanyNumber != model.Account )
                    {
                        Company = await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestGetPrimaryCompanyByCustomerCode(model.Account);
                        PackageOverrides = null;
                        PackageRedirects = null;
                    }
                    // When no company is found, the returned lists stay empty.
                    if (Company != null)
                    {
                        (overrides, redirects) = GetOverridesAndRedirects(Company.Company.CompanyId);
                    }
                }) });

            }

            return (overrides, redirects);
        }

        public static (List<OverridePackage>, List<RedirectPackage>) GetOverridesAndRedirects(string accountId)
        {
            List<OverridePackage> overrides = new List<OverridePackage>();
            List<RedirectPackage> redirects = new List<RedirectPackage>();

            // A blank account id gives two empty lists without any remote call.
            if (Strings.IsNotNullOrWhiteSpace(accountId))
            {
                Task.WaitAll(new Task[] { Task.Run(async () =>
                {
                    if(Company == null || Company.Company.CompanyNumber != accountId )
                    {
                        Company = await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestGetPrimaryCompanyByCustomerCode(accountId);
                        PackageOverrides = null;
                        PackageRedirects = null;
                    }
                    if (Company != null)
                    {
                        (overrides, redirects) = GetOverridesAndRedirects(Company.Company.CompanyId);
                    }
                }) });

            }

            return (overrides, redirects);
        }

        /// <summary>
        /// Always requests redirects and then overrides for the company. It stores them in the
        /// static fields and returns copies in new lists. A null list from the service leaves the
        /// matching result empty.
        /// </summary>
        public static (List<OverridePackage>, List<RedirectPackage>) GetOverridesAndRedirects(long companyId)
        {
            List<OverridePackage> overrides = new List<OverridePackage>();
            List<RedirectPackage> redirects = new List<RedirectPackage>();

            Task.WaitAll(new Task[]
            {
                Task.Run(async () =>
                {
                    RedirectPackageList rpl = await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestGetPackageRedirectsByCompanyId(companyId);
                    PackageRedirects = rpl;

                    OverridePackageList opl = await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestGetPackageOverridesByCompanyId(companyId);
                    PackageOverrides = opl;

                    Logging.WriteLogLine("Found " + PackageOverrides?.Count + " overrides and " + PackageRedirects?.Count + " redirects");
                    if (PackageOverrides != null && PackageOverrides.Count > 0)
                    {
                        foreach (OverridePackage op in PackageOverrides)
                        {
                            overrides.Add(op);
                        }
                    }
                    if (PackageRedirects != null && PackageRedirects.Count > 0)
                    {
                        foreach (RedirectPackage rp in PackageRedirects)
                        {
                            redirects.Add(rp);
                        }
                    }
                }),

            });

            return (overrides, redirects);
        }

        /// <summary>
        /// Returns the package type that the first matching override maps this package to. Returns
        /// null when there are no overrides, none matches, or the target type is not in pts.
        /// </summary>
        public static PackageType CheckForPackageOverride(PackageType package, List<OverridePackage> pos, List<PackageType> pts)
        {
            PackageType ret = null;

            if (pos != null && pos.Count > 0)
            {
                Logging.WriteLogLine("Looking for a PackageOverride for " + package.Description);
                OverridePackage op = pos.Where(P => P.FromPackageTypeId == package.PackageTypeId).FirstOrDefault();
                if (op != null)
                {
                    ret = pts.Where(P => P.PackageTypeId == op.ToPackageTypeId).FirstOrDefault();
                    Logging.WriteLogLine("Found PackageOverride: " + ret?.Description);
                }
            }

            return ret;
        }
        /// <summary>
        /// A redirect zone id of -1 acts as the wildcard. The result is null when the list is null
        /// or empty or no redirect fits.
        /// </summary>
        private static RedirectPackage CheckForAccountDiscount(PackageType package, ServiceLevel serviceLevel, Zone fromZone, Zone toZone, List<RedirectPackage> prs)
        {
            RedirectPackage ret = null;

            if (prs?.Count > 0)
            {
                // The first redirect for this package type and service level whose zones fit the
                // trip, directly or by wildcard, is used.
                ret = prs.Where(P => P.PackageTypeId == package.PackageTypeId && P.ServiceLevelId == serviceLevel.ServiceLevelId && (P.FromZoneId == -1 || P.FromZoneId == fromZone.ZoneId) && (P.ToZoneId == -1 || P.ToZoneId == toZone.ZoneId)).FirstOrDefault();
                if (ret != null)
                {
                    // Found Override with * in both zones or with the trip's zones
                    if ((ret.FromZoneId == -1 && ret.ToZoneId == -1) || (fromZone.ZoneId == ret.FromZoneId && toZone.ZoneId == ret.ToZoneId))
                    {
                    }
                    else if (ret.FromZoneId == -1 && !(toZone.ZoneId == ret.ToZoneId))
                    {
                        ret = null;
                    }
                    else if (ret.ToZoneId == -1 && !(fromZone.ZoneId == ret.FromZoneId))
                    {
                        ret = null;
                    }
                    else if (ret.FromZoneId != -1 && ret.ToZoneId != -1)
                    {
                        ret = null;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the amount and charge of the first surcharge whose formula lists the package and
        /// both zones, and (0, null) when none fits. Matching uses exact string comparison.
        /// </summary>
        public static (decimal, Charge) CheckForApplicableSurcharge(string package, string service, string fromZone,
            string toZone, List<Charge> surcharges)
        {
            decimal ret = 0;
            Charge retcharge = null;
            decimal val = 0;

            foreach (Charge c in surcharges)
            {
                bool found = false;
                // Formulas containing "Service Level" carry a service group and go through the
                // extended parser. All others use the three-group parser.
                if (c.Formula.Contains("Service Level"))
                {
                    var (packages, services, zFrom, zTo, v) = ParseSurchargeFormulaExtended(c.Formula);
                    val = v;
                    if (packages.Contains(package) && (zFrom.Contains(fromZone) && zTo.Contains(toZone)))
                    {
                        // A formula with an empty service group applies to every service level.
                        if(services.Count == 0)
                        {
                            found = true;
                        }
                        else
                        {
                            if (services.Contains(service))
                            {
                                found = true;
                            }
                        }
                    }
                }
                else
                {
                    var (packages, zFrom, zTo, v) = ParseSurchargeFormula(c.Formula);
                    val = v;
                    if (packages.Contains(package) && (zFrom.Contains(fromZone) && zTo.Contains(toZone)))
                    {
                        found = true;
                        Utils.Windows.Logging.WriteLogLine("Found surcharge " + c.Formula + " that matches " + package + " and " + fromZone + " or " + toZone);
                    }
                }
                // The first match ends the loop, so the amount is that surcharge's amount alone,
                // even when later surcharges would also match.
                if (found)
                {
                    ret += val;
                    retcharge = c;
                    break;
                }
            }

            return (ret, retcharge);
        }

        /// <summary>
        /// Reads three parenthesised, comma-separated groups: packages, from-zones and to-zones. It
        /// then reads an amount from the text after the last ')'. Text before the first '(' and
        /// between groups is ignored. A blank or malformed formula gives empty lists and 0.
        /// </summary>
        public static (List<string>, List<string>, List<string>, decimal) ParseSurchargeFormula(string formula)
        {
            List<string> packages = new List<string>();
            List<string> zonesFrom = new List<string>();
            List<string> zonesTo = new List<string>();
            decimal charge = 0;

            if (Strings.IsNotNullOrWhiteSpace(formula))
            {
                string[] split1 = formula.Split(new char[] { '(' });
                // Exactly three '(' are needed, giving four parts. The first part is the text
                // before the first group.
                if (split1.Length == 4)
                {
                    string[] split2 = split1[1].Split(new char[] { ')' });
                    // The first group must contain exactly one ')'.
                    if (split2.Length == 2)
                    {
                        split2 = split2[0].Split(new char[] { ',' });
                        // A single item is added only when it is not blank. With several items,
                        // each is trimmed and added, blanks included.
                        if (split2.Length == 1 && split2[0].Trim().Length > 0)
                        {
                            packages.Add(split2[0].Trim());
                        }
                        else if (split2.Length > 1)
                        {
                            foreach (string st in split2)
                            {
                                packages.Add(st.Trim());
                            }
                        }

                        split2 = split1[2].Split(new char[] { ')' });
                        split2 = split2[0].Split(new char[] { ',' });
                        if (split2.Length == 1 && split2[0].Trim().Length > 0)
                        {
                            zonesFrom.Add(split2[0].Trim());
                        }
                        else if (split2.Length > 1)
                        {
                            foreach (string st in split2)
                            {
                                zonesFrom.Add(st.Trim());
                            }
                        }

                        split2 = split1[3].Split(new char[] { ')' });
                        // The text after the to-zones group holds the amount.
                        string amountText = split2[1].Trim().Trim();
                        split2 = split2[0].Split(new char[] { ',' });
                        if (split2.Length == 1 && split2[0].Trim().Length > 0)
                        {
                            zonesTo.Add(split2[0].Trim());
                        }
                        else if (split2.Length > 1)
                        {
                            foreach (string st in split2)
                            {
                                zonesTo.Add(st.Trim());
                            }
                        }

                        // The second space-separated token, minus its first character, is parsed.
                        // For example, amount text "k q2.5" gives the token "q2.5", then "2.5",
                        // then 2.5.
                        split2 = (amountText).Split(new char[] { ' ' });
                        string charge1 = split2[1].Substring(1);

                        // A token that does not parse as a decimal gives an amount of 0.
                        bool r = decimal.TryParse(charge1, out decimal outt);
                        if (r)
                            charge = outt;
                        else
                            charge = 0;
                    }
                    else
                    {
                        // The lists stay empty and the amount stays 0 whenever a split check
                        // fails.
                        Utils.Windows.Logging.WriteLogLine("ERROR Can't split " + split1[1] + " successfully.");
                    }
                }
                else
                {
                    Utils.Windows.Logging.WriteLogLine("ERROR Can't split " + formula + " successfully.");
                }
            }

            return (packages, zonesFrom, zonesTo, charge);
        }

        /// <summary>
        /// Same layout as ParseSurchargeFormula, but with four groups: packages, services,
        /// from-zones and to-zones, followed by the amount.
        /// </summary>
        public static (List<string>, List<string>, List<string>, List<string>, decimal) ParseSurchargeFormulaExtended(string formula)
        {
            List<string> packages = new List<string>();
            List<string> services = new List<string>();
            List<string> zonesFrom = new List<string>();
            List<string> zonesTo = new List<string>();
            decimal charge = 0;

            if (Strings.IsNotNullOrWhiteSpace(formula))
            {
                string[] split1 = formula.Split(new char[] { '(' });
                // Exactly four '(' are needed, giving five parts.
                if (split1.Length == 5)
                {
                    string[] split2 = split1[1].Split(new char[] { ')' });
                    if (split2.Length == 2)
                    {
                        split2 = split2[0].Split(new char[] { ',' });
                        if (split2.Length == 1 && split2[0].Trim().Length > 0)
                        {
                            packages.Add(split2[0].Trim());
                        }
                        else if (split2.Length > 1)
                        {
                            foreach (string st in split2)
                            {
                                packages.Add(st.Trim());
                            }
                        }

                        // The second group lists service levels. When it is empty,
                        // CheckForApplicableSurcharge treats the surcharge as applying to every
                        // service level.
                        split2 = split1[2].Split(new char[] { ')' });
                        split2 = split2[0].Split(new char[] { ',' });
                        if (split2.Length == 1 && split2[0].Trim().Length > 0)
                        {
                            services.Add(split2[0].Trim());
                        }
                        else if (split2.Length > 1)
                        {
                            foreach (string st in split2)
                            {
                                services.Add(st.Trim());
                            }
                        }

                        split2 = split1[3].Split(new char[] { ')' });
                        split2 = split2[0].Split(new char[] { ',' });
                        if (split2.Length == 1 && split2[0].Trim().Length > 0)
                        {
                            zonesFrom.Add(split2[0].Trim());
                        }
                        else if (split2.Length > 1)
                        {
                            foreach (string st in split2)
                            {
                                zonesFrom.Add(st.Trim());
                            }
                        }

                        // The to-zones group comes last, and the amount is read from the text
                        // after it, as in the three-group parser.
                        split2 = split1[4].Split(new char[] { ')' });
                        string amountText = split2[1].Trim().Trim();
                        split2 = split2[0].Split(new char[] { ',' });
                        if (split2.Length == 1 && split2[0].Trim().Length > 0)
                        {
                            zonesTo.Add(split2[0].Trim());
                        }
                        else if (split2.Length > 1)
                        {
                            foreach (string st in split2)
                            {
                                zonesTo.Add(st.Trim());
                            }
                        }

                        split2 = (amountText).Split(new char[] { ' ' });
                        // As in ParseSurchargeFormula, the second space-separated token loses its
                        // first character before parsing.
                        string charge1 = split2[1].Substring(1);

                        bool r = decimal.TryParse(charge1, out decimal outt);
                        if (r)
                            charge = outt;
                        else
                            charge = 0;
                    }
                    else
                    {
                        Utils.Windows.Logging.WriteLogLine("ERROR Can't split " + split1[1] + " successfully.");
                    }
                }
                else
                {
                    Utils.Windows.Logging.WriteLogLine("ERROR Can't split " + formula + " successfully.");
                }
            }

            return (packages, services, zonesFrom, zonesTo, charge);
        }


        private static (List<string>, List<string>, decimal) ParseSurchargeFormula_V1(string formula)
        {
            List<string> packages = new List<string>();
            List<string> zones = new List<string>();
            decimal charge = 0;

            string[] split1 = formula.Split(new char[] { '(' });
            if(split1.Length == 3)
            {
                string[] split2 = split1[1].Split(new char[] { ')' });
                if(split2.Length == 2)
                {
                    split2 = split2[0].Split(new char[] { ',' });
                    if (split2.Length == 1 && split2[0].Trim().Length > 0)
                    {
                        packages.Add(split2[0].Trim());
                    }
                    else if (split2.Length > 1)
                    {
                        foreach (string st in split2)
                        {
                            packages.Add(st.Trim());
                        }
                    }
                    split2 = split1[2].Split(new char[] { ')' });
                    string splitc = split2[1].Trim().Trim();
                    split2 = split2[0].Split(new char[] { ',' });
                    if (split2.Length == 1 && split2[0].Trim().Length > 0)
                    {
                        zones.Add(split2[0].Trim());
                    }
                    else if (split2.Length > 1)
                    {
                        foreach (string st in split2)
                        {
                            zones.Add(st.Trim());
                        }
                    }

                    split2 = (splitc).Split(new char[] { ' ' });
                    string charge1 = split2[1].Substring(1);

                    charge = decimal.TryParse(charge1, out decimal outt) ? outt : 0;
                }
                else
                {
                    Utils.Windows.Logging.WriteLogLine("ERROR Can't split " + split1[1] + " successfully.");
                }
            }
            else
            {
                Utils.Windows.Logging.WriteLogLine("ERROR Can't split " + formula + " successfully.");
            }

            return (packages, zones, charge);
        }
    }
}
