// Stand-in server, maps area: the actions of the route, map and server-time screens, answered from what the carrier keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Protocol.Data;

namespace Server
{
	public partial class StandInServer
	{
		public partial class Carrier
		{
			public readonly List<GpsFix> GpsFixes = new List<GpsFix>();                                                            // What the drivers' devices sent
			public readonly MapApiKeys MapsKeys = new MapApiKeys();
			public readonly Dictionary<string, GpsPoint> Places = new Dictionary<string, GpsPoint>(StringComparer.OrdinalIgnoreCase);  // Postal code -> position, as a geocoder gives it
		}

		/// <summary>
		/// One position a driver's device sent.
		/// </summary>
		public class GpsFix
		{
			public string Driver;
			public DateTimeOffset Time;
			public GpsPoint Point;
		}

		/// <summary>
		/// Seed lines of this area:
		///   gps &lt;driver&gt; &lt;time&gt; &lt;lat&gt; &lt;lon&gt;   a position the driver's device sent (time: 2026-12-01T09:30+00:00, or 09:30 for today)
		///   mapskey &lt;bing|google|azure&gt; &lt;key&gt;   the carrier's map service key
		///   place &lt;lat&gt; &lt;lon&gt; &lt;postal code&gt;   the position of a postal code (the rest of the line), for addresses sent without coordinates
		/// </summary>
		private static bool SeedMaps(Carrier c, string[] w)
		{
			switch (w[0].ToLower())
			{
			case "gps":
				c.GpsFixes.Add(new GpsFix { Driver = w[1], Time = DateTimeOffset.Parse(w[2], CultureInfo.InvariantCulture), Point = PointOf(w[3], w[4]) });
				return true;
			case "mapskey":
				typeof(MapApiKeys).GetProperty(w[1].Substring(0, 1).ToUpper()).SetValue(c.MapsKeys, w[2]);
				return true;
			case "place":
				c.Places[string.Join(" ", w.Skip(3))] = PointOf(w[1], w[2]);
				return true;
			}
			return false;
		}

		private static GpsPoint PointOf(string lat, string lon) => new GpsPoint { Latitude = double.Parse(lat, CultureInfo.InvariantCulture), Longitude = double.Parse(lon, CultureInfo.InvariantCulture) };

		private (int, string)? AnswerMaps(Session s, string action, string body)
		{
			switch (action)
			{
			case "GetTripsForDriver":
				string Driver = Read<string>(body);
				var Found = new TripList();
				Found.AddRange(s.Carrier.Trips.Values.Where(t => string.Equals(t.Driver, Driver, StringComparison.OrdinalIgnoreCase)));
				return Reply(Found);
			case "GetGpsPoints":
				var Range = Read<GpsDriverDateRange>(body);
				var Points = new GpsPoints();
				Points.AddRange(s.Carrier.GpsFixes.Where(f => string.Equals(f.Driver, Range.Driver, StringComparison.OrdinalIgnoreCase) && f.Time >= Range.FromDate && f.Time <= Range.ToDate)
				                                  .OrderBy(f => f.Time).Select(f => f.Point));
				return Reply(Points);
			case "GetMapsApiKeys":
				return Reply(s.Carrier.MapsKeys);
			case "PingTime":
				return Reply(DateTime.UtcNow.Ticks);
			case "LANVARIA_ResendeBOL":
				// The Server Time page's resend button: no mail leaves this machine, the request goes into the trip's log
				var Resend = Read<Dictionary<string, string>>(body);
				AddLog(s, LOG.TRIP, Resend["tripId"], "Resend eBOL", Resend["emailAddress"]);
				return Reply("");
			case "Directions":
				return Reply(Directions(s.Carrier, Read<RouteOptimisationAddresses>(body)));
			}
			return null;
		}

		/// <summary>
		/// The legs of a route through the addresses sent, the first being where it starts, with the
		/// straight-line distance of each. Stops are taken nearest first; FURTHEST (0) goes to the
		/// stop furthest from the start first, CIRCULAR (1) returns to the start, TO_END_POINT (2)
		/// keeps the last address for the end. An address without coordinates is placed by its postal
		/// code; null when one can't be placed.
		/// </summary>
		private static DistancesAndAddresses Directions(Carrier carrier, RouteOptimisationAddresses request)
		{
			var Stops = new List<(Company Company, GpsPoint Point)>();
			foreach (Company C in request.Companies)
			{
				if (C.Latitude != 0 || C.Longitude != 0)
					Stops.Add((C, new GpsPoint { Latitude = (double)C.Latitude, Longitude = (double)C.Longitude }));
				else if (carrier.Places.TryGetValue((C.PostalCode ?? "").Trim(), out GpsPoint Place))
					Stops.Add((C, Place));
				else
					return null;
			}
			if (Stops.Count < 2)
				return new DistancesAndAddresses();

			var Route = new List<(Company Company, GpsPoint Point)> { Stops[0] };
			var Left = Stops.Skip(1).Take(Stops.Count - (request.Method == 2 ? 2 : 1)).ToList();
			if (request.Method == 0)
			{
				var Furthest = Left.OrderByDescending(p => Kilometres(Stops[0].Point, p.Point)).First();
				Route.Add(Furthest);
				Left.Remove(Furthest);
			}
			while (Left.Count > 0)
			{
				var Nearest = Left.OrderBy(p => Kilometres(Route.Last().Point, p.Point)).First();
				Route.Add(Nearest);
				Left.Remove(Nearest);
			}
			if (request.Method == 1)
				Route.Add(Stops[0]);
			else if (request.Method == 2)
				Route.Add(Stops.Last());

			var Legs = new DistancesAndAddresses();
			for (int I = 1; I < Route.Count; I++)
				Legs.Add(new DistanceAndAddress { FromCompany = Route[I - 1].Company, ToCompany = Route[I].Company, DistanceInKilometres = Math.Round((decimal)Kilometres(Route[I - 1].Point, Route[I].Point), 2) });
			return Legs;
		}

		/// <summary>
		/// Great-circle distance between two positions.
		/// </summary>
		private static double Kilometres(GpsPoint a, GpsPoint b)
		{
			double Rad(double degrees) => degrees * Math.PI / 180;
			double H = Math.Pow(Math.Sin(Rad(b.Latitude - a.Latitude) / 2), 2) + Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Pow(Math.Sin(Rad(b.Longitude - a.Longitude) / 2), 2);
			return 2 * 6371 * Math.Asin(Math.Sqrt(H));
		}
	}
}
