// Stand-in server, trips area: the actions of the trips screens, answered from what the carrier keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Protocol.Data;

namespace Server
{
	public partial class StandInServer
	{
		/// <summary>
		/// A long poll of the trip-update feed is answered empty after this long (the client gives up after 285 s).
		/// </summary>
		public static TimeSpan FeedPollTimeout = TimeSpan.FromSeconds(60);

		/// <summary>
		/// One message of the trip-update feed as the listener reads it: Id to acknowledge it, Data the message.
		/// </summary>
		public class FeedPacket
		{
			public long Id;
			public TripUpdateMessage Data;
		}

		public partial class Carrier
		{
			public readonly Dictionary<long, Schedule> Schedules = new Dictionary<long, Schedule>();                                     // Schedule id -> schedule
			public readonly Dictionary<string, Notes> StaffNotes = new Dictionary<string, Notes>(StringComparer.OrdinalIgnoreCase);       // Staff id -> notes
			public readonly Dictionary<string, Images> TripImages = new Dictionary<string, Images>(StringComparer.OrdinalIgnoreCase);     // Trip id -> images taken by drivers
			[JsonIgnore]
			public readonly Dictionary<string, List<FeedPacket>> Feed = new Dictionary<string, List<FeedPacket>>();                       // "board/listener" -> messages not yet acknowledged
			public long LastTripNumber, LastScheduleId, LastPacketId;
		}

		/// <summary>
		/// Seed line: image &lt;trip id&gt; &lt;status&gt; &lt;yyyy-MM-ddTHH:mm&gt; &lt;name&gt; &lt;base64 image&gt;
		/// (a picture a driver's device took of the trip at that status).
		/// </summary>
		private static bool SeedTrips(Carrier c, string[] w)
		{
			switch (w[0].ToLower())
			{
			case "image":
				if (!c.TripImages.TryGetValue(w[1], out Images Kept))
					c.TripImages[w[1]] = Kept = new Images();
				Kept.Add(new Image { Status = (STATUS)Enum.Parse(typeof(STATUS), w[2], true), DateTime = DateTimeOffset.Parse(w[3]), Name = w[4], Bytes = Convert.FromBase64String(w[5]) });
				return true;
			}
			return false;
		}

		private (int, string)? AnswerTrips(Session s, string action, string body)
		{
			Carrier C = s.Carrier;
			switch (action)
			{
			case "AddUpdateTrip":
				KeepTrip(s, Read<Trip>(body), action);
				return (200, "");
			case "AddUpdateTripAutoCreate":
			case "AddUpdateTripAutoCreateDontUpdateAddresses":
				var Auto = Read<Trip>(body);
				AutoCreate(C, Auto, action == "AddUpdateTripAutoCreate");
				KeepTrip(s, Auto, action);
				return Reply(true);
			case "AddUpdateTrips":
				var List = Read<TripUpdateList>(body);
				foreach (TripUpdate T in List.Trips)
					KeepTrip(s, new Trip(T) { Program = T.Program.Length > 0 ? T.Program : List.Program }, action);
				return (200, "");
			case "GetTrip":
				var Get = Read<GetTrip>(body);
				return Reply(C.Trips.TryGetValue(Get.TripId, out Trip Found) ? Get.Signatures ? Found : new Trip(Found) : new Trip());
			case "GetTrips":
				return Reply(new TripList(Read<TripIdList>(body).Where(C.Trips.ContainsKey).Select(i => C.Trips[i])));
			case "GetTripsByStatus":
				var Statuses = Read<StatusRequest>(body);
				return Reply(new TripList(C.Trips.Values.Where(t => Statuses.Contains(t.Status1))));
			case "SearchTrips":
				return Reply(new TripList(SearchTrips(C, Read<SearchTrips>(body))));
			case "GetNextTripId":
				string NextId;
				do
					NextId = (++C.LastTripNumber).ToString();
				while (C.Trips.ContainsKey(NextId));
				return Reply(NextId);
			case "IsTripIdValid":
				string Id = Read<string>(body) ?? "";
				return Reply(Id.Trim().Length > 0 && Id.IndexOfAny(new[] { '/', '\\', '#', '?' }) < 0 && !Id.Any(char.IsControl));
			case "UpdateTripStatus":
				UpdateTripStatus(s, Read<TripUpdateStatus>(body));
				return (200, "");
			case "GetSchedules":
				var All = new Schedules();
				All.AddRange(C.Schedules.Values);
				return Reply(All);
			case "AddUpdateSchedule":
				var Sched = Read<Schedule>(body);
				if (Sched.Id <= 0)                    // A new schedule (the dialog sends -1)
					Sched.Id = ++C.LastScheduleId;
				C.Schedules[Sched.Id] = Sched;
				return Reply(Sched.Id);
			case "DeleteSchedule":
				C.Schedules.Remove(Read<long>(body));
				return (200, "");
			case "GetStaffNotes":
				return Reply(C.StaffNotes.TryGetValue(Read<Dictionary<string, string>>(body)["staffId"], out Notes StaffNotes) ? StaffNotes : new Notes());
			case "AddUpdateStaffNote":
				var Args = Read<Dictionary<string, string>>(body);
				if (!C.StaffNotes.TryGetValue(Args["staffId"], out Notes Kept))
					C.StaffNotes[Args["staffId"]] = Kept = new Notes();
				Kept.RemoveAll(n => n.NoteId == Args["noteName"]);
				Kept.Add(new Note { NoteId = Args["noteName"], Text = Args["note"] });
				return (200, "");
			case "DownloadImageByType":
				var Wanted = Read<GetImages>(body);
				return Reply(Wanted.ImageType == GetImages.IMAGE_TYPE.TRIP && C.TripImages.TryGetValue(Wanted.ImageNameOrId, out Images TripImages) ? TripImages : new Images());
			case "ListenTripUpdateTripUpdateMessage":
				return Reply(ListenFeed(C, Read<Dictionary<string, string>>(body)));
			case "ListenTripUpdateTripUpdateMessageAck":
				var Acked = Read<List<long>>(body);
				foreach (List<FeedPacket> Queue in C.Feed.Values)
					Queue.RemoveAll(p => Acked.Contains(p.Id));
				return Reply("OK");
			case "SendTripUpdateTripUpdateMessage":
				var Sent = JsonConvert.DeserializeAnonymousType(body, new { A = new Dictionary<string, string>(), D = new List<TripUpdateMessage>() });
				foreach (TripUpdateMessage M in Sent.D)
					PostToBoard(C, Sent.A["t"], M);
				return Reply(true);
			}
			return null;
		}

		/// <summary>
		/// What an auto-create save adds before the trip is kept: the account (its company named as the trip's billing company),
		/// service level and package types the trip names that the carrier doesn't keep yet, and, updating addresses, the pickup
		/// and delivery companies in the account's address book (replacing those of the same name).
		/// </summary>
		private static void AutoCreate(Carrier c, Trip trip, bool updateAddresses)
		{
			if (trip.AccountId.Trim() != "" && !c.Accounts.ContainsKey(trip.AccountId))
				c.Accounts[trip.AccountId] = new CustomerCompany(trip.Program) { CustomerCode = trip.AccountId, Company = new Company { CompanyName = trip.BillingCompanyName, CompanyNumber = trip.AccountId, CompanyId = ++c.LastCompanyId } };
			if (trip.ServiceLevel.Trim() != "" && !c.ServiceLevels.Any(l => l.NewName == trip.ServiceLevel))
				c.ServiceLevels.Add(new ServiceLevel { OldName = trip.ServiceLevel, NewName = trip.ServiceLevel, Id = NextId(c, "service level", c.ServiceLevels.Select(l => l.Id)) });
			foreach (string Type in trip.Packages.Select(p => p.PackageType).Concat(new[] { trip.PackageType }).Where(p => p.Trim() != "").Distinct().ToList())
				if (!c.PackageTypes.Any(p => p.Description == Type))
					c.PackageTypes.Add(new PackageType { Description = Type, PackageTypeId = NextId(c, "package type", c.PackageTypes.Select(p => p.PackageTypeId)) });
			if (!updateAddresses || trip.AccountId.Trim() == "")
				return;
			if (!c.AddressBooks.TryGetValue(trip.AccountId, out List<Company> Book))
				c.AddressBooks[trip.AccountId] = Book = new List<Company>();
			foreach (Company Co in new[]
			         {
				         new Company { CompanyName = trip.PickupCompanyName, ContactName = trip.PickupContact, Suite = trip.PickupAddressSuite, AddressLine1 = trip.PickupAddressAddressLine1, City = trip.PickupAddressCity,
				                       Region = trip.PickupAddressRegion, PostalCode = trip.PickupAddressPostalCode, Country = trip.PickupAddressCountry, Phone = trip.PickupAddressPhone },
				         new Company { CompanyName = trip.DeliveryCompanyName, ContactName = trip.DeliveryContact, Suite = trip.DeliveryAddressSuite, AddressLine1 = trip.DeliveryAddressAddressLine1, City = trip.DeliveryAddressCity,
				                       Region = trip.DeliveryAddressRegion, PostalCode = trip.DeliveryAddressPostalCode, Country = trip.DeliveryAddressCountry, Phone = trip.DeliveryAddressPhone }
			         }.Where(co => co.CompanyName.Trim() != ""))
			{
				Co.CompanyId = Book.Find(b => SameName(b, Co))?.CompanyId ?? ++c.LastCompanyId;
				Book.RemoveAll(b => SameName(b, Co));
				Book.Add(Co);
			}
		}

		/// <summary>
		/// Keeps the trip (replacing the one with its id), logs it and sends it on to the boards its broadcast flags name.
		/// </summary>
		private void KeepTrip(Session s, Trip trip, string operation)
		{
			trip.LastModified = DateTimeOffset.Now;
			StampStatusTimes(trip);
			s.Carrier.Trips[trip.TripId] = trip;
			AddLog(s, LOG.TRIP, trip.TripId, operation, trip);
			Broadcast(s.Carrier, trip.B, new TripUpdateMessage { Action = TripUpdateMessage.ACTION.UPDATE_TRIP, Status = trip.Status1, Status1 = trip.Status2, Status2 = trip.Status3, Driver = trip.Driver, TripIdList = new List<string> { trip.TripId } });
		}

		/// <summary>
		/// Sets the statuses (and the driver, when one is named) of the kept trips in the list, logs each, and sends the change on
		/// to the boards the broadcast flags name.
		/// </summary>
		private void UpdateTripStatus(Session s, TripUpdateStatus update)
		{
			foreach (string Id in update.TripIdList)
			{
				if (!s.Carrier.Trips.TryGetValue(Id, out Trip T))
					continue;
				T.Status1 = update.Status;
				T.Status2 = update.Status1;
				T.Status3 = update.Status2;
				T.Ds |= update.DeviceStatus;
				if (update.Driver.Length > 0)
					T.Driver = update.Driver;
				T.LastModified = DateTimeOffset.Now;
				StampStatusTimes(T);
				AddLog(s, LOG.TRIP, Id, "UpdateTripStatus", T);
			}
			// The drivers board holds only the trips it was sent whole, so a trip given to a driver goes to it as a trip update
			var Message = new TripUpdateMessage(TripUpdateMessage.ACTION.UPDATE_STATUS, "", update);
			Broadcast(s.Carrier, update.Broadcast & ~TripUpdateStatus.BROADCAST.DRIVERS_BOARD, Message);
			if (update.BroadcastToDriversBoard)
				PostToBoard(s.Carrier, Messaging.DRIVERS_BOARD, update.Status == STATUS.DISPATCHED ? new TripUpdateMessage(Message) { Action = TripUpdateMessage.ACTION.UPDATE_TRIP } : Message);
		}

		/// <summary>
		/// A trip that has reached picked up, delivered or verified without that time gets it now: the boards and
		/// Edit Selected Trips send the status alone, and the searches by time and the reports read the times.
		/// </summary>
		private static void StampStatusTimes(Trip t)
		{
			bool Reached(STATUS status) => t.Status1 >= status && t.Status1 <= STATUS.INVOICED;
			if (Reached(STATUS.PICKED_UP) && t.PickupTime == null)
				t.PickupTime = t.LastModified;
			if (Reached(STATUS.DELIVERED) && t.DeliveryTime == null)
				t.DeliveryTime = t.LastModified;
			if (Reached(STATUS.VERIFIED) && t.VerifiedTime == DateTimeOffset.MinValue)
				t.VerifiedTime = t.LastModified;
		}

		private static IEnumerable<Trip> SearchTrips(Carrier c, SearchTrips r)
		{
			if (r.ByTripId)
				return c.Trips.TryGetValue(r.TripId, out Trip T) ? new[] { T } : new Trip[0];

			bool InRange(DateTimeOffset? time) => time >= r.FromDate && time <= r.ToDate;
			return c.Trips.Values.Where(t => t.Status1 >= r.StartStatus && (r.EndStatus == STATUS.UNSET || t.Status1 <= r.EndStatus)
				&& (!r.ByReference || t.Reference.Equals(r.Reference, StringComparison.OrdinalIgnoreCase))
				&& (r.CompanyCode.Length == 0 || t.AccountId.Equals(r.CompanyCode, StringComparison.OrdinalIgnoreCase))
				&& (r.SelectedCompanyPUAddressName.Length == 0 || t.PickupCompanyName.Equals(r.SelectedCompanyPUAddressName, StringComparison.OrdinalIgnoreCase))
				&& (r.SelectedCompanyDelAddressName.Length == 0 || t.DeliveryCompanyName.Equals(r.SelectedCompanyDelAddressName, StringComparison.OrdinalIgnoreCase))
				&& (r.PackageType.Length == 0 || t.PackageType == r.PackageType || t.Packages.Any(p => p.PackageType == r.PackageType))
				&& (r.ServiceLevel.Length == 0 || t.ServiceLevel == r.ServiceLevel)
				&& (r.ByPUTime || r.ByDelTime || r.ByVerTime ? (r.ByPUTime && InRange(t.PickupTime)) || (r.ByDelTime && InRange(t.DeliveryTime)) || (r.ByVerTime && InRange(t.VerifiedTime)) : InRange(t.CallTime)));
		}

		/// <summary>
		/// Queues a copy of the message for every board the flags name (the driver's devices listen on DRIVERS).
		/// </summary>
		private void Broadcast(Carrier c, TripUpdateStatus.BROADCAST flags, TripUpdateMessage message)
		{
			if ((flags & TripUpdateStatus.BROADCAST.DRIVERS_BOARD) != 0)
				PostToBoard(c, Messaging.DRIVERS_BOARD, message);
			if ((flags & TripUpdateStatus.BROADCAST.DISPATCH_BOARD) != 0)
				PostToBoard(c, Messaging.DISPATCH_BOARD, message);
			if ((flags & TripUpdateStatus.BROADCAST.DRIVER) != 0)
				PostToBoard(c, Messaging.DRIVERS, message);
			if ((flags & TripUpdateStatus.BROADCAST.SEARCH_TRIPS) != 0)
				PostToBoard(c, Messaging.SEARCH_TRIPS, message);
		}

		/// <summary>
		/// Queues the message for every listener of the board and wakes the waiting polls.
		/// </summary>
		private void PostToBoard(Carrier c, string board, TripUpdateMessage message)
		{
			foreach (var Listener in c.Feed.Where(f => f.Key.StartsWith(board + "/")))
				Listener.Value.Add(new FeedPacket { Id = ++c.LastPacketId, Data = new TripUpdateMessage(message) { Board = board, TripSortOrder = message.TripSortOrder } });
			Monitor.PulseAll(this);
		}

		/// <summary>
		/// A listener (board t, listener q) gets its unacknowledged messages, waiting for one until the poll times out.
		/// </summary>
		private List<FeedPacket> ListenFeed(Carrier c, Dictionary<string, string> args)
		{
			string Key = args["t"] + "/" + args["q"];
			if (!c.Feed.ContainsKey(Key))
				c.Feed[Key] = new List<FeedPacket>();

			DateTime Until = DateTime.UtcNow + FeedPollTimeout;
			for (TimeSpan Left; c.Feed[Key].Count == 0 && (Left = Until - DateTime.UtcNow) > TimeSpan.Zero;)
				Monitor.Wait(this, Left);
			return c.Feed[Key].ToList();
		}
	}
}
