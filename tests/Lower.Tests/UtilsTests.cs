using System.IO;
using System.Linq;
using Filter;
using Utils;
using Utils.Csv;
using Xunit;

namespace Lower.Tests
{
	public class UtilsTests
	{
		[Fact]
		public void CsvReadsQuotedCellsAndWritesThemBack()
		{
			// A comma inside quotes stays in the cell, and doubled quotes read as one quote.
			var Csv = new Csv("Name,Street,City\r\n\"Smith, J\",1 High St,\"Say \"\"Hi\"\" now\"\r\nJones,,Perth\r\n");
			Assert.Equal(3, Csv.RowCount);
			Assert.Equal("Smith, J", (string)Csv[1][0]);
			Assert.Equal("Say \"Hi\" now", (string)Csv[1][2]);
			// Nothing between two commas reads as an empty string.
			Assert.Equal("", (string)Csv[2][1]);

			var File = Path.GetTempFileName();
			Csv.WriteToFile(File);
			var Back = Csv.ReadFromFile(File);
			Assert.Equal("Smith, J", (string)Back[1][0]);
			Assert.Equal("Perth", (string)Back[2][2]);
		}

		public class Person
		{
			public string Name { get; set; }
			public int Age { get; set; }
		}

		[Fact]
		public void FilterCombinesAndOrAndSorts()
		{
			var People = new[] { new Person { Name = "Ann", Age = 30 }, new Person { Name = "Bob", Age = 40 }, new Person { Name = "Andy", Age = 50 } };
			// Each tuple is (or, field, operator, value), and "S" matches names starting with
			// "An". Ann and Andy pass the name test; only Andy (50) also has Age >= 40.
			var Found = new FilterExpression<Person>().Evaluate(People, new[] { (false, "Name", "S", "An"), (false, "Age", ">=", "40") },
				new[] { ("Age", true) });
			Assert.Equal(new[] { "Andy" }, Found.Select(p => p.Name));
			// A true first flag joins that test by or. Ann (30) and Bob match, and sorting Age
			// with true puts Bob (40) before Ann.
			Found = new FilterExpression<Person>().Evaluate(People, new[] { (false, "Age", "<", "35"), (true, "Name", "==", "Bob") },
				new[] { ("Age", true) });
			Assert.Equal(new[] { "Bob", "Ann" }, Found.Select(p => p.Name));
		}

		[Fact]
		public void TimeLimitedTokenRoundTripsAndFailsWhenExpiredOrChanged()
		{
			// The token is valid for 60 seconds.
			var Token = "secret".ToTimeLimitedToken(60);
			Assert.Equal(("secret", true), Token.FromTimeLimitedToken());

			// The token is built by hand as ticks, "^" and the encrypted text, all encrypted
			// again. Ticks one second in the past make it expired.
			var Expired = Encryption.Encrypt(System.DateTime.UtcNow.AddSeconds(-1).Ticks + "^" + Encryption.Encrypt("secret"));
			Assert.False(Expired.FromTimeLimitedToken().Ok);

			var Bytes = System.Convert.FromBase64String(Token);
			// Flipping one bit of byte 20 must make it fail as ("", false).
			Bytes[20] ^= 1;
			Assert.Equal(("", false), System.Convert.ToBase64String(Bytes).FromTimeLimitedToken());
			Assert.False(Encryption.DecryptDetailed("not encrypted").Ok);
		}
	}
}
