/*
 * Defines the address records exchanged as JSON through Newtonsoft.Json. AddressBase holds the
 * postal location and coordinates, and Address adds contact, barcode, note and zone fields; two
 * list types hold collections of addresses and of address ids. Every value lives in a short-named
 * property that forms the JSON key, while a long-named twin marked JsonIgnore reads and writes the
 * same value for code. Copy constructors build a new instance field by field from an existing one.
 */
namespace Protocol.Data
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class AddressBase
    {
        /// <summary>
        /// Short keys such as S are what Newtonsoft.Json writes and reads, so renaming one changes
        /// the wire format; the JsonIgnore twin below only forwards to it. Strings start as empty
        /// rather than null, so code such as IsEmpty can call string methods on a fresh instance.
        /// </summary>
        public string S { get; set; } = "";

        [JsonIgnore]
        public string Suite { get { return S; } set { S = value; } }

        public string A1 { get; set; } = "";

        [JsonIgnore]
        public string AddressLine1 { get { return A1; } set { A1 = value; } }

        public string A2 { get; set; } = "";

        [JsonIgnore]
        public string AddressLine2 { get { return A2; } set { A2 = value; } }

        public string V { get; set; } = "";

        [JsonIgnore]
        public string Vicinity { get { return V; } set { V = value; } }

        public string C { get; set; } = "";

        [JsonIgnore]
        public string City { get { return C; } set { C = value; } }

        public string R { get; set; } = "";

        [JsonIgnore]
        public string Region { get { return R; } set { R = value; } }

        public string Rc { get; set; } = "";

        /// <summary>
        /// The two capital letter prefix for State/Province.
        /// </summary>
        [JsonIgnore]
        public string RegionCode { get { return Rc; } set { Rc = value; } }

        public string Pc { get; set; } = "";

        [JsonIgnore]
        public string PostalCode { get { return Pc; } set { Pc = value; } }

        public string Co { get; set; } = "";

        [JsonIgnore]
        public string Country { get { return Co; } set { Co = value; } }

        /// <summary>
        /// The two capital letter prefix for the country.
        /// </summary>
        public string Cc { get; set; } = "";

        [JsonIgnore]
        public string CountryCode { get { return Cc; } set { Cc = value; } }

        /// <summary>
        /// Lt and Lg are decimals with no initializer, so an address built without coordinates
        /// reports 0 for both.
        /// </summary>
        public decimal Lt { get; set; }

        [JsonIgnore]
        public decimal Latitude { get { return Lt; } set { Lt = value; } }

        public decimal Lg { get; set; }

        [JsonIgnore]
        public decimal Longitude { get { return Lg; } set { Lg = value; } }


        public AddressBase()
        {
        }

        /// <summary>
        /// Copies every location field and both coordinates from a through the long-named
        /// accessors, which write the same short-named properties. The members of a are read
        /// directly, so a must not be null.
        /// </summary>
        public AddressBase(AddressBase a)
        {
            Suite = a.Suite;
            AddressLine1 = a.AddressLine1;
            AddressLine2 = a.AddressLine2;
            Vicinity = a.Vicinity;
            City = a.City;
            Region = a.Region;
            PostalCode = a.PostalCode;
            Country = a.Country;
            CountryCode = a.CountryCode;
            Latitude = a.Latitude;
            Longitude = a.Longitude;
            RegionCode = a.RegionCode;
            Region = a.Region;
        }
    }

    /// <summary>
    /// Extends the location fields with contact and routing data; the added strings also default to
    /// empty and serialize under their short keys.
    /// </summary>
    public class Address : AddressBase
    {
        /// <summary>
        /// Place to store information that will be passed back to the
        /// calling company.
        /// </summary>
        public string Si { get; set; } = "";

        [JsonIgnore]
        public string SecondaryId { get { return Si; } set { Si = value; } }

        public string B { get; set; } = "";

        [JsonIgnore]
        public string Barcode { get { return B; } set { B = value; } }

        public string Pb { get; set;  } = "";
   
        [JsonIgnore]
        public string PostalBarcode { get { return Pb; } set { Pb = value; } }

        public string P { get; set; } = "";

        [JsonIgnore]
        public string Phone { get { return P; } set { P = value; } }

        public string P1 { get; set; } = "";

        [JsonIgnore]
        public string Phone1 { get { return P1; } set { P1 = value; } }

        public string F { get; set; } = "";

        [JsonIgnore]
        public string Fax { get { return F; } set { F = value; } }

        public string M { get; set; } = "";

        [JsonIgnore]
        public string Mobile { get { return M; } set { M = value; } }

        public string M1 { get; set; } = "";

        [JsonIgnore]
        public string Mobile1 { get { return M1; } set { M1 = value; } }

        public string Cn { get; set; } = "";

        [JsonIgnore]
        public string ContactName { get { return Cn; } set { Cn = value; } }

        public string E { get; set; } = "";

        [JsonIgnore]
        public string EmailAddress { get { return E; } set { E = value; } }

        public string E1 { get; set; } = "";

        [JsonIgnore]
        public string EmailAddress1 { get { return E1; } set { E1 = value; } }  // Primary invoice email address

        /// <summary>
        /// InvoiceEmailAddresses, EmailAddress1 and E1 are three names for one value: setting
        /// InvoiceEmailAddresses to x makes EmailAddress1 and the JSON key E1 both return x.
        /// </summary>
        [JsonIgnore]
        public string InvoiceEmailAddresses { get { return EmailAddress1; } set { EmailAddress1 = value; } }

        public string E2 { get; set; } = "";

        [JsonIgnore]
        public string EmailAddress2 { get { return E2; } set { E2 = value; } }

        public string N { get; set; } = "";

        [JsonIgnore]
        public string Notes { get { return N; } set { N = value; } }

        public string Z { get; set; } = "";

        [JsonIgnore]
        public string ZoneName { get { return Z; } set { Z = value; } }
        
 
        public Address()
        {
        }


        /// <summary>
        /// The base constructor first copies the location fields and coordinates. This body then
        /// copies the contact, barcode, note and zone fields, so the new Address matches a in every
        /// property declared here and in AddressBase.
        /// </summary>
        public Address(Address a) : base(a)
        {
            SecondaryId = a.SecondaryId;
            Barcode = a.Barcode;
            PostalBarcode = a.PostalBarcode;
            Phone = a.Phone;
            Phone1 = a.Phone1;
            Fax = a.Fax;
            Mobile = a.Mobile;
            Mobile1 = a.Mobile1;
            ContactName = a.ContactName;
            EmailAddress = a.EmailAddress;
            EmailAddress1 = a.EmailAddress1;
            EmailAddress2 = a.EmailAddress2;
            Notes = a.Notes;
            Latitude = a.Latitude;
            Longitude = a.Longitude;
            ZoneName = a.ZoneName;
            Region = a.Region;
            RegionCode = a.RegionCode;
            Country = a.Country;
            CountryCode = a.CountryCode;
        }
    }

    /// <summary>
    /// A plain List&lt;Address&gt; under its own type name, with no behaviour beyond the list it
    /// inherits.
    /// </summary>
    public class Addresses : System.Collections.Generic.List<Address>
    {
        public Addresses()
        {

        }

        /// <summary>
        /// AddRange appends the same Address references rather than copies, so editing an item
        /// through this list also changes it in the source sequence. A null sequence makes AddRange
        /// throw ArgumentNullException.
        /// </summary>
        public Addresses(System.Collections.Generic.IEnumerable<Address> addresses) => this.AddRange(addresses);
    }

    public class AddressIdList  : System.Collections.Generic.List<string>
    {
        public AddressIdList()
        {
        }

        /// <summary>
        /// As with Addresses, the ids are appended in the order the sequence yields them.
        /// </summary>
        public AddressIdList(IEnumerable<string> list) => this.AddRange(list);
    }
}
