using AzureRemoteService;
using CommandViewModel;
using Ids;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Utils;
using Utils.Windows;
using Xceed.Wpf.Toolkit;
using XamlViewModel.Wpf;
using ViewModels.GlobalData;
using System.ComponentModel;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ViewModels.RateWizard
{
    public partial class RateWizardModel : ViewModelBase
    {
        #region PackageType members

        /// <summary>
        /// Moves a PackageType object from one sort location to another.
        /// </summary>
        /// <param name="pt">PackageType object.</param>
        /// <param name="newSortOrder">New sort order.</param>
        public void MovePackageTypeLocally(PackageType pt, int newSortOrder)
        {

            // Swap the two items.
            Logging.WriteLogLine("Moving PackageType from " + pt.SortOrder.ToString() + " to " + newSortOrder.ToString());

            // Swapping needs both sort orders inside the list. Out-of-range values are only
            // logged, and the list below is still rebuilt from whatever orders the items hold.
            if (newSortOrder >= 0 && newSortOrder < PackageTypeObjects.Count && pt.SortOrder < PackageTypeObjects.Count)
            {
                // The item at the target position takes the moved item's old order. This assumes
                // each item's SortOrder matches its index, so SortOrder can be used as an index.
                PackageTypeObjects[newSortOrder].SortOrder = pt.SortOrder;
                // The sort order is stored as ushort. A negative newSortOrder fails the range test
                // above, so it never reaches this cast.
                PackageTypeObjects[pt.SortOrder].SortOrder = (ushort)newSortOrder;
            }
            else
                Logging.WriteLogLine("ERROR PackageTypeObject.count: " + PackageTypeObjects.Count.ToString() +
                    ", newSortOrder: " + newSortOrder.ToString() + ", pt.SortOrder: " + pt.SortOrder.ToString());

            // Redefine the list to be ordered by sort order.
            SortedDictionary<int, PackageType> sdPackageTypes = new SortedDictionary<int, PackageType>();
            // Rebuild the list ordered by SortOrder, using the dictionary to sort. Null entries
            // are skipped, so they drop out of the list.
            foreach (PackageType at in PackageTypeObjects)
            {
                if (at != null)
                {
                    // When two items share a SortOrder, only the first is kept. The second is
                    // logged and left out of the rebuilt list, so it disappears from
                    // PackageTypeObjects.
                    if (!sdPackageTypes.ContainsKey(at.SortOrder))
                        sdPackageTypes.Add(at.SortOrder, at);
                    else
                    {
                        if (at != null)
                            Logging.WriteLogLine("ERROR sd already contains sortOrder: " + at.SortOrder.ToString());
                    }
                }
            }

            // Now create a new list.
            List<PackageType> eptlist = new List<PackageType>();
            // SortedDictionary enumerates its keys in ascending order, so the new list follows
            // SortOrder. Gaps in the numbering are closed up, so orders 0, 2, 5 become positions
            // 0, 1, 2.
            foreach (int surrogateSortOrder in sdPackageTypes.Keys)
                eptlist.Add(sdPackageTypes[surrogateSortOrder]);

            // Assign PackageTypeObjects to this new list.
            PackageTypeObjects = new List<PackageType>();
            // A fresh list is assigned instead of editing the old one in place, so
            // PackageTypeObjects is replaced as a whole.
            PackageTypeObjects.AddRange(eptlist);

            // Now update the display.
            List<string> PtNames = new List<string>();
            foreach (PackageType pt2 in PackageTypeObjects)
            {
                string formatted = FormatPackageTypeDetailed(pt2);
                PtNames.Add(formatted);
            }

            // Cast the new names as an ObservableCollection.
            ObservableCollection<string> PackageTypes = new ObservableCollection<string>();
            // The collection is filled on the dispatcher thread because it is bound to the list
            // box.
            Dispatcher.Invoke(() =>
            {
                foreach (string s in PtNames)
                {
                    PackageTypes.Add(s);
                }
            }
            );

            // Now assign this ObservableCollection to the PackageTypes property so that the list box will show the new items.
            this.PackageTypes = PackageTypes;
            // Marks package types as unsaved, so the pending-changes indicator stays on until
            // SavePackageTypes clears it.
            ArePendingPackageTypes = true;
            SetArePendingChanges(true);
        }


        /// <summary>
        /// Deletes a PackageType object from the list.  While this just marks the object
        /// as being deleted (sets a flag), saves do not actually delete from the database until 
        /// the user actually clicks the [Save] button.
        /// </summary>
        /// <param name="pt">Package type object to be deleted.</param>
        public void DeletePackageTypeLocally(PackageType pt)
        {
            // Now mark it as deleted and delete it from the list.
            if (pt != null)
            {
                // Items are matched by Description, not by reference. Every entry with the same
                // description is removed together.
                string ptDescription = pt.Description;
                Logging.WriteLogLine("Deleting PackageType: " + ptDescription);

                // Now delete it from the display.
                List<PackageType> list = new List<PackageType>();
                foreach (PackageType atype in PackageTypeObjects)
                {
                    // The passed object, not the matched list entry, is flagged and queued. If
                    // several entries share the description, pt is queued once per match.
                    if (atype.Description == ptDescription)
                    {
                        pt.Deleted = true;
                        PackageTypeObjectsToDelete.Add(pt);
                    }
                    else
                        list.Add(atype);
                }

                // Now update the SortOrder for all packages in the local collection.
                SortedDictionary<int, PackageType> sortedList = new SortedDictionary<int, PackageType>();
                // Renumber the remaining items from 0 so there are no gaps. Removing the item at
                // order 2 from orders 0..4 leaves orders 0..3.
                for (int index = 0; index < list.Count; index++)
                {
                    PackageType ept = list[index];
                    // Only items whose order actually changed are renumbered. SavePackageTypes
                    // sends them to the server when the user clicks Save.
                    if (ept.SortOrder != index)
                    {
                        ept.SortOrder = (ushort)index;
                    }
                    // Keys are the new contiguous indices, so Add never meets a duplicate key.
                    sortedList.Add(index, ept);
                }

                // Assign it back to PackageTypeObjects so it can be properly referenced.
                PackageTypeObjects = new List<PackageType>();
                // The filtered list is used as it is. It is already in its original order, now
                // renumbered.
                PackageTypeObjects.AddRange(list);

                // Now update the display.
                List<string> PtNames = new List<string>();
                foreach (PackageType pt2 in PackageTypeObjects)
                {
                    string formatted = FormatPackageTypeDetailed(pt2);
                    PtNames.Add(formatted);
                }

                // Cast the new names as an ObservableCollection.  This way we will know when we have changed the collection and will refresh the display.
                ObservableCollection<string> PackageTypes = new ObservableCollection<string>();
                Dispatcher.Invoke(() =>
                {
                    foreach (string s in PtNames)
                    {
                        PackageTypes.Add(s);
                    }
                }
                );

                // Now assign this ObservableCollection to the PackageTypes property so that the list box will show the new items.
                this.PackageTypes = PackageTypes;

                // The deletion is only held locally until SavePackageTypes runs, which is what
                // clears the pending flag.
                ArePendingPackageTypes = true;
                SetArePendingChanges(true);                
            }
        }


        /// <summary>
        /// Saves all the new package types in this field to the system.
        /// </summary>
        public void SavePackageTypes()
        {
            Logging.WriteLogLine("Saving PackageTypes");
            // Waits for the async work to finish, so the caller blocks until every request is
            // done. Calling this on the UI thread blocks the UI for that time.
            Task.WaitAll(Task.Run(async () =>
            {
                // Any failure is caught and shown below. The pending flags then stay set, so the
                // user can try again.
                try
                {
                    // First save all the normal package types.
                    foreach (PackageType userPt in PackageTypeObjects)
                    {
                        Logging.WriteLogLine("Saving PackageType: " + userPt.Description);

                        // Adds and updates use the same request. The server tells them apart by
                        // the object's contents.
                        await AzureRemoteService.Azure.Client.RequestAddUpdatePackageType(userPt);

                    }

                    // Now delete all the package types that are pending deletion.
                    foreach (PackageType userPt in PackageTypeObjectsToDelete)
                    {
                        Logging.WriteLogLine("Deleting PackageType: " + userPt.Description);

                        // Deleted items are sent through the add/update request too. They carry
                        // Deleted = true, which was set in DeletePackageTypeLocally.
                        await AzureRemoteService.Azure.Client.RequestAddUpdatePackageType(userPt);

                    }
                    // The delete queue is cleared only after every request has succeeded. If an
                    // exception is thrown, the queue is kept for the next save.
                    PackageTypeObjectsToDelete = new List<PackageType>();

                    // Now reload the global list of package types just in case the user hits cancel now.  Any new ones will not be lost.
                    await GlobalDataModel.GetPackageTypes();
                    // Emptied so GetPackageTypes takes the reloaded types, with the ids the server gave new ones
                    PackageTypeObjects = new List<PackageType>();

                    // Now update the display.
                    ObservableCollection<string> Pts = GetPackageTypes();
                    // Refreshes the display from the reloaded global data rather than from the
                    // local list.
                    PackageTypes = Pts;

                    // ArePendingPackageTypes is cleared before the overall flag is recomputed, so
                    // the recomputation sees it as false.
                    ArePendingPackageTypes = false;
                    // Passing ArePendingChangesBool recomputes the overall flag from the remaining
                    // pending sections, instead of forcing it on or off.
                    SetArePendingChanges(ArePendingChangesBool);
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown: " + E);
                    // E is the exception object itself, so the dialog shows its full text,
                    // including the stack trace.
                    Dispatcher.BeginInvoke(new Action(() => MessageBox.Show("Error Saving Package Types:\n" + E, "Error", MessageBoxButton.OK)));
                }
            })
            );
        }


        /// <summary>
        /// Replaces the PackageType locally so we can show the user what they have changed.  This does not save
        /// to the server, but only changes the view.
        /// </summary>
        /// <param name="pt">Updated PackageType object.</param>
        private void UpdateLocalPackageType(PackageType pt)
        {
            // Update the local package type to match.
            string name = pt.Description;
            Logging.WriteLogLine("Updating " + name);

            // Description is the identity key. An edit that changes the description therefore adds
            // a new entry instead of replacing the old one.
            bool bFound = false;
            for (int index = 0; index < PackageTypeObjects.Count; index++)
            {
                PackageType eptype = PackageTypeObjects[index];
                if (eptype.Description == name)
                {
                    bFound = true;
                    // The first match is replaced in place, so the item keeps its position in the
                    // list.
                    PackageTypeObjects[index] = pt;
                    break;
                }
            }

            // If we didn't find a match then this is a new package type.
            if (!bFound)
            {
                // A new package type is appended at the end, whatever its SortOrder is.
                PackageTypeObjects.Add(pt);
            }

            // Redefine the list.
            List<string> PtNames = new List<string>();
            foreach (PackageType at in PackageTypeObjects)
            {
                string formatted = FormatPackageTypeDetailed(at);
                PtNames.Add(formatted);
            }

            // Cast the new names as an ObservableCollection.  This way we will know when we have changed the collection and will refresh the display.
            ObservableCollection<string> PackageTypes = new ObservableCollection<string>();
            // Same dispatcher step as in MovePackageTypeLocally. The bound collection is filled on
            // the UI thread.
            Dispatcher.Invoke(() =>
            {
                foreach (string s in PtNames)
                {
                    PackageTypes.Add(s);
                }
            }
            );

            // Now assign this ObservableCollection to the PackageTypes property so that the list box will show the new items.
            this.PackageTypes = PackageTypes;

            ArePendingPackageTypes = true;
            SetArePendingChanges(true);
        }
        

        /// <summary>
        /// Replaces the package type locally, or adds it if it is new.
        /// </summary>
        /// <param name="pt">Updated PackageType object.</param>
        public bool AddUpdatePackageType(PackageType pt)
        {
            // This always returns true. A failure shows up as an exception, not as a false result.
            bool success = true;
            Logging.WriteLogLine("Adding/Updating Package Type: " + pt.Description);

            // Only the local list changes here. SavePackageTypes does the actual save.
            UpdateLocalPackageType(pt);

            return success;
        }


        /// <summary>
        /// Executes the command to show help for the package types.
        /// </summary>
        public void Execute_ShowHelpPackageType()
        {
            Logging.WriteLogLine("Opening " + HelpUriPackageType);
            Uri uri = new Uri(HelpUriPackageType);
            // Opening the absolute URI with the shell sends it to the default browser. The Uri
            // constructor throws if HelpUriPackageType is not a valid absolute URI.
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
        }

        #endregion // PackageType members



        #region Zone members

        /// <summary>
        /// All current zones.
        /// </summary>
        public List<EditZone> Zones
        {
            // Starts empty; GetZones fills it when the model is initialised.
            get { return Get(() => Zones, new List<EditZone>()); }
            set { Set(() => Zones, value); }
        }


        /// <summary>
        /// Original zones - this is to capture the user's original changes.
        /// </summary>
        public List<EditZone> OriginalZones
        {
            get { return Get(() => OriginalZones, new List<EditZone>()); }
            set { Set(() => OriginalZones, value); }
        }

        
        /// <summary>
        /// Are we editing a Zone?
        /// </summary>
        public bool IsEditingZone
        {
            get { return Get(() => IsEditingZone, false); }
            set { Set(() => IsEditingZone, value); }
        }


        /// <summary>
        /// Are we editing a new Zone?
        /// </summary>
        public bool IsNewZone
        {
            get { return Get(() => IsNewZone, false); }
            set { Set(() => IsNewZone, value); }
        }


        /// <summary>
        /// Is the zone text box read only?
        /// </summary>
        public bool IsZoneTextBoxReadOnly
        {
            // The default follows IsEditingZone only until a value is set. After that the stored
            // value is used.
            get { return Get(() => IsZoneTextBoxReadOnly, !IsEditingZone); }
            set { Set(() => IsZoneTextBoxReadOnly, value); }
        }


        /// <summary>
        /// Currently edited Zone.
        /// </summary>
        public EditZone CurrentlyEditedZone
        {
            // The default is a new, empty EditZone, so reading this property does not return null
            // until something sets it to null.
            get { return Get(() => CurrentlyEditedZone, new EditZone()); }
            set { Set(() => CurrentlyEditedZone, value); }
        }


        /// <summary>
        /// Currently selected zone name.
        /// </summary>
        public string SelectedZoneName
        {
            get { return Get(() => SelectedZoneName, ""); }
            set { Set(() => SelectedZoneName, value); }
        }


        /// <summary>
        /// Currently selected zone abbreviation.
        /// </summary>
        public string SelectedZoneAbbreviation
        {
            get { return Get(() => SelectedZoneAbbreviation, ""); }
            set { Set(()=>SelectedZoneAbbreviation, value); }
        }


        /// <summary>
        /// Currently selected zone sort index
        /// </summary>
        public int SelectedZoneSortIndex
        {
            get { return Get(() => SelectedZoneSortIndex, 0); }
            set { Set(() => SelectedZoneSortIndex, value); }
        }


        /// <summary>
        /// Currently selected zone sort order to be displayed (One plus the Zone Sort Index).
        /// </summary>
        public string SelectedSortOrder
        {
            get { return Get(() => SelectedSortOrder, ""); }
            set { Set(() => SelectedSortOrder, value); }
        }

        /// <summary>
        /// The [Help] button Uri for the zones frame
        /// </summary>
        public string HelpUriZones
        {
            get { return Get(() => HelpUriZones, "https://wiki.example/wiki/spaces/I2P/pages/644186113/How+to+use+Rate+Wizard"); }
        }


        /// <summary>
        /// Converts the specified string value to a SHA-512 hash.
        /// </summary>
        /// <param name="src">A string containing text to be hashed.</param>
        /// <returns>A string containing the SHA-512 hash value for the specifed string.</returns>
        private string Sha512HashString(string src)
        {
            StringBuilder sb = new StringBuilder();
            // The SHA-512 hash is 64 bytes, so the result is 128 hex characters.
            SHA512 sha512 = SHA512.Create();

            byte[] bytes = Encoding.UTF8.GetBytes(src);
            byte[] hash = sha512.ComputeHash(bytes);

            foreach (byte b in hash)
            {
                // Each byte becomes two lowercase hex characters, with a leading zero where
                // needed. For example, 10 becomes "0a".
                sb.Append(string.Format("{0:x2}", b));
            }

            return sb.ToString();
        }


        /// <summary>
        /// Saves all the zones for this service provider.
        /// </summary>
        public void Execute_SaveZones(bool showDialog=true)
        {
            Logging.WriteLogLine("Saving Zones");

            // This blocks the caller until the save and the reload finish. The dialog below uses
            // Dispatcher.Invoke from inside the task, so calling this on the UI thread can
            // deadlock.
            Task.WaitAll(Task.Run(async () =>
            {
                // Sort indices are renumbered before the zones are collected, so the server
                // receives contiguous orders.
                SetZoneSortOrders();

                // Remove any existing Zones, they are obsolete.
                OriginalZones.Clear();

                // Deletions are sent by zone name, so names must identify zones uniquely.
                ZoneNameList ToDelete = new ZoneNameList() { ProgramName = Globals.RATE_WIZARD };
                Zones ToUpdate = new Zones() { ProgramName = Globals.RATE_WIZARD };
                // Tracks names already queued. Only the first zone with a given name is sent.
                // Blank names are skipped, and skipped zones are not kept in OriginalZones.
                HashSet<string> HashSet = new HashSet<string>();

                // I have no idea why I have to go through this little three-step (delete, add and update) to update the DB with just the
                // sort order having been changed.
                foreach (EditZone DeletedZone in DeletedZones)
                {
                    ToDelete.Add(DeletedZone.Name);
                }

                foreach (EditZone Zone in Zones)
                {
                    if (Strings.IsNotNullOrWhiteSpace(Zone.Name) && !HashSet.Contains(Zone.Name))
                    {
                        HashSet.Add(Zone.Name);
                        ToUpdate.Add(Zone);
                        OriginalZones.Add(Zone);
                    }
                }
                // Deletions go before add/update, so a zone deleted and re-added under the same
                // name is recreated rather than removed afterwards.
                if (ToDelete.Count>0)
                    await AzureRemoteService.Azure.Client.RequestDeleteZones(ToDelete);
                if (ToUpdate.Count > 0)
                    await AzureRemoteService.Azure.Client.RequestAddUpdateZones(ToUpdate);

                // Now refresh the list.
                ArePendingZones = false;
                SetArePendingChanges(ArePendingChangesBool);
                // LoadPriceMatrix is reset after zones change.
                LoadPriceMatrix = false;
                await GlobalDataModel.GetZoneNames();
                // The result is discarded. Zones is not reassigned here, so the displayed list is
                // not replaced by this call.
                GetZones();

                // showDialog = false lets callers save without the confirmation box.
                if (showDialog)
                {
                    // We need to assemble on the UI thread, so we have to do the warning here.
                    Dispatcher.Invoke( () =>
                    {
                        string msgHeader = FindStringResource("RateWizardTabZoneSavedTitle");
                        string msgText = FindStringResource("RateWizardTabZoneSaved");
                        MessageBox.Show(msgText, msgHeader, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    );
                }
            })
            );
        }


        /// <summary>
        /// Since the new rate wizard doesn't allow changing the sort order, just go through the list and update.
        /// </summary>
        private void SetZoneSortOrders()
        {
            int i = 0;
            foreach (EditZone z in Zones)
            {
                // Zones marked for deletion get no index, so the others are numbered 0..n-1 with
                // no gaps.
                if (z.EditAction != EditZone.EDIT_ACTION.DELETE)
                    z.SortIndex = i++;
            }
        }

        /// <summary>
        /// Executes the command to show help for the zones.
        /// </summary>
        public void Execute_ShowHelpZones()
        {
            Logging.WriteLogLine("Opening " + HelpUriZones);
            Uri uri = new Uri(HelpUriZones);
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
        }


        /// <summary>
        /// Moves an Zone object from one sort location to another.
        /// </summary>
        /// <param name="zone">Zone object.</param>
        /// <param name="newSortOrder">New sort order.</param>
        public void MoveZoneLocally(Zone zone, int newSortOrder)
        {
            // As with package types, this assumes each zone's SortIndex equals its position in
            // Zones. Nothing checks the range, so an out-of-range index throws.
            Zones[newSortOrder].SortIndex = zone.SortIndex;
            Zones[zone.SortIndex].SortIndex = (ushort)newSortOrder;
            Dispatcher.Invoke(delegate
                    {
                        // The list is rebuilt ordered by the swapped indices. OrderBy is stable,
                        // so equal indices keep their relative order.
                        List<EditZone> newList =  Zones.OrderBy(x => x.SortIndex).ToList<EditZone>();
                        // Assigning a new list, rather than sorting in place, is what makes the
                        // binding see the change.
                        Zones = newList;
                        string msg = string.Empty;
                        foreach (EditZone z in Zones)
                        {
                            msg += z.Name+" (SortIndex: "+z.SortIndex.ToString()+"), ";
                        }
                        Logging.WriteLogLine("Sorted zones: "+msg);
                        ArePendingZones = true;
                        SetArePendingChanges(true);
                    }
            );
        }









        /// <summary>
        /// Replaces the zones with a new one or adds a new zone based on whether this zone exists or not.
        /// </summary>
        public string AddUpdateZoneLocally()
        {
            string errorMessage = string.Empty;
            List<EditZone> CheckAgainst = new List<EditZone>();
            CheckAgainst.AddRange(Zones);
            // When editing, the edited zone is left out of the check, so keeping its own name or
            // abbreviation is not reported as a duplicate.
            if (!IsNewZone)
            {
                CheckAgainst.Remove(CurrentlyEditedZone);
            }
            foreach (EditZone ez in CheckAgainst)
            {
                // The name is trimmed before comparing, but the abbreviation below is compared
                // untrimmed, even though it is trimmed when stored.
                if (ez.Name == SelectedZoneName.Trim())
                {
                    // The name check runs first. A zone that clashes on both name and abbreviation
                    // is reported only as a duplicate name.
                    errorMessage = (string)System.Windows.Application.Current.TryFindResource("RateWizardTabZoneErrorDuplicateName");
                    break;
                }
                else if (ez.Abbreviation == SelectedZoneAbbreviation)
                {
                    errorMessage = (string)System.Windows.Application.Current.TryFindResource("RateWizardTabZoneErrorDuplicateAbbreviation");
                    break;
                }
            }

            // An empty message means no duplicate was found, so the zone can be stored.
            if (Strings.IsNullOrWhiteSpace(errorMessage))
            {
                // Not a dup, go ahead and add it in.
                EditZone editZone = new EditZone() { EditAction = EditZone.EDIT_ACTION.NEW, Name = SelectedZoneName.Trim(), Abbreviation = SelectedZoneAbbreviation.Trim(), SortIndex = SelectedZoneSortIndex };
                // The default for CurrentlyEditedZone is a new EditZone, so the else branch runs
                // only if the property was set to null explicitly.
                if (CurrentlyEditedZone != null)
                    editZone.ZoneId = CurrentlyEditedZone.ZoneId;
                else
                    editZone.SortIndex = Zones.Count;
                // A new or edited zone is added with EditAction NEW, whether or not it already
                // exists on the server.
                CheckAgainst.Add(editZone);
                // OrderBy keeps the list in sort order, so an edited zone goes back to its index
                // instead of to the end.
                CheckAgainst = CheckAgainst.OrderBy(x => x.SortIndex).ToList<EditZone>();

                Dispatcher.Invoke(() =>
                    {
                        Zones = CheckAgainst;
                    }
                );
                ArePendingZones = true;
                SetArePendingChanges(true);
            }
            return errorMessage;
        }


        /// <summary>
        /// Deletes the Zone from the system - this is currently (as requested by the client) only for the currently
        /// selected zone.
        /// </summary>
        /// <param name="zone">Zone to be deleted.</param>
        public void DeleteZoneLocally(EditZone zone)
        {
            Logging.WriteLogLine("Deleting from local list: " + zone.Name + " (" + zone.Abbreviation + "), SortIndex: "+zone.SortIndex.ToString());

            // Create a copy of the Zones list minus the specified item.
            List<EditZone> Copy = new List<EditZone>();
            int sortOrder = 0;

            // The zone is flagged and kept in DeletedZones, so Execute_SaveZones can send its name
            // to the server for deletion.
            zone.EditAction = EditZone.EDIT_ACTION.DELETE;
            DeletedZones.Add(zone);
            foreach (EditZone z in Zones)
            {
                // Matching is by name. The remaining zones are renumbered 0..n-1 in their current
                // order.
                if (z.Name != zone.Name)
                {
                    z.SortIndex = sortOrder++;
                    Copy.Add(z);
                }
            }

            Dispatcher.Invoke(() =>
            {
                // The list is replaced on the UI thread so the binding picks up the new list.
                Zones = Copy;
            }
            );

            ArePendingZones = true;
            SetArePendingChanges(true);

        }

        #endregion // Zone members


        #region Matrix members

        /// <summary>
        /// The price grid starts locked. Unlocking it allows edits to rates.
        /// </summary>
        public bool IsPriceMatrixLocked 
        {
            get { return Get(() => IsPriceMatrixLocked, true); }
            set { Set(() => IsPriceMatrixLocked, value); }
        }


        /// <summary>
        /// Called when the price matrix lock state changes.
        /// </summary>
        [DependsUpon(nameof(IsPriceMatrixLocked))]
        public void WhenIsPriceMatrixLockedChanges()
        {
            Logging.WriteLogLine("DEBUG IsPriceMatrixLocked: " + IsPriceMatrixLocked);
            // Now update the wording on the [Lock] button and the text showing
            // whether it is currently locked or not.
            PriceMatrixLockUnlockLabelContent = IsPriceMatrixLocked ? FindStringResource("RateWizardTabPriceMatrixLabelLocked") : FindStringResource("RateWizardTabPriceMatrixLabelUnlocked");
            PriceMatrixLockButtonContent = IsPriceMatrixLocked ? FindStringResource("RateWizardTabPriceMatrixButtonUnlock") : FindStringResource("RateWizardTabPriceMatrixButtonLock");
            // Red means locked and green means unlocked, matching the label texts set above.
            PriceMatrixLockButtonBackground = IsPriceMatrixLocked ? Brushes.Red: Brushes.Green;

            // Locking discards the record of modified rates and hides the modified message. Rates
            // have to be saved before locking, or the changes stop being tracked.
            if (IsPriceMatrixLocked)
            {
                // Once you lock it in, you are supposed to save right away or your changes will be lost, so clear this out.
                ModifiedRateNames.Clear();

                // Force the modified message not to be shown any longer.
                ArePendingRateMatricies = false;
            }
        }


        /// <summary>
        /// The label content showing whether the pricing matrix is locked for editing.
        /// </summary>
        public string PriceMatrixLockUnlockLabelContent
        {
            get { return Get(() => PriceMatrixLockUnlockLabelContent, FindStringResource("RateWizardTabPriceMatrixLabelLocked")); }
            set { Set(() => PriceMatrixLockUnlockLabelContent, value); }
        }


        /// <summary>
        /// The button content showing whether the button when clicked will lock or unlock.
        /// </summary>
        public string PriceMatrixLockButtonContent
        {
            get { return Get(() => PriceMatrixLockButtonContent, FindStringResource("RateWizardTabPriceMatrixButtonUnlock")); }
            set { Set(() => PriceMatrixLockButtonContent, value); }
        }



        /// <summary>
        /// The background color of the matrix lock/unlock button which is set at locked.
        /// </summary>
        public Brush PriceMatrixLockButtonBackground
        {
            get { return Get(() => PriceMatrixLockButtonBackground, Brushes.Red); }
            set { Set(() => PriceMatrixLockButtonBackground, value); }
        }


        /// <summary>
        /// The lines to show for the action combo box.
        /// </summary>
        public ObservableCollection<string> ComboActionLines
        {
            get { return Get(() => ComboActionLines, GetActionLines); }
            set { Set(() => ComboActionLines, value); }
        }


        /// <summary>
        /// Gets the list of lines for the action combo box.
        /// </summary>
        public ObservableCollection<string> GetActionLines()
        {
            // The blank entry is part of the list, so positions matter. Code that uses the
            // selected index has to allow for it.
            ObservableCollection<string> oc = new ObservableCollection<string>()
            {
                FindStringResource("RateWizardTabPriceMatrixComboActionInitializeValues"),
                FindStringResource("RateWizardTabPriceMatrixComboActionAddToValues"),
                FindStringResource("RateWizardTabPriceMatrixComboActionMultiplyValuesBy"),
                " ",
                FindStringResource("RateWizardTabPriceMatrixComboActionInitializeTo"),
            };

            return oc;
        }


        /// <summary>
        /// The currently selected package type for viewing the rate matrix.
        /// </summary>
        public string SelectedPackageTypeForMatrix
        {
            get { return Get(() => SelectedPackageTypeForMatrix, ""); }
            set { Set(() => SelectedPackageTypeForMatrix, value); }
        }


        /// <summary>
        /// The currently selected service level for viewing the rate matrix.
        /// </summary>
        public string SelectedServiceLevelForMatrix
        {
            get { return Get(() => SelectedServiceLevelForMatrix, ""); }
            set { Set(() => SelectedServiceLevelForMatrix, value); }
        }


        /// <summary>
        /// Called when the selected package or service level changes for the matrix.
        /// </summary>
        [DependsUpon(nameof(SelectedPackageTypeForMatrix))]
        [DependsUpon(nameof(SelectedServiceLevelForMatrix))]
        public void WhenSelectedPackageOrServiceLevelForMatrixChanges()
        {
            // Sometimes this event is called before the SdRates has been loaded, causing a crash when trying to do the below.
            if (SdRates.Count > 0 && Strings.IsNotNullOrWhiteSpace(SelectedServiceLevelForMatrix) && Strings.IsNotNullOrWhiteSpace(SelectedPackageTypeForMatrix))
            {
                // The checks run first so nothing is loaded before SdRates is filled or while
                // either selection is empty.
                Dispatcher.Invoke(() =>
                    {
                        // First check to see if the user changed the values without hitting lock before switching.
                        if (!IsPriceMatrixLocked)
                            CheckMatrixForModification();
                        LoadSelectedRates();
                        // This runs after LoadSelectedRates, so the current pair is rebuilt from
                        // the new selection.
                        LoadActivePackageServicePairs(); // This will remove it from the available service package list.
                    }
                );
            }
        }

        /// <summary>
        /// The selected action from the combo box for the rate matrix view.
        /// </summary>
        public string SelectedActionForMatrix
        {
            // The default is the first action line, so reading this property before anything is
            // selected builds ComboActionLines.
            get { return Get(() => SelectedActionForMatrix, ComboActionLines[0]); }
            set { Set(() => SelectedActionForMatrix, value); }
        }

        /// <summary>
        /// The user-specified value to add, multiply or initialize the set of rates.
        /// </summary>
        public decimal ActionValue
        {
            get { return Get(() => ActionValue, decimal.Zero); }
            set { Set(() => ActionValue, value); }
        }


        /// <summary>
        /// Holds the currently selected local rates, filtered based on package and service short code.
        /// </summary>
        public List<RateMatrixItem> RateMatrixItems
        {
            get { return Get(() => RateMatrixItems, new List<RateMatrixItem>()); }
            set { Set(() => RateMatrixItems, value); }
        }


        /// <summary>
        /// Reloads the package/service pairs that have rates, leaving out the currently selected one.
        /// </summary>
        public void LoadActivePackageServicePairs()
        {
            // ActivePackageServicePairs is changed on the UI thread because it is bound.
            Dispatcher.Invoke(() =>
            {
                // The current pair is identified by its formatted rate name, and that pair is left
                // out of the list.
                string currentRateName = FormatRateName(false);
                ActivePackageServicePairs.Clear();
                foreach (string rateName in SdRates.Keys)
                {
                    if (rateName != currentRateName)
                        ActivePackageServicePairs.Add(rateName);
                }
            }
            );
        }


        #endregion // Matrix members


    }
}
