using ProtocolData = Protocol.Data;

namespace ViewModels.Customers.AddressBook
{
    /// <summary>
    /// Pairs a company address with a user name for display.
    /// </summary>
    public class ExtendedCompanyAddress
    {
        public ProtocolData.CompanyAddress Ca { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Formats as "Suite-Street, Line2, City, Region", for example "4-12 Main St, Toronto, ON".
        /// The suite is left out when blank or null.
        /// </summary>
        public string AddressString
        {
            get
            {
                string addressString = string.Empty;
                if (!string.IsNullOrWhiteSpace(Ca.Suite))
                    addressString = addressString + Ca.Suite + "-";

                string address = Ca.AddressLine1;
                if (!string.IsNullOrWhiteSpace(Ca.AddressLine2))
                    address = address + ", " + Ca.AddressLine2;

                addressString = addressString + address +  ", " + Ca.City + ", " + Ca.Region;

                return addressString;
            }
        }

        public ExtendedCompanyAddress(ProtocolData.CompanyAddress ca, string userName)
        {
            Ca = ca;
            UserName = userName;
        }
    }
}
