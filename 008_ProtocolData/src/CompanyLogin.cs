/*
 * Describes a primary company login. AddUpdatePrimaryCompany is the request: it carries a customer
 * code, a suggested login code, credentials, an enabled flag, and three Company records for the
 * company itself, its billing side and its shipping side. PrimaryCompany is the matching result,
 * with a found flag and the assigned login code. Both serialize under short keys, with JsonIgnore
 * long-named accessors for code.
 */
namespace Protocol.Data
{
    using Newtonsoft.Json;

    /// <summary>
    /// Note that AddUpdatePrimaryCompany and CompanyUpdate are not derived from each other.
    /// </summary>
    public class AddUpdatePrimaryCompany : ProgramData
    {
        public string C { get; set; } = "";

        [JsonIgnore]
        public string CustomerCode { get { return C; } set { C = value; } }

        public string S { get; set; } = "";

        [JsonIgnore]
        public string SuggestedLoginCode { get { return S; } set { S = value; } }

        public string U { get; set; } = "";

        [JsonIgnore]
        public string UserName { get { return U; } set { U = value; } }

        public string P { get; set; } = "";

        [JsonIgnore]
        public string Password { get { return P; } set { P = value; } }

        /// <summary>
        /// The three Company objects are created at construction, so callers can set their fields
        /// directly without allocating them first.
        /// </summary>
        public Company Co { get; set; } = new Company();

        [JsonIgnore]
        public Company Company { get { return Co; } set { Co = value; } }

        public Company Bc { get; set; } = new Company();

        [JsonIgnore]
        public Company BillingCompany { get { return Bc; } set { Bc = value; } }

        public Company Sc { get; set; } = new Company();

        [JsonIgnore]
        public Company ShippingCompany { get { return Sc; } set { Sc = value; } }

        public bool E { get; set;  }

        [JsonIgnore]
        public bool LoginEnabled { get { return E; } set { E = value; } }

        /// <summary>
        /// programName goes straight to the ProgramData base constructor. There is no parameterless
        /// constructor, so every caller must supply a name.
        /// </summary>
        public AddUpdatePrimaryCompany(string programName) : base(programName)
        {

        }
    }

    public class PrimaryCompany
    {
        public bool O { get; set;  }

        [JsonIgnore]
        public bool Ok { get { return O; } set { O = value; } }

        /// <summary>
        /// Ok and Found are two names for O, so setting either one changes both and the JSON key O.
        /// </summary>
        [JsonIgnore]
        public bool Found { get { return O; } set { O = value; } }

        public string C { get; set; } = "";

        [JsonIgnore]
        public string CustomerCode { get { return C; } set { C = value; } }

        public string S { get; set; } = "";

        /// <summary>
        /// The assigned login code is stored under S, the same key the request uses for its
        /// suggested code.
        /// </summary>
        [JsonIgnore]
        public string LoginCode { get { return S; } set { S = value; } }

        public string U { get; set; } = "";

        [JsonIgnore]
        public string UserName { get { return U; } set { U = value; } }

        public string P { get; set;  } = "";

        [JsonIgnore]
        public string Password { get { return P; } set { P = value; } }

        public bool E { get; set;  }

        [JsonIgnore]
        public bool LoginEnabled { get { return E; } set { E = value; } }

        /// <summary>
        /// As in the request, each Company starts as a new instance rather than null.
        /// </summary>
        public Company Co { get; set; } = new Company();
        
        [JsonIgnore]
        public Company Company { get { return Co; } set { Co = value; } }

        public Company Bc { get; set; } = new Company();
        
        [JsonIgnore]
        public Company BillingCompany { get { return Bc; } set { Bc = value; } }

        public Company Sc { get; set; } = new Company();

        [JsonIgnore]
        public Company ShippingCompany { get { return Sc; } set { Sc = value; } }

        public PrimaryCompany()
        {
        }
    }
}
