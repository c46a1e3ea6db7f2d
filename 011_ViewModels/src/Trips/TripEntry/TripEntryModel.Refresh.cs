/*
 * Refreshes one of two route collections from the remote service. It also declares enums that name
 * screen sections, charge calculation kinds, charge display kinds and charge slots.
 */
using System;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;

using AzureRemoteService;

using CommandViewModel;

using Ids;

using Microsoft.Maps.MapControl.WPF;

using Protocol.Data;
using Protocol.Data._Customers.Lanvaria;

using Utils.Windows;



using XamlViewModel.Wpf;


namespace ViewModels.Trips.TripEntry
{
    public partial class TripEntryModel : ViewModelBase
    {
        #region Constructor

		/// <summary>
		/// Loads one of two route lists: a customer-specific list when IsLanvaria is set, otherwise
		/// every postal-zone route. Returns at once in the designer, so no service call is made
		/// there.
		/// </summary>
		protected override async Task Execute_RefreshViewModel_Async(string information)
		{
            if (IsInDesignMode)
                return;

			if (IsLanvaria)
			{
                LanvariaRoutes routes = await Azure.Client.RequestLANVARIA_GetRoutes();
			    
				// When the service returns null, routes?.Count is null, so the log line ends right
				// after the colon.
				Logging.WriteLogLine("Found routes: " + routes?.Count, "GetRoutes");

			    // The collection is cleared before the count test, so a null or empty result
			    // leaves it empty instead of keeping the old routes.
			    RoutesLanvaria.Clear();

				if (routes?.Count > 0)
					foreach (LanvariaRoute route in routes)
				        RoutesLanvaria.Add(route);
            }
            else
            {
                PostcodesToZonesList routes = await Azure.Client.RequestGetPostalZones("*", "*", "*");

                Logging.WriteLogLine("Found routes: " + routes?.Count, "GetRoutes");

			    RoutesGeneric.Clear();

				if (routes?.Count > 0)
				{
					foreach (PostcodesToZonesBase postalCodesToZone in routes)
					{
						// Routes named with the no-dispatch marker are blanked in place, so the
						// added object shows no route name.
						if (postalCodesToZone.RouteName == Globals.DataContext.MainDataContext.NONE_DISPATCHING_ROUTE)
							postalCodesToZone.RouteName = string.Empty;
						RoutesGeneric.Add(postalCodesToZone);
					}
				}
			}
		}

        /// <summary>
        /// There are no explicit values, so BILLING is 0, PICKUP is 1, and so on through REFERENCE
        /// at 9.
        /// </summary>
        public enum SECTIONS
        {
            BILLING,

            PICKUP,
            DELIVERY,
            PACKAGE,

            CHARGES,

            PICKUP_NOTES,
            WEIGHT,

            SERVICES,
            DELIVERY_NOTES,

            REFERENCE
        };

        #endregion // Constructor

        #region Classes

        public enum ChargeChargeType
        {
            CumulativeAddition,
            Percentage,
            Reference,
            Formula
        }

        public enum ChargeDisplayType
        {
            Nothing,

            CheckboxOnly,
            FieldOnly,
            CheckboxAndField,
            Total
        }

        public enum Slots
        {
            Taxes,
            FuelSurcharges,
            Payroll,
            Others
        }

        #endregion // Classes
    }
}
