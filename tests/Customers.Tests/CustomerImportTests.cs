using System.IO;
using Utils;
using Utils.Csv;
using Xunit;

namespace Customers.Tests
{
	public class CustomerImportTests
	{
		/// <summary>
		/// Customer Import reads its file with Csv.ReadFromFile, passes over lines whose cells are all blank
		/// (IsRowBlank), reads the cells a short line lacks as empty (so the line is reported for its empty
		/// fields rather than failing), and sets a country given by code or in any case as its name on the
		/// Countries list, which the file check accepts.
		/// </summary>
		[Fact]
		public void ImportFileSkipsBlankLinesAndReadsShortLinesAndCountryCodes()
		{
			var File = Path.GetTempFileName();
			System.IO.File.WriteAllText(File, "Account,AccountName,Phone,BillingCountry\r\nA1,Alpha,555,ca\r\n , ,,\r\nB2\r\n");
			var Csv = Utils.Csv.Csv.ReadFromFile(File);

			Assert.Equal(4, Csv.RowCount);
			Assert.False(Csv.IsRowBlank(1) || Csv.IsRowBlank(3));
			Assert.True(Csv.IsRowBlank(2));
			Assert.Equal(("B2", ""), (Csv[3][0].AsString, Csv[3][34].AsString));

			Assert.Equal("Canada", CountriesRegions.GetCountryName(Csv[1][3].AsString));
			Assert.Contains(CountriesRegions.GetCountryName("united STATES"), CountriesRegions.Countries);
			Assert.Equal("Atlantis", CountriesRegions.GetCountryName("Atlantis"));
		}
	}
}
