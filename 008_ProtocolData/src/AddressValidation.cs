/*
 * Carries addresses through a validation step. AddressValidation adds a company name to the
 * location fields, and AddressValid adds a validity flag. AddressValidList turns each incoming
 * AddressValidation into an AddressValid that starts out marked not valid.
 */
namespace Protocol.Data
{
    using System.Linq;
    using Newtonsoft.Json;

    public class AddressValidation : AddressBase
    {
        public string C1 { get; set; } = "";

        [JsonIgnore]
        public string CompanyName { get { return C1; } set { C1 = value; } }

        public AddressValidation()
        {
        }

        public AddressValidation(AddressValidation a) : base(a)
        {
            this.CompanyName = a.CompanyName;
        }
    }

    public class AddressValidationList : System.Collections.Generic.List<AddressValidation>
    {
        public AddressValidationList()
        {
        }

        public AddressValidationList(System.Collections.Generic.IEnumerable<AddressValidation> addresses) => this.AddRange(addresses);
    }

    public class AddressValidList : System.Collections.Generic.List<AddressValid>
    {
        public AddressValidList()
        {
        }

        /// <summary>
        /// Select builds a new AddressValid for each input item by copying its fields, so later
        /// edits to the results leave the inputs unchanged.
        /// </summary>
        public AddressValidList(System.Collections.Generic.IEnumerable<AddressValidation> l) => this.AddRange(l.Select(A=> new AddressValid(A)));
    }

    public class AddressValid : AddressValidation
    {
        [JsonIgnore]
        public bool IsValid { get { return Va; } set { Va = value; } }

        public bool Va { get; set; }

        public AddressValid()
        {
        }

        public AddressValid(AddressValid a) : base(a)
        {
            this.IsValid = a.IsValid;
        }

        /// <summary>
        /// Copies the location fields and the company name only; Va keeps its default of false.
        /// </summary>
        public AddressValid(AddressValidation a) : base(a)
        {
        }
    }
}
