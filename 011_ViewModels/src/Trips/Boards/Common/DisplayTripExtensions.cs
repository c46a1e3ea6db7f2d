/*
 * Turns a display trip status into label text: the three display-only statuses get their own
 * wording, both undeliverable ones sharing one, and any other value goes to
 * TripExtensions.AsString.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Protocol.Data;

namespace ViewModels.Trips.Boards.Common
{
    public static class DisplayTripExtensions
	{
		public static string AsString(this DisplayTrip.STATUS status)
		{
			return status switch
			{
				DisplayTrip.STATUS.UNPICKUPABLE => "Cannot pick-up",
				DisplayTrip.STATUS.UNDELIVERABLE => "Undeliverable",
				DisplayTrip.STATUS.UNDELIVERABLE_NEW => "Undeliverable",
				_ => TripExtensions.AsString((STATUS)status)
			};
		}
	}
}
