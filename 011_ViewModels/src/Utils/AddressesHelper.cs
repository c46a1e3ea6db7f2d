/*
 * Filters address groups down to those whose first listed member name matches a company name in
 * the given address list, and can also keep groups that have no members. Each group is looked up
 * in the member dictionary by its Description, and results keep the input order.
 */
using System.Collections.Generic;
using Protocol.Data;

namespace Utils
{
    public static class AddressesHelper
    {
        // Select and return the group in groups, that contains the account in addrs.
        // The addrs is a list of members of that group. 
        // The  groupsAndMembers is a dictionary of group to the sorted list of members.
        public static List<CompanyAddressGroup> GetGroupsForAccount(List<CompanyAddressGroup> groups, Dictionary<string, List<string>> groupsAndMembers, CompanyDetailList addrs, string accountId, bool includeEmptyGroups)
        {
            var retGroup = new List<CompanyAddressGroup>();
            Utils.Windows.Logging.WriteLogLine("Selecting groups for account: " + accountId);
            // The matching path runs only when every collection is non-empty and the account id is
            // not blank; otherwise only the fallback below can add groups.
            if (groups != null && groups.Count > 0  && groupsAndMembers != null && groupsAndMembers.Count > 0 && addrs != null && addrs.Count > 0 && accountId.IsNotNullOrWhiteSpace()) {
                foreach (var grp in groups) {
                    var gName = grp.Description;
                    Utils.Windows.Logging.WriteLogLine("Looking at group " + gName);

                    if (groupsAndMembers.ContainsKey(gName)) {
                        var gMembersList = groupsAndMembers[gName];
                        if (gMembersList.Count > 0) {
                            // Only the first member is compared, and the account id plays no part
                            // in the match.
                            var accountName = gMembersList[0];

                            foreach (var adr in addrs) {
                                // Both names are trimmed before comparing, so padded names still
                                // match, and the break adds each group at most once per pass.
                                if (adr.Company.CompanyName.Trim() == accountName.Trim()) {
                                    Utils.Windows.Logging.WriteLogLine("Found group " + gName);
                                    retGroup.Add(grp);
                                    break;
                                }
                            }
                        }
                        else {
                            if (includeEmptyGroups) {
                                Utils.Windows.Logging.WriteLogLine("Adding empty group " + gName);
                                retGroup.Add(grp);
                            }
                        }
                    }
                    else {
                        Utils.Windows.Logging.WriteLogLine("DEBUG groupsAndMembers doesn't contain: " + gName);
                    }
                }
            }
            else {
                // Empty groups are kept here only when addrs is present but empty, and groups
                // missing from the dictionary are skipped.
                if (includeEmptyGroups && addrs != null && addrs.Count == 0 && groups != null && groupsAndMembers != null) {
                    foreach (var grp in groups) {
                        var gName = grp.Description;
                        if (groupsAndMembers.ContainsKey(gName) && groupsAndMembers[gName].Count == 0) {
                            retGroup.Add(grp);
                        }
                    }
                }
            }
            return retGroup;
        }
    }
}
