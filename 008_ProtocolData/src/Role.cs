using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// A staff role. The server keeps the name, the administrator and driver switches and
    /// JsonObject; JsonObject holds the menu areas and rights the role grants, written by ToJson and
    /// read back by deserialising it into a Role. The areas are therefore plain properties written
    /// under their own names.
    /// </summary>
    public class Role
    {
        [JsonIgnore]
        public string Name { get => N; set => N = value; }
        public string N { get; set; } = "";
        /// <summary>
        /// Mandatory roles are the server's own; the roles screen leaves them out.
        /// </summary>
        [JsonIgnore]
        public bool Mandatory { get => M; set => M = value; }
        public bool M { get; set; }
        [JsonIgnore]
        public bool IsAdministrator { get => Ad; set => Ad = value; }
        public bool Ad { get; set; }
        [JsonIgnore]
        public bool IsDriver { get => Dr; set => Dr = value; }
        public bool Dr { get; set; }
        [JsonIgnore]
        public string JsonObject { get => J; set => J = value; }
        public string J { get; set; } = "";

        public bool CanView { get; set; }
        public bool CanCreate { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }

        public bool Preferences { get; set; }
        public bool Roles { get; set; }
        public bool Inventory { get; set; }
        public bool Shipments { get; set; }
        public bool Shipment { get; set; }
        public bool AdvancesShipment { get; set; }
        public bool Search { get; set; }
        public bool Reports { get; set; }
        public bool Audit { get; set; }
        public bool AuditStaff { get; set; }
        public bool AuditTrip { get; set; }
        public bool Staff { get; set; }
        public bool MaintainStaff { get; set; }
        public bool ShiftRates { get; set; }
        public bool Routes { get; set; }
        public bool Boards { get; set; }
        public bool DispatchBoard { get; set; }
        public bool DriversBoard { get; set; }
        public bool RateWizard { get; set; }
        public bool Logs { get; set; }
        public bool ViewLog { get; set; }
        public bool ExploreLog { get; set; }
        public bool Customers { get; set; }
        public bool CustomerAccounts { get; set; }
        public bool CustomerAddresses { get; set; }
        public bool Lanvaria { get; set; }
        public bool LanvariaProducts { get; set; }
        public bool LanvariaShipments { get; set; }

        /// <summary>
        /// The role as JSON, the form kept in JsonObject.
        /// </summary>
        [JsonIgnore]
        public string ToJson => JsonConvert.SerializeObject(this);
    }

    public class Roles : List<Role>
    {
    }

    /// <summary>
    /// Renames the role called Name to NewName and stores the rest of the role with it.
    /// </summary>
    public class RoleRename : Role
    {
        [JsonIgnore]
        public string NewName { get => Nn; set => Nn = value; }
        public string Nn { get; set; } = "";
    }

    /// <summary>
    /// The names of the roles to delete.
    /// </summary>
    public class DeleteRoles : List<string>
    {
    }
}
