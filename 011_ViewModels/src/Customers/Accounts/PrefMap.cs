using System.ComponentModel;
using System.Reflection;

namespace ViewModels.Customers.Accounts
{
	/// <summary>
	/// The server preferences the account screen reads, each matched by a part of the preference's
	/// description. The password entries are compared with the lower-cased description.
	/// </summary>
	public enum PrefMap
	{
		[Description("Invoice Billing Type")]
		InvoiceBillingType,
		[Description("Use Global Address Book")]
		UseGlobalAddressBook,
		[Description("password minimum length")]
		PasswordMinimumLength,
		[Description("password minimum upper case characters")]
		PasswordMinimumUpperCaseCharacters,
		[Description("password minimum lower case characters")]
		PasswordMinimumLowerCaseCharacters,
		[Description("password minimum numeric characters")]
		PasswordMinimumNumericCharacters,
		[Description("password minimum symbol characters")]
		PasswordMinimumSymbolCharacters
	}

	public static class PrefMapExtensions
	{
		public static string ToDescription(this PrefMap pref) =>
			typeof(PrefMap).GetField(pref.ToString()).GetCustomAttribute<DescriptionAttribute>()?.Description ?? pref.ToString();
	}
}
