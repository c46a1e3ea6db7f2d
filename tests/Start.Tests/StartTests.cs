using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using AzureRemoteService;
using Newtonsoft.Json;
using Protocol.Data;
using Server;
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

		/// <summary>
		/// EnableMenuOptions takes the all-menus template for an administrator role and otherwise reads
		/// the menu flags from the role's JsonObject, as the server returns it for the signed-in user.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task StaffRolesFromTheServerGiveTheMenuFlags()
		{
			var Stand = StandInServer.FromSeed(new[]
			{
				"carrier Demo",
				"role Administrator IsAdministrator",
				"role Dispatcher Shipment Search Boards DispatchBoard",
				"staff dispatch pw Dispatcher Administrator",
				"menu AutoOpenMenuTab"
			});
			var Host = new HttpHost(Stand.Answer);
			try
			{
				Azure.EndPointOverride = $"http://127.0.0.1:{Host.Start(0)}/";
				var (Status, Client) = await Azure.LogInNoGlobal("Test", "Demo", "dispatch", "pw");
				Assert.Equal(Azure.AZURE_CONNECTION_STATUS.OK, Status);

				Roles Held = await Client.RequestStaffMemberRoles("dispatch");

				Assert.True(Held.Single(r => r.Name == "Administrator").IsAdministrator);
				Role Dispatcher = Held.Single(r => r.Name == "Dispatcher");
				Assert.False(Dispatcher.IsAdministrator);
				Role Menus = JsonConvert.DeserializeObject<Role>(Dispatcher.JsonObject);
				Assert.True(Menus.Shipment && Menus.Search && Menus.Boards && Menus.DispatchBoard);
				Assert.False(Menus.DriversBoard || Menus.Roles || Menus.Audit || Menus.Staff);
			}
			finally { Host.Stop(); }
		}
	}
}
