/*
 * Declares the carrier's customer code lists and code-to-company-name pairs for exchange through
 * Newtonsoft.Json. In CustomerCodeCompanyName each readable property is marked [JsonIgnore] and
 * reads and writes a one-letter property, so only C and N appear in the JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// The customer (account) codes of the carrier.
    /// </summary>
    public class CustomerCodeList : List<string>
    {
        public CustomerCodeList() { }
        /// <summary>
        /// Copies the given codes into the new list in the order they are enumerated. A null
        /// sequence makes the List&lt;string&gt; base constructor throw ArgumentNullException.
        /// </summary>
        public CustomerCodeList(IEnumerable<string> codes) : base(codes) { }
    }

    public class CustomerCodeCompanyName
    {
        [JsonIgnore]
        public string CustomerCode { get => C; set => C = value; }
        public string C { get; set; } = "";
        [JsonIgnore]
        public string CompanyName { get => N; set => N = value; }
        public string N { get; set; } = "";
    }

    public class CustomerCodeCompanyNameList : List<CustomerCodeCompanyName>
    {
    }

    public class CustomerCompaniesList : List<CompanyAddress>
    {
    }

    public class CustomerLookup
    {
    }

    public class CustomerLookupSummary
    {
    }

    public class CustomerLookupSummaryList : List<CustomerLookupSummary>
    {
    }

    public class ResellersCustomerCompanyLookup
    {
    }

    public class AddUpdateCustomer
    {
    }
}
