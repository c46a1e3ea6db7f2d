using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// Used for updating or adding a third party staff (driver) member. Such as id, commissions, address, names etc.
    /// </summary>
    public class UpdateStaffMember : ProgramData
    {
        /// <summary>
        /// Staff is a public field, not a property. Newtonsoft.Json still serializes it, under the
        /// key "Staff", and it holds whatever reference the constructor was given, including null.
        /// </summary>
        public Staff Staff;

        /// <summary>
        /// programName goes to ProgramData. The staff instance is stored as given, without copying.
        /// </summary>
        public UpdateStaffMember(string programName, Staff staff)   : base(programName)
        {
            Staff = staff;
        }


    }
    /// <summary>
    /// This extends UpdateStaffMember with role and zone lists. Both lists start empty rather than
    /// null, so a request that sends neither still serializes them as [].
    /// </summary>
    public class UpdateStaffMemberWithRolesAndZones:UpdateStaffMember
    {
        /// <summary>
        /// Used to update an existing staff member with roles and zones. (roles and zones here assume a 1 to 1 relationship with staff so won't work for things like multiple roles to 1 staff member)
        /// </summary>
        /// <param name="staff"></param>
        public UpdateStaffMemberWithRolesAndZones(string programName, Staff staff) : base(programName,staff)
        {
        }
        /// <summary>
        /// The meaning of this flag is decided by whoever processes the request. Here it is only
        /// carried, and it defaults to false.
        /// </summary>
        public bool FixRoleNames { get; set; }
        public List<Role> Roles { get; set; } = new();
        public List<Zone> Zones { get; set; } = new();
    }
    /// <summary>
    /// Holds a third party staff (driver) member details such as id, names, address, commissions etc.
    /// </summary>
    public class Staff
    {
        /// <summary>Specifies the login state</summary>
        public bool Ok;

        /// <summary>
        /// The staff id (e.g. ER999999)
        /// </summary>
        [JsonIgnore]
        public string StaffId { get => Si; set => Si = value; }


        /// <summary>
        /// If true the staff member can login throughout our system apps.
        /// </summary>
        [JsonIgnore]
        public bool Enabled { get => E; set => E = value; }


        /// <summary>
        /// Plan text password
        /// </summary>
        [JsonIgnore]
        public string Password { get => P; set => P = value; }


        /// <summary>
        /// Staff member firstname
        /// </summary>
        [JsonIgnore]
        public string FirstName { get => F; set => F = value; }


        /// <summary>
        /// Staff member secondname
        /// </summary>
        [JsonIgnore]
        public string LastName { get => L; set => L = value; }


        /// <summary>
        /// Optional middlename
        /// </summary>
        [JsonIgnore]
        public string MiddleNames { get => M; set => M = value; }


        /// <summary>
        /// BIC/VAT/GST code
        /// </summary>
        [JsonIgnore]
        public string TaxNumber { get => T; set => T = value; }


        /// <summary>
        /// Optional field presenting a summarized address (e.g. street name, street number & suburb)
        /// </summary>
        [JsonIgnore]
        public Address Address { get => A; set => A = value; }

        /// <summary>
        /// Optional emergency contact name
        /// </summary>
        [JsonIgnore]
        public string EmergencyFirstName { get => Ef; set => Ef = value; }


        /// <summary>
        /// Optional emergency contact name
        /// </summary>
        [JsonIgnore]
        public string EmergencyLastName { get => El; set => El = value; }


        /// <summary>
        /// Optional emergency phone number
        /// </summary>
        [JsonIgnore]
        public string EmergencyPhone { get => Ep; set => Ep = value; }


        /// <summary>
        /// Optional emergency mobile number
        /// </summary>
        [JsonIgnore]
        public string EmergencyMobile { get => Em; set => Em = value; }


        /// <summary>
        /// Optional emergency  email address
        /// </summary>
        [JsonIgnore]
        public string EmergencyEmail { get => Ee; set => Ee = value; }


        /// <summary>
        /// Optional commission for this staff member based on Level 1 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal MainCommission1 { get => M1; set => M1 = value; }

        /// <summary>
        /// Optional commission for this staff member based on Level 2 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal MainCommission2 { get => M2; set => M2 = value; }

        /// <summary>
        /// Optional commission for this staff member based on Level 3 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal MainCommission3 { get => M3; set => M3 = value; }


        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 1 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission1 { get => O1; set => O1 = value; }

        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 2 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission2 { get => O2; set => O2 = value; }

        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 3 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission3 { get => O3; set => O3 = value; }

        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 4 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission4 { get => O4; set => O4 = value; }

        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 5 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission5 { get => O5; set => O5 = value; }

        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 6 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission6 { get => O6; set => O6 = value; }


        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 7 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission7 { get => O7; set => O7 = value; }

        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 8 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission8 { get => O8; set => O8 = value; }

        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 9 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission9 { get => O9; set => O9 = value; }

        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 10 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission10 { get => O10; set => O10 = value; }


        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 11 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission11 { get => O11; set => O11 = value; }

        /// <summary>
        /// Optional override commission for this 3rd party staff member based on Level 12 of the name system's carrier tree.
        /// </summary>
        [JsonIgnore]
        public decimal OverrideCommission12 { get => O12; set => O12 = value; }

        /// <summary>
        /// Short name for StaffId
        /// </summary>
        public string Si { get; set; } = "";

        /// <summary>
        /// Short name for Password
        /// </summary>
        public string P { get; set; } = "";

        /// <summary>
        /// Short name for FirstName
        /// </summary>
        public string F { get; set; } = "";

        /// <summary>
        /// Short name for LastName
        /// </summary>
        public string L { get; set; } = "";

        /// <summary>
        /// Short name for MiddleNames
        /// </summary>
        public string M { get; set; } = "";

        /// <summary>
        /// Short name for TaxNumber
        /// </summary>
        public string T { get; set; } = "";

        /// <summary>
        /// Short name for Address
        /// </summary>
        public Address A { get; set; } = new Address();

        /// <summary>
        /// Short name for EmergencyFirstName
        /// </summary>
        public string Ef { get; set; } = "";

        /// <summary>
        /// Short name for EmergencyLastName
        /// </summary>
        public string El { get; set; } = "";

        /// <summary>
        /// Short name for EmergencyPhone
        /// </summary>
        public string Ep { get; set; } = "";

        /// <summary>
        /// Short name for EmergencyMobile
        /// </summary>
        public string Em { get; set; } = "";

        /// <summary>
        /// Short name for EmergencyEmail
        /// </summary>
        public string Ee { get; set; } = "";

        /// <summary>
        /// Short name for MainCommission1
        /// </summary>
        public decimal M1 { get; set; } = 0m;

        /// <summary>
        /// Short name for MainCommission2
        /// </summary>
        public decimal M2 { get; set; } = 0m;

        /// <summary>
        /// Short name for MainCommission3
        /// </summary>
        public decimal M3 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission1
        /// </summary>
        public decimal O1 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission2
        /// </summary>
        public decimal O2 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission3
        /// </summary>
        public decimal O3 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission4
        /// </summary>
        public decimal O4 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission5
        /// </summary>
        public decimal O5 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission6
        /// </summary>
        public decimal O6 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission7
        /// </summary>
        public decimal O7 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission8
        /// </summary>
        public decimal O8 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission9
        /// </summary>
        public decimal O9 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission10
        /// </summary>
        public decimal O10 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission11
        /// </summary>
        public decimal O11 { get; set; } = 0m;

        /// <summary>
        /// Short name for OverrideCommission12
        /// </summary>
        public decimal O12 { get; set; } = 0m;

        /// <summary>
        /// default constructor
        /// </summary>
        public Staff()
        {

        }


        /// <summary>
        /// This copies every member through the long-named wrappers, which write straight into the
        /// serialized short-named properties, so the copy serializes identically to the source. A
        /// new field must be added here as well, or copies will silently fall back to its default.
        /// s must not be null.
        /// </summary>
        public Staff(Staff s)
        {
            // Ok is a plain public field without [JsonIgnore], so it is serialized under the key
            // "Ok" and must be copied by hand like the rest.
            Ok = s.Ok;
            StaffId = s.StaffId;
            Enabled = s.Enabled;
            Password = s.Password;
            FirstName = s.FirstName;
            LastName = s.LastName;
            MiddleNames = s.MiddleNames;
            TaxNumber = s.TaxNumber;
            // The copy reuses the same Address value instead of building a new one. Whether
            // changes to one Staff's address show in the other depends on how Address is defined.
            Address = s.Address;
            EmergencyFirstName = s.EmergencyFirstName;
            EmergencyLastName = s.EmergencyLastName;
            EmergencyPhone = s.EmergencyPhone;
            EmergencyMobile = s.EmergencyMobile;
            EmergencyEmail = s.EmergencyEmail;
            // The three main commissions and the twelve override commissions are copied one by
            // one. Their decimal defaults of 0m mean an unset level reads as zero commission, not
            // as missing.
            MainCommission1 = s.MainCommission1;
            MainCommission2 = s.MainCommission2;
            MainCommission3 = s.MainCommission3;
            OverrideCommission1 = s.OverrideCommission1;
            OverrideCommission2 = s.OverrideCommission2;
            OverrideCommission3 = s.OverrideCommission3;
            OverrideCommission4 = s.OverrideCommission4;
            OverrideCommission5 = s.OverrideCommission5;
            OverrideCommission6 = s.OverrideCommission6;
            OverrideCommission7 = s.OverrideCommission7;
            OverrideCommission8 = s.OverrideCommission8;
            OverrideCommission9 = s.OverrideCommission9;
            OverrideCommission10 = s.OverrideCommission10;
            OverrideCommission11 = s.OverrideCommission11;
            OverrideCommission12 = s.OverrideCommission12;
        }

        /// <summary>
        /// Short name for Enabled
        /// </summary>
        public bool E { get; set; }

    }

    /// <summary>
    /// A list of staff
    /// </summary>
    public class StaffList : List<Staff> { }
}
