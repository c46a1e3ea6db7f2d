/*
 * Carries one address row as plain string fields that default to empty, so an unset field prints
 * as blank.
 */
namespace ViewModels.Customers.AddressBook
{
    public class CsvAddressLine
    {
        public string Name = "";
        public string LocationBarcode = "";
        public string Street = "";
        public string UnitSuite = "";
        public string City = "";
        public string Region = "";
        public string Country = "";
        public string PostalCode = "";
        public string Email = "";

        public override string ToString()
        {
            // Lists every field as a "Label: value" pair joined by ", ", for example "Name: Depot,
            // LocationBarcode: , Street: ...", ending with Email.
            return
                "Name: " + Name +
                ", LocationBarcode: " + LocationBarcode +
                ", Street: " + Street +
                ", UnitSuite: " + UnitSuite +
                ", City: " + City +
                ", Region: " + Region +
                ", Country: " + Country +
                ", PostalCode: " + PostalCode +
                ", Email: " + Email;
        }
    }
}
