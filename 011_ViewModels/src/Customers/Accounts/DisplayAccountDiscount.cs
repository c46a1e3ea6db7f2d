/*
 * Holds six text fields for showing one account discount, each starting as an empty string, so a
 * new instance has no null fields.
 */
using System;
using System.Runtime.CompilerServices;
using Protocol.Data;

namespace ViewModels.Customers.Accounts
{
    public class DisplayAccountDiscount
    {
        public String Service { get; set; } = String.Empty;
        public String Package { get; set; } = String.Empty;
        public String DiscountType { get; set; } = String.Empty;
        public String FromZone { get; set; } = String.Empty;
        public string ToZone { get; set; } = String.Empty;
        public string StringValue { get; set; } = String.Empty;

    }
}
