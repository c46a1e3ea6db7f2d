using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Start.Tests
{
	public class StartTests
	{
		private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

		private static string Xaml(string name) => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xaml", name));

		/// <summary>
		/// The main window and the login page load only when every StaticResource is in the application's
		/// dictionary, and the ping's offline display reads its three keys with FindResource, which throws
		/// for a missing key.
		/// </summary>
		[Fact]
		public void TheStartFindsEveryResourceItLooksUp()
		{
			var Keys = XDocument.Parse(Xaml("_General.xaml")).Root.Elements()
			                    .ToDictionary(e => (string)e.Attribute(X + "Key"), e => e.Name.LocalName);

			var Used = Regex.Matches(Xaml("MainWindow.xaml") + Xaml("StartPage.xaml"), @"\{(?:Dynamic|Static)Resource (\w+)\}")
			                .Cast<Match>().Select(m => m.Groups[1].Value).Distinct();
			Assert.All(Used, k => Assert.True(Keys.ContainsKey(k), k));

			Assert.Equal("String", Keys["Offline"]);
			Assert.Equal("SolidColorBrush", Keys["OfflineBrush"]);
			Assert.Equal("SolidColorBrush", Keys["OfflineForegroundBrush"]);
		}
	}
}
