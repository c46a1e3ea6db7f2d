using System;
using System.Collections.Generic;
using XamlViewModel.Wpf;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ids;
using Protocol.Data;
using Protocol.Data._Customers.Lanvaria;
using Utils;
using AzureRemoteService;
using System.Collections.ObjectModel;
using ViewModels.GlobalData;
using ViewModels.RateWizard;
using ViewModels.Trips.Boards.Common;
using Utils.Windows;

namespace ViewModels.Trips.TripEntry
{
	public partial class TripEntryModel : ViewModelBase
	{
		#region private async functions

		/// <summary>Clone a trip by creating another one and saving it (minus dates), in reverse when calling CloneTripForReturn</summary>
		public async void Execute_CloneTripForReturn()
		{
			if (IsInDesignMode || CurrentTrip == null) return;

			Logging.WriteLogLine("Cloning trip for return: " + CurrentTrip.TripId);

			IsNewTrip = true;

			// The zones are captured before the swap because Execute_SwapAddresses blanks the
			// fields; these locals are the only surviving copy.
			var pickupZone = PickupZone;
			var deliveryZone = DeliveryZone;

			// These are used when we lose the zone data when execute_swapaddresses() blanks out the field values...
			OldPickupZone = pickupZone;
			OldDeliveryZone = deliveryZone;

			// The swap has to run before the new trip number is awaited, so the screen shows the
			// reversed addresses while the request is pending.
			Execute_SwapAddresses();

			// Being async void, any exception from this request is caught and logged here, and the
			// clone stops with addresses already swapped.
			var tripIdTask = Azure.Client.RequestGetNextTripId();
			try
			{
				await tripIdTask;
			}
			catch (Exception E)
			{
				Logging.WriteLogLine("ERROR - exception thrown fetching new tripid: " + E);
				return;
			}
			var NewTripId = await tripIdTask;
			
			Logging.WriteLogLine("Got new tripid: " + NewTripId);

			TripId = NewTripId;

			var Now = DateTime.Now;
			// Every call, ready and due value gets the same instant; the copied trip's times are
			// not carried over.
			CallTime = ReadyTime = DueTime = CallDate = ReadyDate = DueDate = Now;

			Status1 = (int)DisplayTrip.STATUS.NEW;

			POP = POD = string.Empty;

			// Build a new package collection for the trip (one package, empty, 1 pieces 1 kg default)

			CurrentTrip.Signatures.Clear();
			
			// The screen gets one new package; the trip's packages are emptied and are built from
			// the rows when the trip is saved.
			TripPackages = new ObservableCollection<DisplayPackage>
			{
				new DisplayPackage(new TripPackage { Pieces = 1, Weight = 1 })
			};
			CurrentTrip.Packages = new List<TripPackage>();

			// Don't just target the combo boxes - doesn't work - that will be set by the defaults code below are on -> OR <- you type them in...

			ServiceLevel = CurrentTrip.ServiceLevel = GetServiceDefault();

			Reference = CurrentTrip.Reference = string.Empty;

			CurrentTrip.Driver = DriverCode = CurrentTrip.DriverNotes = string.Empty;

			// Fix these for default charges...

			PickupZone = deliveryZone;
			// The zones are reassigned crosswise after the swap so default charges are priced for
			// the return direction.
			DeliveryZone = pickupZone;

            // Rebuild the package rows - remove and add back...

		    if (View != null)
		    {
		        View.RemovePackageRows();
                View.BuildPackageRows(this);
                View.cbDrivers.SelectedIndex = -1;
                View.imagePOP.Source = null;
                View.imagePOD.Source = null;
                // The combo box text is set directly from the saved zones because binding alone
                // does not restore it after the fields were blanked.
                View.cbPickupAddressZone.Text = OldDeliveryZone;
                View.cbDeliveryAddressZone.Text = OldPickupZone;
		    }
		}

        /// <summary>Clone a trip by creating another one and saving it (minus dates), in reverse when calling CloneTripForReturn</summary>
        /// <returns>A task is there is any async code called</returns>
        public async Task Execute_CloneTripForReturn_V1()
        {
            // Falls back to the previous trip only when nothing is loaded; a loaded current trip
            // always takes priority.
            if (CurrentTrip == null && PreviousTrip != null)
            {
                Logging.WriteLogLine("Copying PreviousTrip into CurrentTrip for cloning");
                CurrentTrip = PreviousTrip;
            }

            if (CurrentTrip != null && !IsInDesignMode)
            {
                Logging.WriteLogLine("Cloning trip for return: " + CurrentTrip.TripId);

                try
                {
                    var NewTripId = await Azure.Client.RequestGetNextTripId();

                    Logging.WriteLogLine("Got new tripid: " + NewTripId);

                    TripId = NewTripId;

                    var Now = DateTime.Now;
                    CallDate = Now;
                    
                    // Here the swap follows the trip number request, so a failed request leaves
                    // the addresses untouched.
                    Execute_SwapAddresses();

                    var trip = BuildTrip();
                    var sl = new Boards.Common.ServiceLevel
                    {
                        RawServiceLevel = new Protocol.Data.ServiceLevel {OldName = CurrentTrip.ServiceLevel}
                    };
                    // The rebuilt trip keeps only the service level name; other service level data
                    // is not carried into it.
                    CurrentTrip = new DisplayTrip(trip, sl)
                    {
                        TripId = TripId,
                        CallTime = CallDate,
                        Status = DisplayTrip.STATUS.NEW
                    };

                    // Passing true lets the screen refresh from the replaced trip before the
                    // method returns.
                    await WhenCurrentTripChanges(true);
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("ERROR - exception thrown fetching new tripid: " + E);
                }
            }
            else Logging.WriteLogLine("No trip loaded");
        }

        /// <summary>Copies one trip into another</summary>
        /// <param name="src">Source trip</param>
        /// <returns>Destination trip</returns>
	    private DisplayTrip CopyTripIntoAnother(DisplayTrip src)
	    {
		    // Packages is the same collection as the source's, so changing one trip's packages
		    // changes the other's.
		    var newTrip = new DisplayTrip
		    {
			    Status1       = src.Status1,
			    Driver        = src.Driver,
			    AccountId     = src.AccountId,
			    Reference     = src.Reference,
                CallerName = src.CallerName,
			    CallerPhone   = src.CallerPhone,
			    CallerEmail   = src.CallerEmail,
			    IsQuote = src.IsQuote,
			    UndeliverableNotes = src.UndeliverableNotes,
			    PickupCompanyName = src.PickupCompanyName,
			    PickupAddressPhone = src.PickupAddressPhone,
			    PickupAddressSuite = src.PickupAddressSuite,
			    PickupAddressAddressLine1 = src.PickupAddressAddressLine1,
			    PickupAddressCity = src.PickupAddressCity,
			    PickupAddressRegion = src.PickupAddressRegion,
			    PickupAddressCountry = src.PickupAddressCountry,
			    PickupAddressPostalCode = src.PickupAddressPostalCode,
			    PickupZone = src.PickupZone,
			    PickupAddressNotes = src.PickupAddressNotes,
			    PickupNotes = src.PickupNotes,
			    DeliveryCompanyName = src.DeliveryCompanyName,
			    DeliveryAddressPhone = src.DeliveryAddressPhone,
			    DeliveryAddressSuite = src.DeliveryAddressSuite,
			    DeliveryAddressAddressLine1 = src.DeliveryAddressAddressLine1,
			    DeliveryAddressCity = src.DeliveryAddressCity,
			    DeliveryAddressRegion = src.DeliveryAddressRegion,
			    DeliveryAddressCountry = src.DeliveryAddressCountry,
			    DeliveryAddressPostalCode = src.DeliveryAddressPostalCode,
			    DeliveryZone = src.DeliveryZone,
			    DeliveryAddressNotes = src.DeliveryAddressNotes,
			    DeliveryNotes = src.DeliveryNotes,
			    PackageType = src.PackageType,
			    Weight = src.Weight,
			    Pieces = (int)src.Pieces,
			    OriginalPieceCount = (int)src.OriginalPieceCount,
			    ServiceLevel = src.ServiceLevel,
			    // The Time Box time
			    ReadyTime = src.ReadyTime,
			    // The due by time
			    DueTime = src.DueTime,
			    // Packages object
			    Packages = src.Packages
		    };
		    return newTrip;
	    }

        #endregion

        #region public bits

        /// <summary>Used by the board to show the correct rate in the packages grid</summary>
        /// <param name="row">The row to get the info for (index based)</param>
        /// <returns>A rate</returns>
        public decimal GetRateForTripPackage(int row)
        {
            var rate = default(decimal);
            // The indexer throws for a row outside the collection, so the log line below only
            // covers a null entry at a valid index.
            var tp = TripPackages[row];
            if (tp != null)
            {
                // Both zones must be set before any lookup; with either blank the rate stays at
                // zero rather than failing.
                if (Strings.IsNotNullOrWhiteSpace(PickupZone) && Strings.IsNotNullOrWhiteSpace(DeliveryZone))
                {
                    var pt = PackageTypeObjects.Where(P => P.Description == tp.PackageType).FirstOrDefault();
                    var sl = GlobalDataModel.CompleteServiceLevels.Where(S => S.OldName == ServiceLevel).FirstOrDefault();
                    var fz = ZoneObjects.Where(Z => Z.Name == PickupZone).FirstOrDefault();
                    var tz = ZoneObjects.Where(Z => Z.Name == DeliveryZone).FirstOrDefault();

                    // Any missing lookup (package type, service level or either zone) leaves the
                    // rate at zero.
                    if (pt != null && sl != null && fz != null && tz != null)
                    {
                        var g = GlobalDataModel.RateMatrixItems.Where(R => R.FromZoneId == fz.ZoneId && R.ToZoneId == tz.ZoneId && R.PackageTypeId == pt.PackageTypeId && R.ServiceLevelId == sl.ServiceLevelId).FirstOrDefault();
                        // The matrix is searched in the stated direction first and then with the
                        // zones reversed, so one row serves both directions of a lane; a row in
                        // the stated direction always wins.
                        if (g == null) g = GlobalDataModel.RateMatrixItems.Where(R => R.FromZoneId == tz.ZoneId && R.ToZoneId == fz.ZoneId && R.PackageTypeId == pt.PackageTypeId && R.ServiceLevelId == sl.ServiceLevelId).FirstOrDefault();

                        if (g != null)
                        {
                            if (Strings.IsNullOrWhiteSpace(g.Formula))
                            {
                                rate = g.Value;
                            }
                            else
                            {
                                // When a formula is present, Value holds the lane number, not a
                                // price: a Value of 3.0 selects lane 3 inside the formula text.
                                var lane = (int)g.Value;

                                var formula = EvaluateRateFormulaHelper.GetFormulaForLane(g.Formula, lane);

                                if (Strings.IsNullOrWhiteSpace(formula))
                                {
                                    Logging.WriteLogLine("Couldn't find a formula for lane " + lane + " in formula " + g.Formula);

                                    // Falling back to the whole formula text keeps a price showing
                                    // instead of zero when the lane lookup comes back blank.
                                    formula = g.Formula;
                                }

                                // Only pieces and weight of this one row feed the formula; the
                                // third argument is passed as zero.
                                rate = EvaluateRateFormulaHelper.EvaluateFullFormula(formula, tp.Pieces, tp.Weight, 0.0M, false);
                            }
                        }
                    }
                }
            }
            else Logging.WriteLogLine("ERROR Can't find a TripPackage at row " + row + " There are " + TripPackages.Count + " items");

            return rate;
        }

        /// <summary>
        /// Matching is trimmed and case-insensitive on the given code; an unknown code returns an
        /// empty zone and a null code throws.
        /// </summary>
        public string GetZoneForPostalCode(string postalZip)
        {
            var returnZone = string.Empty;

            if (IsLanvaria == false)
            {
                var route = GlobalDataModel.RoutesGeneric.Where(R => R.PostalCode.ToLower() == postalZip.Trim().ToLower()).FirstOrDefault();

                if (route != null) returnZone = route.Zone1;
            }
            else
            {
                var route = GlobalDataModel.RoutesLanvaria.Where(R => R.PostalCode.ToLower() == postalZip.Trim().ToLower()).FirstOrDefault();

                // Zones for this route set are made as Operation plus "+" plus Region, so a route
                // with operation A and region B yields "A+B".
                if (route != null) returnZone = route.Operation + "+" + route.Region;
            }

            Logging.WriteLogLine("Found zone '" + returnZone + "' for postal code " + postalZip);

            return returnZone;
        }

        /// <summary>Work out any default charges that might need to be added to the standard charge dictionary</summary>
        /// <param name="activeCharges">The original charges from the dialog</param>
        /// <returns>New set of charges</returns>
        public Dictionary<string, string> CheckForDefaultCharges(Dictionary<string, string> activeCharges)
        {
            var dicCharges = new Dictionary<string, string>();
            Charge dc;

            // If there are no default charges just return the active charges

            if (DefaultCharges?.Count > 0)
            {
                // Each charge is renamed to its account default id when such a default exists,
                // keeping the entered value; an unmatched charge keeps its own id.
                foreach (var cid in activeCharges.Keys)
                {
                    // Make default charge Id

                    var dcId = PriceTripHelper.MakeDefaultChargeId(SelectedAccount, cid);

                    dc = DefaultCharges.Where(C => C.ChargeId == dcId).FirstOrDefault();
                    if (dc != null)
                    {
                        Logging.WriteLogLine("Found default charge " + dcId + " for " + cid);

                        // Add throws if two charge ids map to the same default id.
                        dicCharges.Add(dc.ChargeId, activeCharges[cid]);
                    }
                    else
                        dicCharges.Add(cid, activeCharges[cid]);
                }
            }
            else
                dicCharges = activeCharges;

            return dicCharges;
        }

        /// <summary>Updates the charges dictionary to take into account free form charges that take effect when tripPackages[].PackageType or tripPackages[].ServiceLevel match a chargeId</summary>
        /// <param name="activeCharges">The existing charges read for the dialog values</param>
        /// <returns>An update charges dictionary (or the original if there were no matching overrides</returns>
        public Dictionary<string, string> CheckForOverrides(Dictionary<string, string> activeCharges)
        {
            var dicCharges = new Dictionary<string, string>();
            var packageMarker = FindStringResource("ChargesWizardOverridesTabLabelPackageMarker");
            var serviceMarker = FindStringResource("ChargesWizardOverridesTabLabelServiceMarker");

            foreach (var cid in activeCharges.Keys)
            {
                // Find overrides
                var overrideId = cid + "_override";

                // StartsWith means every charge whose id begins with this id plus "_override"
                // counts as an override of it.
                var overrides = Charges.Where(C => C.IsOverride && C.ChargeId.StartsWith(overrideId)).ToList();

                if (overrides != null && overrides.Count() > 0)
                {
                    var overrideFound = false;

                    foreach (var o in overrides)
                    {
                        // 1st check - if the override's label contains 'when package is'
                        var packageMatched = o.Label.Contains(packageMarker);
                        var serviceMatched = o.Label.Contains(serviceMarker);

                        if (packageMatched)
                        {
                            // Split the package type from the label and see if it's a match

                            string[] splits = System.Text.RegularExpressions.Regex.Split(o.Label, packageMarker);

                            if (splits.Length == 2)
                            {
                                var package = splits[1].Trim();

                                var trip = TripPackages.Where(T => T.PackageType == package).FirstOrDefault();
                                if (trip != null)
                                {
                                    Logging.WriteLogLine("Override: " + overrideId + " matches PackageType: " + package);

                                    // The result is always keyed by the base charge id, so this
                                    // guard on the override id does not stop a later override from
                                    // replacing the value.
                                    if (!dicCharges.ContainsKey(o.ChargeId))
                                    {
                                        if (!dicCharges.ContainsKey(cid))
                                            dicCharges.Add(cid, "");

                                        // Values are written with two decimals, so an override of
                                        // 5 becomes "5.00"; when several overrides match, the last
                                        // one wins.
                                        dicCharges[cid] = o.Value.ToString("F2");

                                        overrideFound = true;
                                    }
                                }
                            }
                        }
                        else if (serviceMatched)
                        {
                            // Split the package type from the label and see if it's a match

                            string[] splits = System.Text.RegularExpressions.Regex.Split(o.Label, serviceMarker);

                            if (splits.Length == 2)
                            {
                                // The service level is at index 1

                                var newServiceLevel = splits[1].Trim();

                                if (ServiceLevel == newServiceLevel)
                                {
                                    Logging.WriteLogLine("Override matches ServiceLevel: " + newServiceLevel);

                                    if (!dicCharges.ContainsKey(cid))
                                        dicCharges.Add(cid, "");

                                    dicCharges[cid] = o.Value.ToString("F2");

                                    overrideFound = true;
                                }
                            }
                        }
                        else
                        {
                            // The entered value is added only when the charge is not already
                            // present.
                            if (!dicCharges.ContainsKey(cid))
                                dicCharges.Add(cid, activeCharges[cid]);
                        }
                    }

                    // Without any match the entered value is kept once.
                    if (!overrideFound && !dicCharges.ContainsKey(cid))
                        dicCharges.Add(cid, activeCharges[cid]);
                }
                else
                {
                    dicCharges.Add(cid, activeCharges[cid]);
                }
            }

            return dicCharges;
        }

        /// <summary>Updates the charges dictionary to take into account free form charges that take effect when tripPackages[].PackageType or tripPackages[].ServiceLevel match a chargeId</summary>
        /// <param name="activeCharges">The existing charges read for the dialog values</param>
        /// <returns>An update charges dictionary (or the original if there were no matching overrides</returns>
        public Dictionary<string, string> CheckForOverrides_V1(Dictionary<string, string> activeCharges)
        {
            var dicCharges = new Dictionary<string, string>();
            var packageMarker = FindStringResource("ChargesWizardOverridesTabLabelPackageMarker");
            var serviceMarker = FindStringResource("ChargesWizardOverridesTabLabelServiceMarker");

            foreach (var cid in activeCharges.Keys)
            {
                // Find overrides
                var overrideId = cid + "_override";

                // Only the first matching override is looked at, and a match stores the value
                // under the override id instead of the base charge id.
                var o = Charges.Where(C => C.IsOverride && C.ChargeId.StartsWith(overrideId)).FirstOrDefault();
                if (o != null)
                {
                    Logging.WriteLogLine("DEBUG found override for chargeId: " + cid + " override.ChargeId: " + o.ChargeId);

                    // 1st check - if the override's label contains 'when package is'
                    var packageMatched = o.Label.Contains(packageMarker);
                    var serviceMatched = o.Label.Contains(serviceMarker);

                    if (packageMatched)
                    {
                        // Split the package type from the label and see if it's a match

                        string[] splits = System.Text.RegularExpressions.Regex.Split(o.Label, packageMarker);

                        if (splits.Length == 2)
                        {
                            var package = splits[1].Trim();

                            var trip = TripPackages.Where(T => T.PackageType == package).FirstOrDefault();
                            if (trip != null)
                            {
                                Logging.WriteLogLine("DEBUG override matches PackageType: " + package);
                                
                                // A package override whose label has no single split adds nothing,
                                // so the charge drops out of the result.
                                if (!dicCharges.ContainsKey(o.ChargeId))
                                    dicCharges.Add(o.ChargeId, o.Value.ToString("F2"));
                            }
                            else
                            {
                                dicCharges.Add(cid, activeCharges[cid]);
                            }
                        }
                    }
                    else if (serviceMatched)
                    {
                        // Split the package type from the label and see if it's a match

                        string[] splits = System.Text.RegularExpressions.Regex.Split(o.Label, serviceMarker);

                        if (splits.Length == 2)
                        {
                            // The service level is at index 1

                            var newServiceLevel = splits[1].Trim();

                            if (ServiceLevel == newServiceLevel)
                            {
                                Logging.WriteLogLine("DEBUG override matches ServiceLevel: " + newServiceLevel);

                                dicCharges.Add(o.ChargeId, o.Value.ToString("F2"));
                            }
                            else
                            {
                                dicCharges.Add(cid, activeCharges[cid]);
                            }
                        }
                    }
                    else
                    {
                        dicCharges.Add(cid, activeCharges[cid]);
                    }
                }
                else
                {
                    dicCharges.Add(cid, activeCharges[cid]);
                }
            }
            return dicCharges;
        }
        

	    public void RemoveCheckedDefaults()
	    {
	        var saveDefaults = false;

            // Pickup and delivery defaults are held per account; the remaining defaults use one
            // key shared by all accounts.
            if (IsPickupAddressDefaultChecked)
	        {
                var key = DEFAULT_PREFIX_PICKUP + SelectedAccount;
                RemoveDefault(key);

	            saveDefaults = true;
	        }

            if (IsDeliveryAddressDefaultChecked)
            {
                var key = DEFAULT_PREFIX_DELIVERY + SelectedAccount;
                RemoveDefault(key);

                saveDefaults = true;
            }

            if (IsPackageTypeDefaultChecked)
            {
                var key = DEFAULT_PREFIX_PACKAGE_TYPE;
                RemoveDefault(key);

                saveDefaults = true;
            }

            if (IsWeightDefaultChecked)
            {
                var key = DEFAULT_PREFIX_WEIGHT;
                RemoveDefault(key);

                saveDefaults = true;
            }

            if (IsPiecesDefaultChecked)
            {
                var key = DEFAULT_PREFIX_PIECES;
                RemoveDefault(key);

                saveDefaults = true;
            }

            if (IsServiceLevelDefaultChecked)
            {
                var key = DEFAULT_PREFIX_SERVICE_LEVEL;
                RemoveDefault(key);

                saveDefaults = true;
            }

            if (IsReadyTimeDefaultChecked)
            {
                var key = DEFAULT_PREFIX_READY_TIME;
                RemoveDefault(key);

                saveDefaults = true;
            }

            if (IsDueByTimeDefaultChecked)
            {
                var key = DEFAULT_PREFIX_DUE_BY_TIME;
                RemoveDefault(key);

                saveDefaults = true;
            }

            // Saving is done once, after every checked default is removed, whatever number was
            // removed.
            if (saveDefaults)
            {
                // The save is started and not awaited, so this returns before the save finishes
                // and any save failure is not seen here.
                Task.Run(async () =>
                {
                    Logging.WriteLogLine("Saving defaults");

                    await SaveDefaultsPreference(false);
                });
            }
        }

        #endregion
    }
}
