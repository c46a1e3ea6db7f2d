/*
 * Staff plus its roles; the roles serialize under the short name R, with Roles as a JSON-ignored
 * alias.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
    public class StaffAndRoles : Staff
    {
        [JsonIgnore]
        public List<Role> Roles { get => R; set => R = value; }
        public List<Role> R { get; set; } = new Roles();

        public StaffAndRoles() { }
        public StaffAndRoles(Staff staff) : base(staff) { }
        public StaffAndRoles(Staff staff, List<Role> roles) : base(staff) { this.Roles = roles; }
        /// <summary>
        /// Appends into this object's own list rather than sharing the source's, unlike the
        /// constructor that takes a list.
        /// </summary>
        public StaffAndRoles(StaffAndRoles staffAndRoles) : base(staffAndRoles) { this.Roles.AddRange(staffAndRoles.Roles); }
    }
    public class StaffAndRolesList : List<StaffAndRoles>
    {
        public StaffAndRolesList() : base() { }
    }
}
