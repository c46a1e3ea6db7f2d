using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// Base of the requests that carry the name of the program sending them, so the server can tell
    /// which screen made the change.
    /// </summary>
    public class ProgramData
    {
        [JsonIgnore]
        public string ProgramName { get => Pg; set => Pg = value; }
        public string Pg { get; set; } = "";

        public ProgramData(string programName)
        {
            ProgramName = programName;
        }
    }

    /// <summary>
    /// A company to be added to, updated in or deleted from the address book of a customer.
    /// </summary>
    public class CustomerCompany : ProgramData
    {
        [JsonIgnore]
        public string CustomerCode { get => C; set => C = value; }
        public string C { get; set; } = "";
        [JsonIgnore]
        public Company Company { get => Co; set => Co = value; }
        public Company Co { get; set; } = new Company();

        public CustomerCompany(string programName) : base(programName) { }
    }

    public class AddCustomerCompany : CustomerCompany
    {
        public AddCustomerCompany(string programName) : base(programName) { }
    }

    public class UpdateCustomerCompany : CustomerCompany
    {
        public UpdateCustomerCompany(string programName) : base(programName) { }
    }

    public class DeleteCustomerCompany : CustomerCompany
    {
        public DeleteCustomerCompany(string programName) : base(programName) { }
    }
}
