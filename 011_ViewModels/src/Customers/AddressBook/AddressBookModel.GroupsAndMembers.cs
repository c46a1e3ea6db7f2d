/*
 * Manages address-book groups and geocoding for the address-book view model. Group editing runs
 * through bound properties: Execute_ModifyGroup loads a group's members into GroupAddressNames,
 * the add and remove commands swap in rebuilt lists, and Execute_SaveGroup hands the list to
 * SaveGroup. SaveGroup compares that list with the server membership and sends only the entries to
 * delete and to add. New group numbers come from GetNextGroupNumber, which picks the lowest number
 * that is free both locally and on the server. Server calls usually run on Task.Run threads and
 * return through Dispatcher.Invoke for message boxes and LoadGroups. GeolocateAddress queries the
 * Bing Maps REST Locations service and reads the first returned point.
 */
using System.Collections;
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Utils;
using Utils.Windows;
using Xceed.Wpf.Toolkit;
using XamlViewModel.Wpf;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using Protocol.Data;
using AzureRemoteService;

namespace ViewModels.Customers.AddressBook
{
    public partial class AddressBookModel
    {
        /// <summary>
        /// Matches the name against AllGroups without regard to case, using the current culture.
        /// The returned flag is true when a group with that description already exists. In that
        /// case only the error box is shown. Otherwise creation is started on a background task,
        /// and the method returns false before the server call completes.
        /// </summary>
        private bool CreateGroup(string groupName)
        {
            bool createGroup = false;
            foreach (var cag in AllGroups)
            {
                if (string.Equals(cag.Description, groupName, StringComparison.CurrentCultureIgnoreCase))
                {
                    createGroup = true;
                    break;
                }
            }

            if (!createGroup)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        // Also stores the number in NextGroupNumber, so the new group carries the
                        // number just computed.
                        var nextGroup = await GetNextGroupNumber();
                        NextGroupNumber = nextGroup;

                        var Cag = new CompanyAddressGroup() { Description = groupName, GroupNumber = NextGroupNumber };
                        await Azure.Client.RequestAddUpdateCompanyAddressGroup(Cag);
                        string Title = (string)Application.Current.TryFindResource("AddressBookGroupsGroupCreatedTitle");
                        string Message = (string)Application.Current.TryFindResource("AddressBookGroupsGroupCreated");
                        Message = Message.Replace("@1", groupName);
                        // Message box and LoadGroups run on the UI thread, and the outer task
                        // waits for the reload to finish.
                        await Dispatcher.Invoke(async () =>
                        {
                            MessageBox.Show(Message, Title, MessageBoxButton.OK, MessageBoxImage.Information);
                            groupName = string.Empty;
                            await LoadGroups();
                        });
                    }
                    catch (Exception e)
                    {
                        Logging.WriteLogLine("Exception thrown: " + e);
                    }
                });
            }
            else
            {
                string Title = (string)Application.Current.TryFindResource("AddressBookGroupsErrorGroupAlreadyExistsTitle");
                string Message = (string)Application.Current.TryFindResource("AddressBookGroupsErrorGroupAlreadyExists");
                Message = Message.Replace("@1", groupName);
                Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }

            return createGroup;
        }

        /// <summary>
        /// Returns -1 when the server list cannot be fetched or is null, because the search loop
        /// only runs with a server list. Example: local numbers {0,1,3} and server numbers {0,1,2}
        /// skip 0 to 3 and return 4.
        /// </summary>
        private async Task<int> GetNextGroupNumber()
        {
            // find the next available group number
            int groupNumber = -1;

            // get a list of groups on this system
            var hsLocal = new HashSet<int>();
            // Local numbers come from Groups, not AllGroups, so only groups in that collection
            // reserve numbers here.
            foreach (var cag in Groups)
            {
                hsLocal.Add(cag.GroupNumber);
            }

            // get a list of group numbers on the server
            CompanyAddressGroups cags = null;
            try
            {
                cags = await Azure.Client.RequestGetCompanyAddressGroups();
            }
            catch (Exception e)
            {
                Logging.WriteLogLine("Exception thrown: " + e);
            }
            if (cags != null)
            {
                var hsRemote = new HashSet<int>();
                foreach (var cag in cags)
                {
                    hsRemote.Add(cag.GroupNumber);
                }

                // Find the next available number
                for (int i = 0; i < int.MaxValue; i++)
                {
                    if (!hsRemote.Contains(i) && !hsLocal.Contains(i))
                    {
                        groupNumber = i;
                        break;
                    }
                }
            }

            return (groupNumber);
        }

        public List<ExtendedCompanyAddress> SelectedAddresses { get => Get(() => SelectedAddresses, new List<ExtendedCompanyAddress>()); set => Set(() => SelectedAddresses, value); }

        /// <summary>
        /// Builds a new list and assigns it, so the bound property receives a new instance instead
        /// of a modified one. Company names are compared with ordinal equality. Example:
        /// GroupAddressNames [A] with selection [A, B] gives [A, B], and the skip for A is logged.
        /// </summary>
        public void Execute_AddSelectedToGroup()
        {
            if (SelectedAddresses.Count > 0)
            {
                List<string> newNames = new List<string>();

                newNames.AddRange(GroupAddressNames);

                foreach (var ca in SelectedAddresses)
                {
                    if (!newNames.Contains(ca.Ca.CompanyName))
                        newNames.Add(ca.Ca.CompanyName);
                    else
                        Logging.WriteLogLine("Skipping " + ca.Ca.CompanyName + " - already in list");
                }

                GroupAddressNames = newNames;
            }
        }

        /// <summary>
        /// Keeps every name not in SelectedGroupMembers, so all copies of a selected name are
        /// dropped. An empty selection leaves the list untouched.
        /// </summary>
        public void Execute_RemoveSelectedFromGroup()
        {
            if (SelectedGroupMembers.Count > 0)
            {
                List<string> newNames = new List<string>();
                foreach (var name in GroupAddressNames)
                {
                    if (!SelectedGroupMembers.Contains(name))
                        newNames.Add(name);
                }
                GroupAddressNames = newNames;
            }
        }

        public List<string> SelectedGroupMembers { get => Get(() => SelectedGroupMembers, new List<string>()); set => Set(() => SelectedGroupMembers, value); }
        public List<string> GroupAddressNames { get => Get(() => GroupAddressNames, new List<string>()); set => Set(() => GroupAddressNames, value); }

        /// <summary>
        /// Writes the whole current member list to the log, one name per line, as a debug trace.
        /// </summary>
        public void WhenGroupAddressNamesChanges()
        {
            var sb = new StringBuilder();
            foreach (var s in GroupAddressNames)
                sb.Append(s).Append("\n");

            Logging.WriteLogLine("DEBUG\n" + sb);
        }

        public string SelectedGroup { get => Get(() => SelectedGroup, ""); set => Set(() => SelectedGroup, value); }

        /// <summary>
        /// Marked as depending on SelectedGroup. It is true only for a selection that has visible
        /// characters.
        /// </summary>
        [DependsUpon(nameof(SelectedGroup))]
        public bool IsSelectedGroupPopulated() => (SelectedGroup.IsNotNullOrWhiteSpace());

        /// <summary>
        /// Tab 0 is the group list and tab 1 is the group editor, as set by the modify, save and
        /// cancel commands.
        /// </summary>
        public int SelectedGroupTab { get => Get(() => SelectedGroupTab, 0); set => Set(() => SelectedGroupTab, value); }

        /// <summary>
        /// Switches to the edit tab straight away, then loads the members in the background.
        /// The bound list is first replaced with an empty one. Only a non-empty server
        /// result replaces the list, sorted ordinally with the default comparer. An empty group
        /// leaves the empty list in place.
        /// </summary>
        public void Execute_ModifyGroup()
        {
            if (SelectedGroup.IsNotNullOrWhiteSpace())
            {

                Logging.WriteLogLine("Modifying " + SelectedGroup);
                SelectedGroupTab = 1;

                Task.Run(async () =>
               {
                   // GetGroupForName strips any tab suffix from the displayed name before
                   // matching.
                   var cag = GetGroupForName(SelectedGroup);
                   // Cleared before the server call, so the editor never shows the previously
                   // edited group's members while loading.
                   GroupAddressNames = new List<string>();
                   if (cag != null)
                   {
                       var addressGroups = await Azure.Client.RequestGetCompaniesWithinAddressGroup(cag.GroupNumber);
                       if (addressGroups != null)
                       {
                           // Only the first returned entry's Companies is read. Example:
                           // ["Zeta","alpha","Beta"] orders ordinally to ["Beta","Zeta","alpha"].
                           if (addressGroups.Count > 0 && addressGroups[0].Companies.Count > 0)
                           {
                               GroupAddressNames = addressGroups[0].Companies.OrderBy((C) => C).ToList();
                           }
                       }
                   }
               });
            }
        }

        /// <summary>
        /// Runs the save first, then resets the editing state and returns to the group list tab.
        /// The reset order relies on SaveGroup having already used SelectedGroup and
        /// GroupAddressNames.
        /// </summary>
        public async void Execute_SaveGroup()
        {
            await SaveGroup(SelectedGroup, GroupAddressNames);
            SelectedGroup = string.Empty;
            GroupAddressNames = new List<string>();
            NewGroupDescription = string.Empty;
            SelectedGroupTab = 0;
        }

        /// <summary>
        /// IsImporting stays true for the whole save and is reset in the finally block, even when a
        /// server call throws.
        /// </summary>
        private async Task SaveGroup(string group, List<string> names, bool showMessage = true)
        {
            IsImporting = true;

            try
            {
                // Works from a snapshot, so later changes to the caller's list do not affect the
                // save.
                var copyOfNames = new List<string>();
                copyOfNames.AddRange(names);

                Logging.WriteLogLine("Saving Group " + group + " with " + copyOfNames.Count + " Address(es)");

                CompanyAddressGroup Cag = GetGroupForName(group);

                // An empty name list for a group that does not exist yet sends nothing to the
                // server. For an existing group, all current members are removed.
                if (copyOfNames.Count > 0 || Cag != null)
                {
                    // A missing group is created first with a fresh number, so the membership
                    // calls below always have a group number.
                    if (Cag == null)
                    {
                        //
                        // Create the group, if it doesn't exist
                        //
                        Cag = new CompanyAddressGroup() { Description = group, GroupNumber = await GetNextGroupNumber() };
                        await Azure.Client.RequestAddUpdateCompanyAddressGroup(Cag);

                    }
                    var groupNumber = Cag.GroupNumber;

                    //
                    // Group exists now; modify its contents
                    //

                    var addressGroups = await Azure.Client.RequestGetCompaniesWithinAddressGroup(groupNumber);

                    // The diff runs only when the server returns at least one entry. Only the
                    // first entry's Companies is taken as the current membership.
                    if (addressGroups != null)
                    {
                        if (addressGroups.Count > 0)
                        {
                            var current = new List<string>(addressGroups[0].Companies);

                            // Removals are sent before additions, one server request per name,
                            // each shown through ShowImportProgress.
                            var (toRemove,toAdd) = GetDifferencesForGroupMembership(current, copyOfNames);
                            if (toRemove.Count > 0)
                            {
                                foreach (var remove in toRemove)
                                {
                                    Logging.WriteLogLine("Removing " + remove + " from group " + group);
                                    ShowImportProgress("(Removing From Group) " + remove);

                                    var cage = new CompanyAddressGroupEntry { CompanyName = remove, GroupNumber = groupNumber };
                                    await Azure.Client.RequestDeleteCompanyAddressGroupEntry(cage);
                                }
                            }

                            //
                            // add addresses that aren't in the group already
                            //
                            if (toAdd.Count > 0)
                            {
                                foreach (var add in toAdd)
                                {
                                    Logging.WriteLogLine("Adding " + add + " to group " + group);
                                    ShowImportProgress("(Adding To Group) " + add);
                                    var cage = new CompanyAddressGroupEntry { CompanyName = add, GroupNumber = groupNumber };
                                    await Azure.Client.RequestAddCompanyAddressGroupEntry(cage);
                                }
                            }
                        }
                    }
                }

                // With showMessage false, the confirmation, field reset and group reload are all
                // skipped.
                if (showMessage)
                {
                    string Title = (string)Application.Current.TryFindResource("AddressBookGroupsGroupSavedTitle");
                    string Message = (string)Application.Current.TryFindResource("AddressBookGroupsGroupSaved");

                    // strip of a potential tab and the group size appended to the name
                    string SelectedGroupTmp = group;
                    // Cuts the display name at the first tab, so "Clients\t(12)" is shown as
                    // "Clients".
                    if (SelectedGroupTmp.Contains("\t"))
                        SelectedGroupTmp = SelectedGroupTmp.Substring(0, SelectedGroupTmp.IndexOf("\t", StringComparison.Ordinal));
                    Message = Message.Replace("@1", SelectedGroupTmp);
                    // The reload runs on the UI thread, and the save does not finish until
                    // LoadGroups has completed.
                    await Dispatcher.Invoke(async () =>
                    {
                        MessageBox.Show(Message, Title, MessageBoxButton.OK, MessageBoxImage.Information);
                        NewGroupDescription = string.Empty;
                        copyOfNames.Clear();
                        await LoadGroups();
                    });
                }
            }
            finally
            {
                IsImporting = false;
            }
        }

        /// <summary>
        /// Compares names with ordinal equality. Example: current [A, B] and import [B, C] give
        /// toRemove [A] and toAdd [C]. When the current list is empty, every import name is added
        /// as given, duplicates included. Each lookup scans the other collection, so cost grows
        /// with the product of both sizes.
        /// </summary>
        private static (List<string> toRemove, List<string> toAdd) GetDifferencesForGroupMembership(IReadOnlyCollection<string> currentMembers, IReadOnlyCollection<string> importNames)
        {
            var toRemove = new List<string>();
            var toAdd = new List<string>();
            if (currentMembers.Count == 0)
            {
                Logging.WriteLogLine("New group - adding all newMembers");
                toAdd.AddRange(importNames);
            }
            else
            {
                toRemove.AddRange((from current in currentMembers
                                   select new
                                   {
                                       Current = current,
                                       Found = (from tmp in importNames where tmp == current select tmp).FirstOrDefault()
                                   } into a
                                   where a.Found == null
                                   select a.Current));

                toAdd.AddRange((from name in importNames
                                select new
                                {
                                    Name = name,
                                    Found = (from tmp in currentMembers where tmp == name select tmp).FirstOrDefault()
                                } into a
                                where a.Found == null
                                select a.Name));
            }

            return (toRemove, toAdd);
        }

        public IList GroupAddresses { get => Get(() => GroupAddresses, new List<string>()); set => Set(() => GroupAddresses, value); }

        /// <summary>
        /// Cuts the name at the first tab and trims trailing spaces. It then returns the first
        /// group in Groups whose Description matches exactly, case included, or null when none
        /// matches. Example: "Clients \t(12)" looks up "Clients".
        /// </summary>
        private CompanyAddressGroup GetGroupForName(string name)
        {
            CompanyAddressGroup ret = null;

            if (name.IndexOf("\t", StringComparison.Ordinal) > -1)
            {
                name = name.Substring(0, name.IndexOf("\t", StringComparison.Ordinal)).TrimEnd();
            }
            foreach (var cag in Groups)
            {
                if (cag.Description == name)
                {
                    ret = cag;
                    break;
                }
            }

            return (ret);
        }

        public void Execute_DeleteGroup()
        {
            Logging.WriteLogLine("Deleting " + SelectedGroup);
            Task.Run(async () =>
           {
               // Expects SelectedGroup to contain a tab. The trimmed text before the first tab is
               // the description that is matched.
               var groupName = SelectedGroup.Substring(0, SelectedGroup.IndexOf("\t", StringComparison.Ordinal)).TrimEnd();
               foreach (var cag in Groups)
               {
                   // Only the first group with that description is deleted, and the group list is
                   // reloaded on the UI thread afterwards.
                   if (cag.Description == groupName)
                   {
                       await Azure.Client.RequestDeleteCompanyAddressGroup(cag.GroupNumber);
                       await Dispatcher.Invoke(async () =>
                       {
                           await LoadGroups();
                       });
                       break;
                   }
               }
           });
        }

        /// <summary>
        /// Only switches back to the list tab. GroupAddressNames and SelectedGroup keep their
        /// values until the next modify or save.
        /// </summary>
        public void Execute_CancelModifyGroup()
        {
            SelectedGroupTab = 0;
        }

        public List<string> MemberOfGroups { get => Get(() => MemberOfGroups, new List<string>()); set => Set(() => MemberOfGroups, value); }
        public List<string> AvailableGroups { get => Get(() => AvailableGroups, new List<string>()); set => Set(() => AvailableGroups, value); }

        /// <summary>
        /// Splits the keys of GroupsAndMembers into groups whose members include AddressDescription
        /// and groups that do not. Member names are trimmed and compared without regard to case
        /// using the current culture. Both lists are ordered by the lower-cased group name, so
        /// group names must differ by more than case for SortedDictionary.Add to accept them.
        /// </summary>
        private void LoadAddressesGroupNames()
        {
            var memberOf = new List<string>();

            // The existing lists are emptied before the new instances are assigned below.
            MemberOfGroups.Clear();
            AvailableGroups.Clear();

            var sortMemberOfGroups = new SortedDictionary<string, string>();
            var sortAvailableGroups = new SortedDictionary<string, string>();

            foreach (var key in GroupsAndMembers.Keys)
            {
                bool found = false;
                foreach (var value in GroupsAndMembers[key])
                {
                    if (string.Equals(value.Trim(), AddressDescription.Trim(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                    sortMemberOfGroups.Add(key.ToLower(), key);
                else
                    sortAvailableGroups.Add(key.ToLower(), key);
            }

            if (sortMemberOfGroups.Count > 0)
            {
                foreach (var key in sortMemberOfGroups.Keys)
                    memberOf.Add(sortMemberOfGroups[key]);
            }

            MemberOfGroups = memberOf;

            var available = new List<string>();
            if (sortAvailableGroups.Count > 0)
            {
                foreach (var key in sortAvailableGroups.Keys)
                    available.Add(sortAvailableGroups[key]);
            }

            AvailableGroups = available;
        }

        public string MemberOfGroupsSelected { get => Get(() => MemberOfGroupsSelected, ""); set => Set(() => MemberOfGroupsSelected, value); }
        public string AvailableGroupsSelected { get => Get(() => AvailableGroupsSelected, ""); set => Set(() => AvailableGroupsSelected, value); }

        /// <summary>
        /// Moves the selected group from MemberOfGroups into AvailableGroups, keeping
        /// AvailableGroups ordered by lower-cased name. Example: Available [Alpha, Gamma] with Beta
        /// selected becomes [Alpha, Beta, Gamma]. Only these local lists change here; no server
        /// request is made.
        /// </summary>
        public void Execute_RemoveFromMemberOfGroups()
        {
            if (MemberOfGroupsSelected.IsNotNullOrWhiteSpace())
            {
                var availableGroups = new SortedDictionary<string, string> { [MemberOfGroupsSelected.ToLower()] = MemberOfGroupsSelected };

                foreach (var available in AvailableGroups)
                    availableGroups.Add(available.ToLower(), available);
                var list = new List<string>();
                foreach (var key in availableGroups.Keys)
                    list.Add(availableGroups[key]);

                var mogs = new List<string>();

                foreach (var mog in MemberOfGroups)
                {
                    // Removal uses exact ordinal equality with the selected text.
                    if (mog != MemberOfGroupsSelected)
                        mogs.Add(mog);
                }

                // Both lists are assigned on the UI thread, so the bound lists update together.
                Dispatcher.Invoke(() =>
                {
                    AvailableGroups = list;
                    MemberOfGroups = mogs;
                });
            }
        }

        /// <summary>
        /// Mirror of Execute_RemoveFromMemberOfGroups: moves the selected group from
        /// AvailableGroups into MemberOfGroups, ordered by lower-cased name, without any server
        /// request.
        /// </summary>
        public void Execute_AddToMemberOfGroups()
        {
            if (AvailableGroupsSelected.IsNotNullOrWhiteSpace())
            {
                var memberOfGroups = new SortedDictionary<string, string> { [AvailableGroupsSelected.ToLower()] = AvailableGroupsSelected };

                foreach (var member in MemberOfGroups)
                    memberOfGroups.Add(member.ToLower(), member);
                var list = new List<string>();
                foreach (var key in memberOfGroups.Keys)
                    list.Add(memberOfGroups[key]);

                var ags = new List<string>();

                foreach (var ag in AvailableGroups)
                {
                    if (ag != AvailableGroupsSelected)
                        ags.Add(ag);
                }

                Dispatcher.Invoke(() =>
                {
                    MemberOfGroups = list;
                    AvailableGroups = ags;
                });
            }
        }

        // Using Bing Maps REST Services
        // http://msdn.microsoft.com/en-us/library/ff701701.aspx
        public bool IsFindLatitudeLongitudeButtonEnabled { get => Get(() => IsFindLatitudeLongitudeButtonEnabled, false); set => Set(() => IsFindLatitudeLongitudeButtonEnabled, value); }

        /// <summary>
        /// Nothing in this code sets this flag, so it keeps its default unless it is changed
        /// elsewhere.
        /// </summary>
        public bool IsFindLatitudeLongitudeButtonVisible { get => Get(() => IsFindLatitudeLongitudeButtonVisible, false); set => Set(() => IsFindLatitudeLongitudeButtonVisible, value); }

        /// <summary>
        /// Marked as depending on the five address fields. The finder button is enabled as soon as
        /// any one of them passes Strings.IsNotNullOrEmpty, and disabled only when all five fail.
        /// </summary>
        [DependsUpon(nameof(AddressStreet))]
        [DependsUpon(nameof(AddressCity))]
        [DependsUpon(nameof(AddressProvState))]
        [DependsUpon(nameof(AddressCountry))]
        [DependsUpon(nameof(AddressZipPostal))]
        public void EnableLatLonFinder()
        {
            if ((Strings.IsNotNullOrEmpty(AddressStreet)) ||
                (Strings.IsNotNullOrEmpty(AddressCity)) ||
                (Strings.IsNotNullOrEmpty(AddressProvState)) ||
                (Strings.IsNotNullOrEmpty(AddressCountry)) ||
                (Strings.IsNotNullOrEmpty(AddressZipPostal)))
            {
                IsFindLatitudeLongitudeButtonEnabled = true;
            }
            else
            {
                IsFindLatitudeLongitudeButtonEnabled = false;
            }
        }

        public string BingMapApiKey { get => Get(() => BingMapApiKey, ""); set => Set(() => BingMapApiKey, value); }

        /// <summary>
        /// Leaves BingMapApiKey unchanged when the server returns null. Exceptions from the request
        /// reach the caller.
        /// </summary>
        public async System.Threading.Tasks.Task GetBingMapApiKey()
        {
            var keys = await Azure.Client.RequestGetMapsApiKeys();
            if (keys != null)
            {
                var key = keys.BingMapsKey;
                BingMapApiKey = key;
            }
        }

        /// <summary>
        /// Blocks the calling thread for the web request. The button is disabled during the request
        /// and enabled again afterwards, whether or not it succeeded. Any failure is logged and
        /// returns (0, 0). When no point is found, GetPointD's "0" defaults also parse to (0, 0).
        /// </summary>
        public (decimal lat, decimal lon) GeolocateAddress(string addressLine1, string city, string region, string country, string postalCode)
        {
            IsFindLatitudeLongitudeButtonEnabled = false;
            decimal resLat;
            decimal resLong;

            resLat = 0M;
            resLong = 0M;

            try
            {
                var query = BuildAddressQuery(country, region, city, postalCode, addressLine1);
                // Requests XML output and appends BingMapApiKey, which GetBingMapApiKey must have
                // loaded beforehand.
                var url = "https://dev.virtualearth.net/REST/v1/Locations?" + query + "&o=xml&key=" + BingMapApiKey;

                var response = GetXmlResponse(url);

                var (lat, lon) = GetPointD(response);
                // The service returns values with a period as decimal separator, so they are
                // parsed with the invariant culture.
                resLat = decimal.Parse(lat, CultureInfo.InvariantCulture);
                resLong = decimal.Parse(lon, CultureInfo.InvariantCulture);

            }
            catch (Exception ex)
            {
                Logging.WriteLogLine("Can't find get gps location " + ex);
            }
            IsFindLatitudeLongitudeButtonEnabled = true;
            return (resLat, resLong);
        }

        /// <summary>
        /// Fills each placeholder with the escaped value, or with nothing when the value is blank,
        /// so every parameter is always present. Example: city "New York" gives
        /// "locality=New%20York", and a blank region gives "adminDistrict=". EscapeDataString turns
        /// '@' into %40, so a value cannot create a later placeholder that the next Replace would
        /// fill.
        /// </summary>
        private static string BuildAddressQuery(string country, string region, string city, string postalCode, string addressLine)
        {
            var query = "countryRegion=@1&adminDistrict=@2&locality=@3&postalCode=@4&addressLine=@5";
            if (country.IsNotNullOrWhiteSpace())
                query = query.Replace("@1", Uri.EscapeDataString(country));
            else
                query = query.Replace("@1", "");

            if (region.IsNotNullOrWhiteSpace())
                query = query.Replace("@2", Uri.EscapeDataString(region));
            else
                query = query.Replace("@2", "");

            if (city.IsNotNullOrWhiteSpace())
                query = query.Replace("@3", Uri.EscapeDataString(city));
            else
                query = query.Replace("@3", "");

            if (postalCode.IsNotNullOrWhiteSpace())
                query = query.Replace("@4", Uri.EscapeDataString(postalCode));
            else
                query = query.Replace("@4", "");

            if (addressLine.IsNotNullOrWhiteSpace())
                query = query.Replace("@5", Uri.EscapeDataString(addressLine));
            else
                query = query.Replace("@5", "");
            return query;
        }

        /// <summary>
        /// Makes a call to a Web URL and returns the response as an XML document.
        /// </summary>
        /// <param name="requestUrl">The Bing REST Http request to be made.</param>
        private XmlDocument GetXmlResponse(string requestUrl)
        {
            // XmlResolver is null, so the document loader does not fetch external DTDs or
            // entities.
            var xmlDoc = new XmlDocument { XmlResolver = null };
            // When the request object is not an HttpWebRequest, or no stream comes back, an empty
            // document is returned. GetPointD then finds no point.
            if (WebRequest.Create(requestUrl) is HttpWebRequest request)
            {
                // sends the request
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    // checks the validity of the response
                    if ((response != null) && (response.StatusCode != HttpStatusCode.OK))
                        throw new Exception(string.Format("Server error (HTTP {0}: {1}).", response.StatusCode, response.StatusDescription));
                    var stream = response?.GetResponseStream();

                    if (stream != null)
                        xmlDoc.Load(stream);
                }
            }
            return xmlDoc;
        }

        /// <summary>
        /// Retrieves the latitude and longitude coordinates of a location from a Location Response
        /// </summary>
        private (string lat, string lon) GetPointD(XmlDocument xmlDoc)
        {
            var lat = "0.0";
            var lon = "0.0";

            // The prefix "rest" has to be mapped to the service namespace, because XPath without a
            // prefix matches only elements in no namespace.
            var ns = new XmlNamespaceManager(xmlDoc.NameTable);
            ns.AddNamespace("rest", "http://schemas.microsoft.com/search/local/ws/rest/v1");
            var nodeList = xmlDoc.SelectNodes("//rest:Point", ns);

            if (nodeList != null && nodeList.Count > 0)
            {
                // Only the first Point is used. A missing Latitude or Longitude child falls back
                // to "0".
                lat = nodeList[0].SelectSingleNode(".//rest:Latitude", ns)?.InnerText ?? "0";
                lon = nodeList[0].SelectSingleNode(".//rest:Longitude", ns)?.InnerText ?? "0";
                if (nodeList.Count > 1)
                {
                    // Multiple matches are reported only to the debug output, not to the log.
                    Debug.WriteLine($@"LATLON Multiple locations found {nodeList.Count}");
                }
            }
            else
            {
                // The "0.0" defaults are kept, so the caller gets zero coordinates instead of an
                // error.
                Logging.WriteLogLine("Error: no location found");
            }

            return (lat, lon);
        }

        public bool IsDescriptionReadOnly { get => Get(() => IsDescriptionReadOnly, false); set => Set(() => IsDescriptionReadOnly, value); }

    }
}
