// Stand-in server, actions part: answers the actions the client calls from its start to the main
// menu (Login, LoginAsDriver, ReLogin, Ping, MenuPreferences, Preferences, UpdatePreference, Roles, StaffMemberRoles, IsIds,
// IsNewCarrier, ClientCrashLog, SignOut) from the carriers, staff, roles and preferences it was
// seeded with and what the client has sent it since; every other action is handed on to the
// areas' partial files (StandInServer.<Area>.cs), each with its own switch. State is kept in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Protocol.Data;
using Utils;

namespace Server
{
	public partial class StandInServer
	{
		public const string TIME_ERROR = "TimeError";

		/// <summary>
		/// One carrier's kept data; each area adds its own in its partial file.
		/// </summary>
		public partial class Carrier
		{
			public string Id;
			public bool IsIds;
			public bool IsSetUp;                                                                                // CreateCarrier has set it up: no longer new
			[JsonIgnore]
			public bool IsNew => Preferences.Count == 0 && !IsSetUp;
			public Dictionary<string, int> LastIds = new Dictionary<string, int>();                              // Kind of item -> the last id given out (NextId)
			public readonly Dictionary<string, Role> Roles = new Dictionary<string, Role>(StringComparer.OrdinalIgnoreCase);
			public readonly Dictionary<string, StaffMember> Staff = new Dictionary<string, StaffMember>(StringComparer.OrdinalIgnoreCase);
			public readonly MenuPreference Menu = new MenuPreference();
			public readonly Preferences Preferences = new Preferences();
			public readonly Dictionary<string, Trip> Trips = new Dictionary<string, Trip>(StringComparer.OrdinalIgnoreCase);                 // Trip id -> trip
			public readonly Dictionary<string, CustomerCompany> Accounts = new Dictionary<string, CustomerCompany>(StringComparer.OrdinalIgnoreCase);  // Customer code -> account
			public readonly List<LogEntry> Log = new List<LogEntry>();
		}

		/// <summary>
		/// A staff member as kept: the staff record the client sent (its password in plain text) and the names of the roles held.
		/// </summary>
		public class StaffMember
		{
			public Staff Record = new Staff { Enabled = true };
			public List<string> Roles = new List<string>();

			[JsonIgnore]
			public string UserName => Record.StaffId;
		}

		public class Session
		{
			public Carrier Carrier;
			public StaffMember Staff;
			public string Program;
		}

		public readonly Dictionary<string, Carrier> Carriers = new Dictionary<string, Carrier>(StringComparer.OrdinalIgnoreCase);
		public readonly List<CrashReport> CrashReports = new List<CrashReport>();
		private readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();  // Auth token -> session

		/// <summary>
		/// Seed lines (words split by spaces, # starts a comment):
		///   carrier &lt;id&gt; [ids]                  the lines after it belong to this carrier; ids: a carrier of the service itself (IsIds: the Ids menus)
		///   role &lt;name&gt; [flag ...]              Role flags it grants (IsAdministrator, IsDriver, Shipment, Search, ...)
		///   staff &lt;user&gt; &lt;password&gt; [role ...]  a staff member who can log in, and the roles held
		///   menu [flag ...]                      MenuPreference flags (AutoOpenMenuTab, IsLanvaria, IsPriority, HasInventory)
		///   preference &lt;description&gt; &lt;value&gt;  true/false switches it, anything else is its text value (a whole number its int value too)
		/// A carrier without preferences is a new carrier (IsNewCarrier) until CreateCarrier sets it up.
		/// </summary>
		public static StandInServer FromSeed(IEnumerable<string> lines)
		{
			var Server = new StandInServer();
			Carrier C = null;
			foreach (string Line in lines)
			{
				string[] W = Line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (W.Length == 0)
					continue;

				switch (W[0].ToLower())
				{
				case "carrier":
					Server.Carriers[W[1]] = C = new Carrier { Id = W[1], IsIds = W.Skip(2).Contains("ids") };
					break;
				case "role":
					var R = new Role { Name = W[1] };
					foreach (string Flag in W.Skip(2))
						typeof(Role).GetProperty(Flag).SetValue(R, true);
					R.JsonObject = R.ToJson;
					C.Roles[W[1]] = R;
					break;
				case "staff":
					C.Staff[W[1]] = new StaffMember { Record = new Staff { StaffId = W[1], Password = W[2], FirstName = W[1], Enabled = true }, Roles = W.Skip(3).ToList() };
					break;
				case "menu":
					foreach (string Flag in W.Skip(1))
						typeof(MenuPreference).GetProperty(Flag).SetValue(C.Menu, true);
					break;
				case "preference":
					string Value = W[W.Length - 1];
					bool IsBool = bool.TryParse(Value, out bool On), IsInt = int.TryParse(Value, out int Number);
					C.Preferences.Add(new Preference
					{
						Id = NextId(C, "preference", C.Preferences.Select(p => p.Id)),
						DisplayOrder = C.Preferences.Count + 1,
						Description = string.Join(" ", W.Skip(1).Take(W.Length - 2)),
						DataType = IsBool ? Preference.BOOL : IsInt ? Preference.INT : Preference.STRING,
						Enabled = !IsBool || On,
						StringValue = IsBool ? "" : Value,
						IntValue = Number
					});
					break;
				default:
					if (!(SeedTrips(C, W) || SeedCustomers(C, W) || SeedPricing(C, W) || SeedStaff(C, W) || SeedMaps(C, W)))
						throw new FormatException("Unknown seed line: " + Line);
					break;
				}
			}
			return Server;
		}

		private static T Read<T>(string json) => JsonConvert.DeserializeObject<T>(json);
		private static (int, string) Reply(object value) => (200, JsonConvert.SerializeObject(value));

		/// <summary>
		/// The answer to one request: HTTP status and JSON body. 401 when the action needs a
		/// signed-in session and the auth token names none (or has expired), 404 for an action
		/// this server does not keep.
		/// </summary>
		public (int Status, string Json) Answer(string action, string auth, string body)
		{
			lock (this)
			{
				(string Token, bool Ok) = auth.FromTimeLimitedToken();
				Session S = Ok && Sessions.TryGetValue(Token, out Session Found) ? Found : null;
				Console.WriteLine($"{DateTime.Now:T} {action} {S?.Staff.UserName}@{S?.Carrier.Id}");

				switch (action)
				{
				case "Login":
				case "LoginAsDriver":
					return Reply(Login(Read<Dictionary<string, string>>(body), action == "LoginAsDriver"));
				case "Ping":
					return Reply(Ok ? "OK" : TIME_ERROR);
				case "ClientCrashLog":
					CrashReports.Add(Read<CrashReport>(body));
					return (200, "");
				}

				if (S == null)
					return (401, "");

				switch (action)
				{
				case "ReLogin":
					return Reply(NewSession(S).ToTimeLimitedToken());
				case "MenuPreferences":
					return Reply(S.Carrier.Menu);
				case "Preferences":
					return Reply(S.Carrier.Preferences);
				case "Roles":
					return Reply(RolesOf(S.Carrier, S.Carrier.Roles.Keys));
				case "StaffMemberRoles":
					return Reply(RolesOf(S.Carrier, S.Carrier.Staff.TryGetValue(Read<string>(body), out StaffMember Member) ? Member.Roles : new List<string>()));
				case "IsIds":
					return Reply(S.Carrier.IsIds);
				case "UpdatePreference":
					// One the carrier does not hold (a new one has Id 0 until the next load) is kept as a new one
					var Changed = Read<Preference>(body);
					int Index = S.Carrier.Preferences.FindIndex(p => Changed.Id != 0 ? p.Id == Changed.Id : p.Description == Changed.Description);
					Changed.Id = Index >= 0 ? S.Carrier.Preferences[Index].Id : NextId(S.Carrier, "preference", S.Carrier.Preferences.Select(p => p.Id));
					Keep(S.Carrier.Preferences, Changed, p => p.Id == Changed.Id);
					return (200, "");
				case "IsNewCarrier":
					return Reply(S.Carrier.IsNew);
				case "SignOut":
					foreach (string T in Sessions.Where(s => s.Value == S).Select(s => s.Key).ToList())
						Sessions.Remove(T);
					Console.WriteLine($"{S.Staff.UserName}@{S.Carrier.Id} signed out after {Read<SignOut>(body).Time}");
					return (200, "");
				}
				return AnswerTrips(S, action, body) ?? AnswerCustomers(S, action, body) ?? AnswerPricing(S, action, body) ?? AnswerStaff(S, action, body) ?? AnswerMaps(S, action, body) ?? (404, "");
			}
		}

		/// <summary>
		/// Login fields arrive as time-limited tokens: one that no longer decodes gives TIME_ERROR,
		/// an unknown carrier, user or wrong password gives "", success a time-limited auth token.
		/// </summary>
		private string Login(Dictionary<string, string> args, bool asDriver)
		{
			(string CarrierId, bool OkC) = args["c"].FromTimeLimitedToken();
			(string UserName, bool OkU) = args["u"].FromTimeLimitedToken();
			(string Password, bool OkP) = args["p"].FromTimeLimitedToken();
			(string _, bool OkT) = args["ut"].FromTimeLimitedToken();
			if (!(OkC && OkU && OkP && OkT))
				return TIME_ERROR;

			if (Carriers.TryGetValue(CarrierId.Trim(), out Carrier C) && C.Staff.TryGetValue(UserName.Trim(), out StaffMember Member) && Member.Record.Password == Password
			    && Member.Record.Enabled && (!asDriver || RolesOf(C, Member.Roles).Any(r => r.IsDriver)))
			{
				var S = new Session { Carrier = C, Staff = Member, Program = args["pgm"] };
				AddLog(S, LOG.LOGIN, Member.UserName, asDriver ? "Driver login" : "Login", "");
				return NewSession(S).ToTimeLimitedToken();
			}

			Console.WriteLine($"Login refused: {UserName}@{CarrierId}");
			return "";
		}

		private string NewSession(Session session)
		{
			string Token = Guid.NewGuid().ToString("N");
			Sessions[Token] = session;
			return Token;
		}

		/// <summary>
		/// Keeps a log entry of the given kind for key (a user name, staff id or trip id), as GetLog answers them;
		/// the audit trails show its time, operation, description (the key and who made the change), program and data.
		/// </summary>
		private static void AddLog(Session s, LOG kind, string key, string operation, object data)
		{
			var Now = DateTimeOffset.Now;
			s.Carrier.Log.Add(new LogEntry
			{
				PartitionKey = $"{kind}:{key}",
				RowKey = Now.UtcTicks.ToString("D19"),
				Timestamp = Now,
				TimeZoneOffset = (int)Now.Offset.TotalMinutes,
				Operation = operation,
				Description = $"{key} ({s.Staff.UserName})",
				Program = s.Program,
				Data = data as string ?? JsonConvert.SerializeObject(data)
			});
		}

		private static Roles RolesOf(Carrier carrier, IEnumerable<string> names)
		{
			var Result = new Roles();
			Result.AddRange(names.Where(carrier.Roles.ContainsKey).Select(n => carrier.Roles[n]));
			return Result;
		}
	}
}
