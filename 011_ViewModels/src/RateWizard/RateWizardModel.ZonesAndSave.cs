using Protocol;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Utils;
using Utils.Windows;
using XamlViewModel.Wpf;
using System.Threading.Tasks;
using XamlViewModel;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Text;

namespace ViewModels.RateWizard
{
    public partial class RateWizardModel : ViewModelBase
    {
        /// <summary>
        /// Reads a short time string into a TimeSpan. Four characters are HHMM ("0930" gives
        /// 09:30). Two characters are whole hours ("07" gives 07:00). One character is also whole
        /// hours ("7" gives 07:00). Any other length, or a part that does not parse, returns
        /// TimeSpan.Zero rather than failing. A null string throws at Trim.
        /// </summary>
        internal static TimeSpan parseWGPRTimeSpan(string raw)
        {
            TimeSpan result = new TimeSpan();

            // Trim first so that padded input like " 0930 " still matches the four-character case.
            raw = raw.Trim();
            switch (raw.Length)
            {
                case 4:
                    int hours;
                    if (int.TryParse(raw.Substring(0, 2), out hours))
                    {
                        int minutes;
                        if (int.TryParse(raw.Substring(2, 2), out minutes))
                        {
                            // The values are not range-checked, so the TimeSpan rolls them over.
                            // "0975" gives 10:15, and "2500" gives 1.01:00:00.
                            result = new TimeSpan(hours, minutes, 0);
                        }
                    }
                    break;
                case 2:
                    int h;
                    // int.TryParse accepts a sign, so "-1" parses as minus one hour.
                    if (int.TryParse(raw.Substring(0, 2), out h))
                    {
                        result = new TimeSpan(h, 0, 0);
                    }
                    break;
                case 1:
                    int hour;
                    if (int.TryParse(raw.Substring(0, 1), out hour))
                    {
                        result = new TimeSpan(hour, 0, 0);
                    }
                    break;
                default:
                    break;
            }
            // The log shows the trimmed string, not the raw input.
            Logging.WriteLogLine(String.Format("Parsed {0} into {1}", raw, result));
            return result;
        }

        public class EditZone : Zone
        {
            public enum EDIT_ACTION
            {
                NONE,
                NEW,
                MODIFY,
                DELETE
            };

            public EditZone()
            {
            }
            /// <summary>
            /// Copies only Name, Abbreviation, SortIndex and ZoneId. EditAction starts as NONE.
            /// </summary>
            public EditZone(Zone zone)
            {
                this.Name = zone.Name;
                this.Abbreviation = zone.Abbreviation;
                this.SortIndex = zone.SortIndex;
                this.ZoneId = zone.ZoneId;
            }
            public EDIT_ACTION EditAction { get; set; } = EDIT_ACTION.NONE;
        };

        /// <summary>
        /// Takes zones from the GlobalDataModel cache. If that cache is empty but OriginalZones is
        /// not, it pushes OriginalZones back to the server. It then drops blank and duplicate
        /// names, rebuilds the name hashes, and redraws the grids if LoadPriceMatrix is set.
        /// </summary>
        public async Task GetZones()
        {
            List<EditZone> EditZones = new List<EditZone>();
            DeletedZones.Clear();
            // Wraps each cached zone in a new EditZone, so edits here do not touch the cached
            // objects.
            Zones = GlobalDataModel.ZoneObjects.Select(Z => new EditZone(Z)).ToList();
            Logging.WriteLogLine("Found " + Zones.Count + " Zones");
            // Yes, the IF condition below, really would happen and save us from erasing BD's or resetting zones
            // Situation is that ~/PELRIMEX/Zones is blank or has no zones are all (or something goes wrong) and yet
            // the remote server has zones and is willing to send them to the client - because part of the client
            // serialization and union of like records see no differences between local and behind a set empty to 
            // the server. Which it should do, since the server hasn't responded that it accepted the restore, the
            // restore. However, if the server is willing to restore the empty list it is always going to be correct
            // to assume something is wrong with the client local store when the SV requests an update to 0 zones
            // since neither RW or WG allow the local store to go to 0. Needing say, an admin of the system to force
            // the clients to zero zones.
            if ((Zones.Count == 0) && (OriginalZones.Count > 0))
            {
                Logging.WriteLogLine("Zones from server is empty - restoring " + OriginalZones.Count + " zones from before save");
                // Save the before save zones (not List<EditZone> just incase the EditZones only has reference objects)
                Zones zones = new Zones { ProgramName = Globals.RATE_WIZARD };
                foreach (EditZone EditZone in OriginalZones)
                {
                    // Sends plain Zone copies, not the EditZone objects.
                    zones.Add(new Zone
                    {
                        Name = EditZone.Name,
                        Abbreviation = EditZone.Abbreviation,
                        SortIndex = EditZone.SortIndex,
                        ZoneId = EditZone.ZoneId
                    });
                }
                // The server call is awaited before the zones are added locally. If it throws,
                // Zones stays empty and no grid is rebuilt.
                await AzureRemoteService.Azure.Client.RequestAddUpdateZones(zones);
                // Now track them locally, since we know we have them remote                
                Zones.AddRange(OriginalZones);
            }

            if ((Zones != null) && (Zones.Count > 0))
            {
                // Blank names are removed before they can be used as dictionary keys. A null key
                // would throw in SortedDictionary. OrderBy is stable, so among zones with the same
                // name, the one with the lowest SortIndex is kept. Zones with equal SortIndex keep
                // their incoming order.
                Zones = Zones.Where(Z => Z.Name.IsNotNullOrWhiteSpace()).OrderBy(Z => Z.SortIndex).ToList();
                SortedDictionary<string, Zone> sortedZones = new SortedDictionary<string, Zone>();
                Zones zones = new Zones();
                // Cleared here so the hashes only ever match the zones kept in this pass.
                ShaHashesOfZoneNames.Clear();
                foreach (EditZone Zone in Zones)
                {
                    // Name comparison is ordinal and case-sensitive. "North" and "north" are both
                    // kept.
                    if (!sortedZones.ContainsKey(Zone.Name))
                    {
                        sortedZones.Add(Zone.Name, Zone);
                        EditZones.Add(Zone);
                        zones.Add(Zone);
                        // Hash the name with the final Zone.Name value
                        string sha = Sha512HashString(Zone.Name);
                        if (!ShaHashesOfZoneNames.ContainsKey(Zone.Name))
                        {
                            ShaHashesOfZoneNames.Add(Zone.Name, sha);
                        }
                        else
                        {
                            Logging.WriteLogLine("ERROR - " + Zone.Name + " is already in the dictionary");
                        }
                    }
                }
                // Finish the Normalization - Zones field must be updated to be the edited Zones
                if (Zones.Count > EditZones.Count)
                {
                    // This shouldn't happen, but we can fix it anyway
                    Logging.WriteLogLine("DEBUG Zones.Count " + Zones.Count + " > zones.Count " + EditZones.Count);
                    // Only runs when duplicates were dropped. It sends the deduplicated set to the
                    // server. For example, five zones with one repeated name sends four.
                    await AzureRemoteService.Azure.Client.RequestAddUpdateZones(zones);
                }
                // From here on, Zones holds exactly the deduplicated EditZone objects in SortIndex
                // order.
                Zones = EditZones;
                sortedZones = null;
                zones = null;
            }

            if (LoadPriceMatrix)
            {
                // The grid builders run on the UI thread. Invoke blocks until they finish.
                Dispatcher.Invoke(delegate {
                    if (View != null)
                    {
                        View.BuildPriceMatrix(View.GridPriceMatrix, true, true);
                        View.BuildPriceMatrix(View.GridLanePricingMatrix, false, true);
                        View.BuildGridLanePricing();
                        View.BuildPriceMatrix(View.GridLaneTestMatrix, true, false);
                        // 07/29/24 - Only want to repopulate the consolidated zone list on zones retrieval
                        View.PopulateSurchargeZonesList();
                    }
                    // Loaded is set even when no View is attached, so the load is treated as
                    // finished without any grids being drawn.
                    Loaded = true;
                });
            }
        }
        /// <summary>
        /// Same steps as GetZones, but the zones are requested from the server instead of read from
        /// GlobalDataModel.
        /// </summary>
        public async Task GetZones_V1()
        {
            List<EditZone> EditZones = new List<EditZone>();
            DeletedZones.Clear();
            // Each server zone becomes a new EditZone.
            Zones = (await AzureRemoteService.Azure.Client.RequestZones()).Select(Z => new EditZone(Z)).ToList();
            Logging.WriteLogLine("Found " + Zones.Count + " Zones");
            if ((Zones.Count == 0) && (OriginalZones.Count > 0))
            {
                Logging.WriteLogLine("Zones from server is empty - restoring " + OriginalZones.Count + " zones from before save");
                Zones zones = new Zones { ProgramName = Globals.RATE_WIZARD };
                foreach (EditZone EditZone in OriginalZones)
                {
                    zones.Add(new Zone
                    {
                        Name = EditZone.Name,
                        Abbreviation = EditZone.Abbreviation,
                        SortIndex = EditZone.SortIndex,
                        ZoneId = EditZone.ZoneId
                    });
                }
                // If this call throws, Zones stays empty and nothing below runs.
                await AzureRemoteService.Azure.Client.RequestAddUpdateZones(zones);
                Zones.AddRange(OriginalZones);
            }
            if ((Zones != null) && (Zones.Count > 0))
            {
                Zones = Zones.Where(Z => Z.Name.IsNotNullOrWhiteSpace()).OrderBy(Z => Z.SortIndex).ToList();
                SortedDictionary<string, Zone> sortedZones = new SortedDictionary<string, Zone>();
                Zones zones = new Zones();
                ShaHashesOfZoneNames.Clear();
                foreach (EditZone Zone in Zones)
                {
                    if (!sortedZones.ContainsKey(Zone.Name))
                    {
                        sortedZones.Add(Zone.Name, Zone);
                        EditZones.Add(Zone);
                        zones.Add(Zone);

                        // Hash the name with the final Zone.Name value
                        string sha = Sha512HashString(Zone.Name);
                        if (!ShaHashesOfZoneNames.ContainsKey(Zone.Name))
                        {
                            ShaHashesOfZoneNames.Add(Zone.Name, sha);
                        }
                        else
                        {
                            Logging.WriteLogLine("ERROR - " + Zone.Name + " is already in the dictionary");
                        }
                    }
                }

                // Finish the Normalization - Zones field must be updated to be the edited Zones
                if (Zones.Count > EditZones.Count)
                {
                    // This shouldn't happen, but we can fix it anyway
                    Logging.WriteLogLine("DEBUG Zones.Count " + Zones.Count + " > zones.Count " + EditZones.Count);
                    // Sends the deduplicated list back only when names were dropped.
                    await AzureRemoteService.Azure.Client.RequestAddUpdateZones(zones);
                }
                Zones = EditZones;
                sortedZones = null;
                zones = null;
            }

            if (LoadPriceMatrix)
            {
                // Runs on the UI thread, and Loaded is set even without a View.
                Dispatcher.Invoke(delegate {
                    if (View != null)
                    {
                        View.BuildPriceMatrix(View.GridPriceMatrix, true, true);
                        View.BuildPriceMatrix(View.GridLanePricingMatrix, false, true);
                        View.BuildGridLanePricing();
                        View.BuildPriceMatrix(View.GridLaneTestMatrix, true, false);
                        // 07/29/24 - Only want to repopulate the consolidated zone list on zones retrieval
                        View.PopulateSurchargeZonesList();
                    }
                    Loaded = true;
                });
            }
        }
        /// <summary>
        /// Saves the items, reloads the global rate matrix items, then clears the pending state.
        /// </summary>
        public async Task Execute_SaveRateMatricies(RateMatrixItems Rmis)
        {
            // A null Rmis logs an empty count instead of throwing.
            Logging.WriteLogLine("Saving " + Rmis?.Count + " RateMatrix Items");
            await AzureRemoteService.Azure.Client.RequestAddUpdateRateMatrixItems(Rmis);
            // The pending flags are only cleared after the save and the reload both succeed. If
            // either throws, the changes stay marked as pending.
            await GlobalDataModel.GetRateMatrixItems();
            // These properties are shown in the UI, so they are changed on the dispatcher thread.
            Dispatcher.Invoke(delegate {
                ArePendingRateMatricies = false;
                ModifiedRateNames.Clear();
                SetArePendingChanges(ArePendingChangesBool);
            });
        }
    }

    /// <summary>
    /// Every string defaults to empty and CutoffWeight to zero, so ToString never prints a null.
    /// </summary>
    public class PackageRef
    {
        public string BasePackageName { get; set; } = string.Empty;
        public string AccountId { get; set; } = string.Empty;
        public string CuttoffPackageReference { get; set; } = string.Empty;
        public decimal CutoffWeight { get; set; } = 0;
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("BasePackageName: ").Append(BasePackageName).Append(", ");
            sb.Append("AccountId: ").Append(AccountId).Append(", ");
            sb.Append("CuttoffPackageReference: ").Append(CuttoffPackageReference).Append(", ");
            sb.Append("CutoffWeight: ").Append(CutoffWeight);
            return sb.ToString();
        }
    }
}
