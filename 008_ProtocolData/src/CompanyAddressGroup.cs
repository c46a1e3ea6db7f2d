namespace Protocol.Data
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// 
    /// CompanyAddressGroup refers to a group that a particular company or customer is assigned to.
    /// 
    /// From the company addresses, when creating or modifying a company, 
    /// the user has a tab to indicate which, if any, address that company belongs to.
    /// 
    /// A company may belong to only one address.
    /// </summary>
    public class CompanyAddressGroup
    {
        /// <summary>
        /// Groups are identified by an integer number.
        /// </summary>
        public int N { get; set; }

        [JsonIgnore]
        public int GroupNumber { get { return N; } set { N = value; } }

        /// <summary>
        /// Name or Description of the address.
        /// </summary>
        public string D  { get; set; } = "";

        [JsonIgnore]
        public string Description { get { return D; } set { D = value; } }

        public CompanyAddressGroup()
        {
        }
    }

    /// <summary>
    /// Holds bare integers, not CompanyAddressGroup records.
    /// </summary>
    public class CompanyAddressGroupList : System.Collections.Generic.List<int>
    {
        public CompanyAddressGroupList()
        {
        }
    }

    public class CompanyAddressGroups : System.Collections.Generic.List<CompanyAddressGroup>
    {
        public CompanyAddressGroups()
        {
        }
    }

    /// <summary>
    /// Links a company, by name, to a group number.
    /// </summary>
    public class CompanyAddressGroupEntry
    {
        //G=GroupNumber, C=CompanyName
        public int G { get; set; }

        [JsonIgnore]
        public int GroupNumber { get { return G; } set { G = value; } }

        public string C { get; set; } = "";

        [JsonIgnore]
        public string CompanyName { get { return C; } set { C = value; } }

        public CompanyAddressGroupEntry()
        {
        }
    }

    /// <summary>
    /// Here the company number is an int under key C, while Company.CompanyNumber is a string.
    /// </summary>
    public class CompaniesWithinAddressGroup
    {
        public int C { get; set; }

        [JsonIgnore]
        public int CompanyNumber { get { return C; } set { C = value; } }

        public string D { get; set; } = "";

        [JsonIgnore]
        public string Description { get { return D; } set { D = value; } }

        /// <summary>
        /// Starts as an empty list rather than null. The entries are company names.
        /// </summary>
        public List<string> L { get; set; } = new List<string>();

        [JsonIgnore]
        public List<string> Companies { get { return L; } set { L = value; } }

        public CompaniesWithinAddressGroup()
        {
        }
    }

    public class CompaniesWithinAddressGroups : System.Collections.Generic.List<CompaniesWithinAddressGroup>
    {
        public CompaniesWithinAddressGroups()
        {
        }
    }
}
