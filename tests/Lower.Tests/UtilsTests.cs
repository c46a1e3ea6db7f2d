/*
 * Tests the CSV reader and writer, typed CSV reading, filter and sort evaluation, property
 * difference reporting, time-limited tokens and console log capture. Each test builds its own
 * input and checks only results visible through public members. The culture test and the log test
 * change process-wide state, so each undoes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
			// Row 0 is the header and counts toward RowCount. A quoted cell may hold a comma or
			// doubled quotes, and an empty cell between commas reads as "".
			var Csv = new Csv("Name,Street,City\r\n\"Smith, J\",1 High St,\"Say \"\"Hi\"\" now\"\r\nJones,,Perth\r\n");
			Assert.Equal(3, Csv.RowCount);
			Assert.Equal("Smith, J", (string)Csv[1][0]);
			Assert.Equal("Say \"Hi\" now", (string)Csv[1][2]);
			Assert.Equal("", (string)Csv[2][1]);

			// Writing the file and reading it back checks that the writer quotes cells the way the
			// reader expects.
			var File = Path.GetTempFileName();
			Csv.WriteToFile(File);
			var Back = Csv.ReadFromFile(File);
			Assert.Equal("Smith, J", (string)Back[1][0]);
			Assert.Equal("Perth", (string)Back[2][2]);
		}

		public class Line
		{
			public string Id { get; set; }
			public string Note { get; set; }
		}

		[Fact]
		public void CsvKeepsQuotedLineBreaksExtraCellsAndAppendedRows()
		{
			// The CRLF inside quotes must not split the row, so there are still 3 rows, and it
			// reads back as "\n" alone.
			var Csv = new Csv("Id,Note\r\n1,\"two\r\nlines\"\r\n2,x\r\n");
			Assert.Equal(3, Csv.RowCount);
			Assert.Equal("two\nlines", (string)Csv[1][1]);
			Assert.Equal("2", (string)Csv[2][0]);

			// After row 1 is removed, the "2" row moves up to index 1. AppendRow returns the index
			// of the new row.
			Csv.RemoveAt(1);
			Csv[Csv.AppendRow()][0] = "3";
			Assert.Equal("2", (string)Csv[1][0]);

			// The row has an extra trailing cell past the header's two columns, and it must not
			// stop row "a" from being read.
			Assert.Equal(new[] { "a" }, Csv<Line>.Deserialise("Id,Note\r\na,b,\r\n").Select(l => l.Id));
		}

		[Fact]
		public void CsvRowsAfterARemovedRowMoveUp()
		{
			// The last line "," is expected to be removed by TrimEnd, leaving 2 rows. ToString
			// quotes every cell and ends each row with CRLF.
			var Csv = new Csv("a\r\nb\r\nc\r\n,");
			Csv.RemoveAt(1);
			Csv.TrimEnd();
			Assert.Equal(2, Csv.RowCount);
			Assert.Equal("c", (string)Csv[1][0]);
			Assert.Equal("\"a\"\r\n\"c\"\r\n", Csv.ToString());
		}

		[Fact]
		public void CsvRowsAreReadInSortedOrder()
		{
			var Csv = new Csv("b\r\na");
			Csv.Sort((x, y) => string.CompareOrdinal(x[0], y[0]));
			Assert.Equal("a", (string)Csv[0][0]);
		}

		[Fact]
		public void CsvKeepsAQuoteThatEndsALine()
		{
			// `"12"""` reads as 12", and `""` reads as an empty cell.
			var Csv = new Csv("Size\r\n\"12\"\"\"\r\n\"\"\r\n1");
			Assert.Equal("12\"", (string)Csv[1][0]);
			Assert.Equal("", (string)Csv[2][0]);
		}

		[Fact]
		public void CsvNumbersReadTheSameInAnyCulture()
		{
			var Culture = CultureInfo.CurrentCulture;
			try
			{
				// The de-DE culture uses a comma as its decimal separator, so "1.5" reading as 1.5
				// shows that parsing ignores the current culture.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				var Csv = new Csv("1.5,2.25");
				Assert.Equal(1.5, (double)Csv[0][0]);
				Assert.Equal(2.25m, (decimal)Csv[0][1]);
			}
			finally
			{
				CultureInfo.CurrentCulture = Culture;
			}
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
			// With false on both tuples the conditions are ANDed. Bob passes Age >= 40 but must
			// fail "S" on "An", and Ann fails the age test, which leaves Andy. In the second call,
			// true ORs in Name == Bob, and sorting on ("Age", true) gives Bob (40) before Ann
			// (30), so true means descending.
			var Found = new FilterExpression<Person>().Evaluate(People, new[] { (false, "Name", "S", "An"), (false, "Age", ">=", "40") },
				new[] { ("Age", true) });
			Assert.Equal(new[] { "Andy" }, Found.Select(p => p.Name));
			Found = new FilterExpression<Person>().Evaluate(People, new[] { (false, "Age", "<", "35"), (true, "Name", "==", "Bob") },
				new[] { ("Age", true) });
			Assert.Equal(new[] { "Bob", "Ann" }, Found.Select(p => p.Name));
		}

		public class Stamp
		{
			public bool Done { get; set; }
			public DateTimeOffset At { get; set; }
		}

		[Fact]
		public void FilterSortsBoolsAndComparesOffsetsByInstant()
		{
			var Stamps = new[] { new Stamp { Done = true, At = new DateTimeOffset(2024, 1, 1, 8, 0, 0, TimeSpan.Zero) },
				new Stamp { Done = false, At = new DateTimeOffset(2024, 1, 1, 9, 0, 0, TimeSpan.FromHours(2)) } };
			// 08:00Z and 10:00+02:00 are the same instant, so only the first stamp matches. The
			// second stamp, 09:00+02:00, is 07:00Z, so it sorts first by At, and false sorts
			// ascending.
			var Found = new FilterExpression<Stamp>().Evaluate(Stamps, new[] { (false, "At", "==", "2024-01-01T10:00:00+02:00") });
			Assert.Equal(new[] { true }, Found.Select(s => s.Done));
			Found = new FilterExpression<Stamp>().Evaluate(Stamps, new (bool, string, string, string)[0], new[] { ("Done", false) });
			Assert.Equal(new[] { false, true }, Found.Select(s => s.Done));
			Found = new FilterExpression<Stamp>().Evaluate(Stamps, new (bool, string, string, string)[0], new[] { ("At", false) });
			Assert.Equal(new[] { false, true }, Found.Select(s => s.Done));
		}

		public class Card
		{
			public List<string> Tags { get; set; } = new List<string> { "a" };
			public DayOfWeek Day { get; set; }
		}

		[Fact]
		public void DifferencesReadListsOfStringsAndReportEnumChanges()
		{
			// Only Day differs, so Day is the one property reported.
			var Changes = Utils.Properties.GetDifferences(new Card(), new Card { Day = DayOfWeek.Friday });
			Assert.Equal(new[] { "Day" }, Changes.Select(c => c.Info.Name));
			// The collection initializer adds "bb" to the default list, giving ["a", "bb"], so the
			// difference is reported at index 1.
			Changes = Utils.Properties.GetDifferences(new Card(), new Card { Tags = { "bb" } });
			Assert.Equal(new[] { "Tags[1]." }, Changes.Select(c => c.ParentClass));
		}

		[Fact]
		public void TimeLimitedTokenRoundTripsAndFailsWhenExpiredOrChanged()
		{
			var Token = "secret".ToTimeLimitedToken(60);
			Assert.Equal(("secret", true), Token.FromTimeLimitedToken());

			// Builds an expired token by hand: the encrypted form of a tick count one second in
			// the past, a caret, and the encrypted text.
			var Expired = Encryption.Encrypt(System.DateTime.UtcNow.AddSeconds(-1).Ticks + "^" + Encryption.Encrypt("secret"));
			Assert.False(Expired.FromTimeLimitedToken().Ok);

			var Bytes = System.Convert.FromBase64String(Token);
			// Flipping one bit in the token must give ("", false) rather than an exception.
			Bytes[20] ^= 1;
			Assert.Equal(("", false), System.Convert.ToBase64String(Bytes).FromTimeLimitedToken());
			Assert.False(Encryption.DecryptDetailed("not encrypted").Ok);
		}

		[Fact]
		public void LogReadHoldsEveryLineWrittenBeforeIt()
		{
			var Name = "LogTest-" + Guid.NewGuid().ToString("N") + ".Txt";
			var Log = new Utils.Windows.Logging(Name);
			try
			{
				// Logging is expected to capture console output, so even the last of the 2000
				// lines must appear when Log is read.
				for (int I = 0; I < 2000; I++)
					Console.WriteLine("line " + I);
				Assert.Contains("line 1999", Log.Log);
			}
			finally
			{
				Log.Dispose();
				// The log file sits in the Ids folder under the Personal folder, with a prefix
				// before "-" and the name.
				foreach (var File in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Ids"), "*-" + Name))
					System.IO.File.Delete(File);
			}
		}
	}
}
