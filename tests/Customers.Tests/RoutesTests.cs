using System.Collections.Generic;
using System.Threading.Tasks;
using ViewModels._Customers.Priority.Routes;
using Xunit;

namespace Customers.Tests
{
	public class RoutesTests
	{
		/// <summary>
		/// Priority Maintain Routes: loading a route's saved name and device tick into its row sends
		/// nothing; renaming it or changing the tick calls the page's save with the row (whose original
		/// name is then the old name of the rename), and ticking Delete calls the delete handler.
		/// </summary>
		[Fact]
		public void EditedRowIsSavedLoadedRowIsNot()
		{
			var Saved = new List<string>();
			int Deletes = 0;
			var Row = new RouteEntry
			{
				OriginalRoutName = "Route 1",
				OnRouteChange = e => { Saved.Add(e.OriginalRoutName + ">" + e.RouteName); return Task.CompletedTask; },
				OnEnableChange = e => { Saved.Add("enabled " + e.EnabledOnDevice); return Task.CompletedTask; },
				OnDeleteChange = _ => Deletes++
			};
			Row.OriginalEnabledOnDevice = true;
			Assert.Empty(Saved);
			Assert.True(Row.EnabledOnDevice);

			Row.RouteName = "Route 2";
			Row.EnabledOnDevice = false;
			Row.Delete = true;
			Assert.Equal(new[] { "Route 1>Route 2", "enabled False" }, Saved);
			Assert.Equal(1, Deletes);
		}
	}
}
