/*
 * Models companies, their billing settings and their pickup and delivery roles, together with the
 * lighter lookup records used when companies are listed by account. CompanyBase extends Address,
 * so a company carries every location and contact field plus an id, name, barcode, billing
 * settings and an ADDRESS_TYPE bit field. Company adds a number and login fields, CompanyUpdate
 * adds a program name, and CompanyAddress has its own number string.
 * CompanyByAccountAndCompanyName and its summary subclass are separate, smaller records, and
 * CompanyDetail pairs a Company with a CompanyAddress.
 */
namespace Protocol.Data
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class CompanyNameList : System.Collections.Generic.List<string>
    {
        public CompanyNameList()
        {
        }
    }

    /// <summary>
    /// Keys here must not collide with those inherited from Address and AddressBase, because all of
    /// them serialize on the same object. That is why the company name uses Cn1: Cn already holds
    /// the contact name.
    /// </summary>
    public class CompanyBase : Address
    {
        public long I { get; set; }

        [JsonIgnore]
        public long CompanyId { get { return I; } set { I = value; } }

        public string Cn1 { get; set; } = "";

        [JsonIgnore]
        public string CompanyName { get { return Cn1; } set { Cn1 = value; } }

        public string L { get; set; } = "";

        [JsonIgnore]
        public string LocationBarcode { get { return L; } set { L = value; } }

        /// <summary>
        /// En and Mt default to true, so a new company is enabled and allows several trips on one
        /// invoice unless told otherwise.
        /// </summary>
        public bool En { get; set; } = true;

        [JsonIgnore]
        public bool Enabled { get { return En; } set { En = value; } }

        public string Bt { get; set; } = "";

        [JsonIgnore]
        public string BillToCompany { get { return Bt; } set { Bt = value; } }

        public short Bp { get; set;  }

        [JsonIgnore]
        public short BillingPeriod { get { return Bp; } set { Bp = value; } }

        public decimal Cl { get; set; }

        [JsonIgnore]
        public decimal CreditLimit { get { return Cl; } set { Cl = value; } }

        public bool Em { get; set; }

        [JsonIgnore]
        public bool EmailInvoice { get { return Em; } set { Em = value; } }

        public string Io { get; set; } = "";

        [JsonIgnore]
        public string InvoiceOverride { get { return Io; } set { Io = value; } }

        public bool Mt { get; set; } = true;

        [JsonIgnore]
        public bool MultipleTripsOnInvoice { get { return Mt; } set { Mt = value; } }

        /// <summary>
        /// A starts as PICKUP, so a new company is a pickup company but not a delivery company
        /// until IsDeliveryCompany is set.
        /// </summary>
        public ADDRESS_TYPE A { get; set; } = ADDRESS_TYPE.PICKUP;

        /// <summary>
        /// Each setter changes one bit and keeps the other. From PICKUP (1), setting
        /// IsDeliveryCompany true gives 1|2 = 3, PICKUP_AND_DELIVERY; setting IsPickupCompany false
        /// then gives 3 &amp; ~1 = 2, DELIVERY. Each getter tests one bit, so both are true for 3
        /// and both are false for UNSPECIFIED.
        /// </summary>
        [JsonIgnore]
        public bool IsPickupCompany { get { return (A & ADDRESS_TYPE.PICKUP) != 0; } set {if (value) A |= ADDRESS_TYPE.PICKUP; else A &= ~ADDRESS_TYPE.PICKUP; } }

        [JsonIgnore]
        public bool IsDeliveryCompany { get { return (A & ADDRESS_TYPE.DELIVERY) != 0; } set { if (value) A |= ADDRESS_TYPE.DELIVERY; else A &= ~ADDRESS_TYPE.DELIVERY; } }

        /// <summary>
        /// Bit-field. Can be or'ed together to have the address be used for both.
        /// </summary>
        [System.Flags]
        public enum ADDRESS_TYPE
        {
            /// <summary>
            /// Not used for anything yet.
            /// </summary>
            UNSPECIFIED = 0,

            /// <summary>
            ///  The address may be used as a pickup.
            /// </summary>
            PICKUP = 1,

            /// <summary>
            /// The address may be a used as a delivery address
            /// </summary>
            DELIVERY = 2,

            /// <summary>
            /// The address may be used both for pickup and delivery.
            /// </summary>
            PICKUP_AND_DELIVERY = PICKUP | DELIVERY
        }

        public CompanyBase()
        {
        }

        /// <summary>
        /// Copies all Address fields through Address's copy constructor. The company fields keep
        /// their defaults: the id is 0, En and Mt are true, and A is PICKUP.
        /// </summary>
        public CompanyBase(Address address) : base(address)
        {
        }
    }

    public class Company : CompanyBase
    {
        public string Cu { get; set; } = "";

        [JsonIgnore]
        public string CompanyNumber { get { return Cu; } set { Cu = value; } }


        public string U { get; set; } = "";

        [JsonIgnore]
        public string UserName { get { return U; } set { U = value; } }

        public string Ps { get; set; } = "";

        [JsonIgnore]
        public string Password { get { return Ps; } set { Ps = value; } }

        public Company()
        {
        }

        /// <summary>
        /// Copies the Address fields only; company number, user name and password stay empty.
        /// </summary>
        public Company(Address address) : base(address)
        {
        }
    }

    public class CompanyUpdate : Company
    {
        public string Pg { get; set; } = "";

        [JsonIgnore]
        public string ProgramName { get { return Pg; } set { Pg = value; } }

        public CompanyUpdate()
        {
        }
    }

    /// <summary>
    /// CompanyNumber has no short key, so it serializes under its full name. It is separate from
    /// Company.Cu, because CompanyAddress derives from CompanyBase and not from Company.
    /// </summary>
    public class CompanyAddress : CompanyBase
    {
        public string CompanyNumber { get; set; } = "";

        public CompanyAddress()
        {
        }
    }

    public class Companies : System.Collections.Generic.List<Company>
    {
        public Companies()
        {
        }

        /// <summary>
        /// Appends the same Company references from the sequence, not copies of them.
        /// </summary>
        public Companies(System.Collections.Generic.IEnumerable<Company> companies) => this.AddRange(companies);
    }

    /// <summary>
    /// A lookup record keyed by customer code and company name. It does not derive from Address, so
    /// its keys reuse letters such as C and L with meanings of their own.
    /// </summary>
    public class CompanyByAccountAndCompanyName
    {
        public string C { get; set; } = "";

        [JsonIgnore]
        public string CustomerCode { get { return C; } set { C = value; } }

        public string Cn { get; set; } = "";

        [JsonIgnore]
        public string CompanyName { get { return Cn;  } set { Cn = value; } }

        /// <summary>
        /// Ci starts at -1, so a record whose CompanyId was never assigned reads -1 rather than 0.
        /// </summary>
        public long Ci { get; set;  } = -1;

        [JsonIgnore]
        public long CompanyId { get { return Ci; } set { Ci = value; } }

        public string D { get; set; } = "";

        [JsonIgnore]
        public string DisplayCompanyName { get { return D; } set { D = value; } }

        public string L { get; set; } = "";

        [JsonIgnore]
        public string LocationBarcode { get { return L; } set { L = value; } }

        public CompanyByAccountAndCompanyName()
        {
        }

        /// <summary>
        /// Copies the name, customer code and location barcode from c. CompanyId and
        /// DisplayCompanyName keep their defaults of -1 and empty.
        /// </summary>
        public CompanyByAccountAndCompanyName(CompanyByAccountAndCompanyName c)
        {
            CompanyName = c.CompanyName;
            CustomerCode = c.CustomerCode;
            LocationBarcode = c.LocationBarcode;
        }
    }

    public class CompanyByAccountAndCompanyNameList : System.Collections.Generic.List<CompanyByAccountAndCompanyName>
    {
        public CompanyByAccountAndCompanyNameList()
        {
        }

        public CompanyByAccountAndCompanyNameList(IEnumerable<CompanyByAccountAndCompanyName> list) => this.AddRange(list);
    }

    /// <summary>
    /// City uses the key C1 because C is already the customer code inherited from the base record;
    /// S, A1, A2, R and Cc match the AddressBase keys.
    /// </summary>
    public class CompanyByAccountSummary : CompanyByAccountAndCompanyName
    {
        /// <summary>
        /// F defaults to false and E to true, so a summary built without them counts as not found
        /// but enabled.
        /// </summary>
        public bool F { get; set; }

        [JsonIgnore]
        public bool Found { get { return F; } set { F = value; } }

        public bool E { get; set; } = true;

        [JsonIgnore]
        public bool Enabled { get { return E; } set { E = value; } }

        public string S { get; set; } = "";

        [JsonIgnore]
        public string Suite { get { return S; } set { S = value; } }

        public string A1 { get; set; } = "";

        [JsonIgnore]
        public string AddressLine1 { get { return A1; } set { A1 = value; } }

        public string A2 { get; set; } = "";

        [JsonIgnore]
        public string AddressLine2 { get { return A2; } set { A2 = value; } }

        public string C1 { get; set; } = "";

        [JsonIgnore]
        public string City { get { return C1; } set { C1 = value; } }

        public string R { get; set; } = "";

        [JsonIgnore]
        public string Region { get { return R; } set { R = value; } }

        public string P { get; set; } = "";

        [JsonIgnore]
        public string PostalCode { get { return P; } set { P = value; } }

        public string Cc { get; set; } = "";

        [JsonIgnore]
        public string CountryCode { get { return Cc; } set { Cc = value; } }

        /// <summary>
        /// Whether the company is offered among the pickup, delivery or customer addresses; null
        /// when the account does not say.
        /// </summary>
        public bool? Sp { get; set; }

        [JsonIgnore]
        public bool? ShowForPickUpAddresses { get { return Sp; } set { Sp = value; } }

        public bool? Sd { get; set; }

        [JsonIgnore]
        public bool? ShowForDeliveryAddresses { get { return Sd; } set { Sd = value; } }

        public bool? Sc { get; set; }

        [JsonIgnore]
        public bool? ShowForCustomerAddresses { get { return Sc; } set { Sc = value; } }

        public CompanyByAccountSummary()
        {
        }

        /// <summary>
        /// The base constructor copies the name, customer code and barcode. This body then copies
        /// the found and enabled flags, the address fields and the three nullable display flags,
        /// keeping null wherever c has null.
        /// </summary>
        public CompanyByAccountSummary(CompanyByAccountSummary c) : base(c)
        {
            Found = c.Found;
            Enabled = c.Enabled;
            Suite = c.Suite;
            AddressLine1 = c.AddressLine1;
            AddressLine2 = c.AddressLine2;
            City = c.City;
            Region = c.Region;
            PostalCode = c.PostalCode;
            CountryCode = c.CountryCode;
            ShowForPickUpAddresses = c.ShowForPickUpAddresses;
            ShowForDeliveryAddresses = c.ShowForDeliveryAddresses;
            ShowForCustomerAddresses = c.ShowForCustomerAddresses;
        }
    }

    public class CompanySummaryList : System.Collections.Generic.List<CompanyByAccountSummary>
    {
        public CompanySummaryList()
        {
        }
    }

    /// <summary>
    /// Details of a company and its primary address.
    /// </summary>
    public class CompanyDetail
    {
        /// <summary>
        /// Both parts are created up front, so a default CompanyDetail returns a non-null Company
        /// and Address unless a null is later assigned or read from JSON.
        /// </summary>
        public Company C { get; set; } = new Company();

        [JsonIgnore]
        public Company Company { get { return C; } set { C = value; } }

        public CompanyAddress A { get; set; } = new CompanyAddress();

        [JsonIgnore]
        public CompanyAddress Address { get { return A; } set { A = value; } }

        public CompanyDetail()
        {

        }
    }

    public class CompanyDetailList : System.Collections.Generic.List<CompanyDetail>
    {
        public CompanyDetailList()
        {
        }
    }
}
