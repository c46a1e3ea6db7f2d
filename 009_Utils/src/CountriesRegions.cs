/*
 * Maps free-text country names and codes onto the canonical entries of Countries, and converts
 * between abbreviations and full names of the regions of Australia, Canada and the United States.
 * GetCountryName normalises the country first, and every region lookup goes through it, so "usa",
 * "US" and "united states" all select the same table. Any other country gets an empty table, so
 * region searches find nothing instead of failing. The public region lists are built once, during
 * type initialisation, from the abbreviation tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
	/// <summary>
	///     Country names, and the regions (states, provinces, territories) with their abbreviations for
	///     the countries whose addresses carry one.
	/// </summary>
	public static class CountriesRegions
	{
		/// <summary>
		/// These constants appear both in Countries and as the switch labels of
		/// GetRegionAndAbbreviationsForCountry, so the text GetCountryName returns must equal them
		/// exactly for a region table to be chosen.
		/// </summary>
		public const string AUSTRALIA = "Australia", CANADA = "Canada", UNITED_STATES = "United States";

		/// <summary>
		/// These are the canonical spellings. GetCountryName returns these entries, and
		/// CustomerImportModel accepts a country only when its normalised name is contained here,
		/// which is a case-sensitive test.
		/// </summary>
		public static readonly List<string> Countries = new List<string>
		{
			"Afghanistan", "Albania", "Algeria", "Andorra", "Angola", "Argentina", "Armenia", AUSTRALIA, "Austria", "Azerbaijan",
			"Bahamas", "Bahrain", "Bangladesh", "Barbados", "Belarus", "Belgium", "Belize", "Benin", "Bhutan", "Bolivia",
			"Bosnia and Herzegovina", "Botswana", "Brazil", "Brunei", "Bulgaria", "Burkina Faso", "Burundi", "Cambodia", "Cameroon",
			CANADA, "Chad", "Chile", "China", "Colombia", "Costa Rica", "Croatia", "Cuba", "Cyprus", "Czech Republic", "Denmark",
			"Dominican Republic", "Ecuador", "Egypt", "El Salvador", "Estonia", "Ethiopia", "Fiji", "Finland", "France", "Gabon",
			"Georgia", "Germany", "Ghana", "Greece", "Guatemala", "Haiti", "Honduras", "Hong Kong", "Hungary", "Iceland", "India",
			"Indonesia", "Iran", "Iraq", "Ireland", "Israel", "Italy", "Jamaica", "Japan", "Jordan", "Kazakhstan", "Kenya",
			"Kuwait", "Laos", "Latvia", "Lebanon", "Libya", "Lithuania", "Luxembourg", "Madagascar", "Malaysia", "Maldives",
			"Malta", "Mauritius", "Mexico", "Moldova", "Monaco", "Mongolia", "Montenegro", "Morocco", "Mozambique", "Myanmar",
			"Namibia", "Nepal", "Netherlands", "New Zealand", "Nicaragua", "Niger", "Nigeria", "North Macedonia", "Norway", "Oman",
			"Pakistan", "Panama", "Papua New Guinea", "Paraguay", "Peru", "Philippines", "Poland", "Portugal", "Qatar", "Romania",
			"Russia", "Rwanda", "Samoa", "Saudi Arabia", "Senegal", "Serbia", "Singapore", "Slovakia", "Slovenia", "Solomon Islands",
			"Somalia", "South Africa", "South Korea", "Spain", "Sri Lanka", "Sudan", "Sweden", "Switzerland", "Syria", "Taiwan",
			"Tanzania", "Thailand", "Tonga", "Trinidad and Tobago", "Tunisia", "Turkey", "Uganda", "Ukraine", "United Arab Emirates",
			"United Kingdom", UNITED_STATES, "Uruguay", "Uzbekistan", "Vanuatu", "Venezuela", "Vietnam", "Yemen", "Zambia", "Zimbabwe"
		};

		/// <summary>
		/// Keys compare ignoring case, so "usa" and "Usa" both hit. The values must match entries
		/// of Countries exactly, because GetCountryName returns them without checking the list.
		/// </summary>
		private static readonly Dictionary<string, string> CountryCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			["AU"] = AUSTRALIA, ["AUS"] = AUSTRALIA, ["CA"] = CANADA, ["CAN"] = CANADA, ["US"] = UNITED_STATES, ["USA"] = UNITED_STATES,
			["United States of America"] = UNITED_STATES, ["NZ"] = "New Zealand", ["UK"] = "United Kingdom", ["GB"] = "United Kingdom"
		};

		// Abbreviation -> full name.
		private static readonly Dictionary<string, string> AustraliaAbbreviations = new Dictionary<string, string>
		{
			["ACT"] = "Australian Capital Territory", ["NSW"] = "New South Wales", ["NT"] = "Northern Territory", ["QLD"] = "Queensland",
			["SA"] = "South Australia", ["TAS"] = "Tasmania", ["VIC"] = "Victoria", ["WA"] = "Western Australia"
		};

		/// <summary>
		/// Keys are upper case under the default case-sensitive comparer, which is why
		/// FindRegionForAbbreviationAndCountry upper-cases its input. "NT" names a different region
		/// here than in the Australian table, so a lookup is always made through a country.
		/// </summary>
		private static readonly Dictionary<string, string> CanadaAbbreviations = new Dictionary<string, string>
		{
			["AB"] = "Alberta", ["BC"] = "British Columbia", ["MB"] = "Manitoba", ["NB"] = "New Brunswick", ["NL"] = "Newfoundland and Labrador",
			["NS"] = "Nova Scotia", ["NT"] = "Northwest Territories", ["NU"] = "Nunavut", ["ON"] = "Ontario", ["PE"] = "Prince Edward Island",
			["QC"] = "Quebec", ["SK"] = "Saskatchewan", ["YT"] = "Yukon"
		};

		/// <summary>
		/// "CA" here is California, while in CountryCodes it means Canada. "WA" is Washington here
		/// and Western Australia in the Australian table.
		/// </summary>
		private static readonly Dictionary<string, string> USAbbreviations = new Dictionary<string, string>
		{
			["AL"] = "Alabama", ["AK"] = "Alaska", ["AZ"] = "Arizona", ["AR"] = "Arkansas", ["CA"] = "California", ["CO"] = "Colorado",
			["CT"] = "Connecticut", ["DE"] = "Delaware", ["DC"] = "District of Columbia", ["FL"] = "Florida", ["GA"] = "Georgia",
			["HI"] = "Hawaii", ["ID"] = "Idaho", ["IL"] = "Illinois", ["IN"] = "Indiana", ["IA"] = "Iowa", ["KS"] = "Kansas",
			["KY"] = "Kentucky", ["LA"] = "Louisiana", ["ME"] = "Maine", ["MD"] = "Maryland", ["MA"] = "Massachusetts",
			["MI"] = "Michigan", ["MN"] = "Minnesota", ["MS"] = "Mississippi", ["MO"] = "Missouri", ["MT"] = "Montana",
			["NE"] = "Nebraska", ["NV"] = "Nevada", ["NH"] = "New Hampshire", ["NJ"] = "New Jersey", ["NM"] = "New Mexico",
			["NY"] = "New York", ["NC"] = "North Carolina", ["ND"] = "North Dakota", ["OH"] = "Ohio", ["OK"] = "Oklahoma",
			["OR"] = "Oregon", ["PA"] = "Pennsylvania", ["RI"] = "Rhode Island", ["SC"] = "South Carolina", ["SD"] = "South Dakota",
			["TN"] = "Tennessee", ["TX"] = "Texas", ["UT"] = "Utah", ["VT"] = "Vermont", ["VA"] = "Virginia", ["WA"] = "Washington",
			["WV"] = "West Virginia", ["WI"] = "Wisconsin", ["WY"] = "Wyoming"
		};

		/// <summary>
		/// These must stay below the dictionaries. Static fields initialise in textual order, so if
		/// placed above they would read null and throw during type initialisation.
		/// </summary>
		public static readonly List<string> AustraliaRegions = AustraliaAbbreviations.Values.ToList();
		public static readonly List<string> CanadaRegions = CanadaAbbreviations.Values.ToList();
		public static readonly List<string> USRegions = USAbbreviations.Values.ToList();

		/// <summary>
		///     The entry of Countries for a name or code in any case ("us", "USA" -> "United States"); other text as given.
		/// </summary>
		public static string GetCountryName(string nameOrCode)
		{
			// Null becomes "" because TryGetValue throws on a null key. Trimming lets " US " match
			// "US".
			string Text = nameOrCode?.Trim() ?? "";
			if (CountryCodes.TryGetValue(Text, out string Name))
				return Name;
			// When nothing matches, this falls back to the original argument, untrimmed and
			// possibly null. For example "france" gives "France", but "Atlantis " comes back as
			// "Atlantis ". CheckLines tells a match apart by looking the result up in Countries.
			return Countries.FirstOrDefault(c => string.Equals(c, Text, StringComparison.OrdinalIgnoreCase)) ?? nameOrCode;
		}

		/// <summary>
		///     Abbreviation -> full name of the country's regions; empty for a country without them.
		/// </summary>
		public static Dictionary<string, string> GetRegionAndAbbreviationsForCountry(string country) => GetCountryName(country) switch
		{
			AUSTRALIA => AustraliaAbbreviations,
			CANADA => CanadaAbbreviations,
			UNITED_STATES => USAbbreviations,
			_ => new Dictionary<string, string>()
		};

		/// <summary>
		/// Each call builds a new list, which is empty for a country without regions.
		/// </summary>
		public static List<string> GetRegionsForCountry(string country) => GetRegionAndAbbreviationsForCountry(country).Values.ToList();

		/// <summary>
		///     The full region name matching the text (ignoring case and outer spaces), and whether one was found.
		/// </summary>
		public static (string Region, bool Found) FindRegionForCountry(string region, string country)
		{
			// A null region compares unequal to every name, so it is reported as not found.
			// Example: (" ontario ", "can") selects the Canadian table and returns ("Ontario",
			// true).
			string Name = GetRegionsForCountry(country).FirstOrDefault(r => string.Equals(r, region?.Trim(), StringComparison.OrdinalIgnoreCase));
			// Region is "" rather than null when nothing is found, so callers need no null check.
			return (Name ?? "", Name != null);
		}

		/// <summary>
		///     The full region name for an abbreviation such as "TN", or null.
		/// </summary>
		public static string FindRegionForAbbreviationAndCountry(string abbreviation, string country)
			=> GetRegionAndAbbreviationsForCountry(country).TryGetValue(abbreviation?.Trim().ToUpper() ?? "", out string Name) ? Name : null;
	}
}
