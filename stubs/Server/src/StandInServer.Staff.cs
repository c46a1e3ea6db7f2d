// Stand-in server, staff area: the actions of the staff screens, answered from what the carrier keeps:
// staff members, roles, shifts, the log, carriers, backups, invoices and the reports computed from
// the trips, accounts and staff kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Protocol.Data;
using Utils;

namespace Server
{
	public partial class StandInServer
	{
		public partial class Carrier
		{
			public readonly List<StaffShift> Shifts = new List<StaffShift>();
			public readonly List<Invoice> Invoices = new List<Invoice>();

			/// <summary>
			/// Backup name -> the carrier's data as JSON; not part of the data a backup copies.
			/// </summary>
			[JsonIgnore]
			public Dictionary<string, string> Backups = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Process id -> the backup, restore or carrier creation it runs (IsProcessRunning).
		/// </summary>
		private readonly Dictionary<long, Task> Processes = new Dictionary<long, Task>();

		/// <summary>
		/// Seed lines of this area:
		///   shift &lt;name&gt; &lt;service level&gt; &lt;formula&gt;   a staff shift rate, every day, all day
		///   invoice &lt;number&gt; &lt;account&gt; &lt;yyyy-MM-dd&gt; [trip id ...]   an invoice made before
		/// </summary>
		private static bool SeedStaff(Carrier c, string[] w)
		{
			switch (w[0].ToLower())
			{
			case "shift":
				c.Shifts.Add(new StaffShift { ShiftName = w[1], ServiceLevel = w[2], Formula = string.Join(" ", w.Skip(3)), End = new TimeSpan(23, 59, 0) });
				return true;
			case "invoice":
				c.Invoices.Add(new Invoice
				{
					InvoiceNumber = long.Parse(w[1]), AccountId = w[2], InvoiceDateTime = DateTimeOffset.Parse(w[3]), TripIds = w.Skip(4).ToList(),
					BillingCompanyName = c.Accounts.TryGetValue(w[2], out CustomerCompany A) ? A.Company.CompanyName : w[2]
				});
				return true;
			}
			return false;
		}

		private (int, string)? AnswerStaff(Session s, string action, string body)
		{
			Carrier C = s.Carrier;
			switch (action)
			{
			case "GetStaff":
				var List = new StaffList();
				List.AddRange(C.Staff.Values.OrderBy(m => m.UserName).Select(m => WithoutPassword(m.Record)));
				return Reply(List);
			case "GetStaffAndRoles":
				var WithRoles = new StaffAndRolesList();
				WithRoles.AddRange(C.Staff.Values.OrderBy(m => m.UserName).Select(m => new StaffAndRoles(WithoutPassword(m.Record), RolesOf(C, m.Roles))));
				return Reply(WithRoles);
			case "StaffLookup":
				return Reply(Summaries(Lookup(C.Staff.Values.OrderBy(m => m.UserName, StringComparer.OrdinalIgnoreCase).ToList(), Read<StaffLookup>(body))));
			case "GetDrivers":
				return Reply(Summaries(C.Staff.Values.Where(m => RolesOf(C, m.Roles).Any(r => r.IsDriver)).OrderBy(m => m.UserName)));
			case "StaffMemberExists":
				return Reply(C.Staff.ContainsKey(Read<string>(body).Trim()));
			case "UpdateStaffMember":
				return UpdateStaffMember(s, Read<UpdateStaffMemberWithRolesAndZones>(body));
			case "DeleteStaffMember":
				string StaffId = Read<Dictionary<string, string>>(body)["staffId"];
				if (!C.Staff.TryGetValue(StaffId, out StaffMember Gone))
					return (404, "");
				C.Staff.Remove(StaffId);
				AddLog(s, LOG.STAFF, Gone.UserName, "Staff member deleted", WithoutPassword(Gone.Record));
				return (200, "");

			case "GetStaffShifts":
				var Shifts = new StaffShifts();
				Shifts.AddRange(C.Shifts.OrderBy(h => h.ShiftName));
				return Reply(Shifts);
			case "UpdateStaffShifts":
				foreach (StaffShiftUpdate U in Read<StaffShiftsUpdate>(body))
				{
					C.Shifts.RemoveAll(h => h.ShiftName == (U.OriginalName.IsNotNullOrWhiteSpace() ? U.OriginalName : U.ShiftName));
					if (!U.Delete)
						C.Shifts.Add(new StaffShift { ShiftName = U.ShiftName, Formula = U.Formula, StartDay = U.StartDay, Start = U.Start, EndDay = U.EndDay, End = U.End, ServiceLevel = U.ServiceLevel });
				}
				return (200, "");

			case "AddUpdateRole":
				var Role = Read<Role>(body);
				C.Roles[Role.Name] = Role;
				return (200, "");
			case "RenameRole":
				var Rename = Read<RoleRename>(body);
				var Renamed = Read<Role>(body);
				Renamed.Name = Rename.NewName;
				C.Roles.Remove(Rename.Name);
				C.Roles[Renamed.Name] = Renamed;
				foreach (StaffMember M in C.Staff.Values)
					M.Roles = M.Roles.Select(r => string.Equals(r, Rename.Name, StringComparison.OrdinalIgnoreCase) ? Renamed.Name : r).ToList();
				return (200, "");
			case "DeleteRoles":
				var Deleted = Read<DeleteRoles>(body);
				foreach (string Name in Deleted)
					C.Roles.Remove(Name);
				foreach (StaffMember M in C.Staff.Values)
					M.Roles.RemoveAll(r => Deleted.Contains(r, StringComparer.OrdinalIgnoreCase));
				return (200, "");

			case "GetLog":
				var Wanted = Read<LogLookup>(body);
				string Prefix = $"{Wanted.Log}:";
				var Log = new Log();
				Log.AddRange(C.Log.Where(e => (Wanted.Key.IsNullOrWhiteSpace() ? e.PartitionKey.StartsWith(Prefix) : e.PartitionKey.Equals(Prefix + Wanted.Key.Trim(), StringComparison.OrdinalIgnoreCase))
				                              && e.Timestamp.LocalDateTime.Date >= Wanted.FromDate.Date && e.Timestamp.LocalDateTime.Date <= Wanted.ToDate.Date)
				                  .OrderBy(e => e.RowKey));
				return Reply(Log);

			case "CreateCarrier":
				var Args = Read<Dictionary<string, string>>(body);
				string Id = Args["c"].Trim(), Admin = Args["a"].Trim();
				bool Own = Id.Equals(C.Id, StringComparison.OrdinalIgnoreCase) && C.IsNew;   // The caller's own carrier, while it is new
				if (Id.IsNullOrWhiteSpace() || (Carriers.ContainsKey(Id) && !Own))
					return (409, "");
				return Reply(StartProcess(() =>
				{
					var New = Own ? C : new Carrier { Id = Id };
					New.IsSetUp = true;
					var Administrator = new Role { Name = "Administrator", IsAdministrator = true };
					Administrator.JsonObject = Administrator.ToJson;
					New.Roles[Administrator.Name] = Administrator;
					New.Staff[Admin] = new StaffMember { Record = new Staff { StaffId = Admin, Password = Args["p"], FirstName = Admin, Enabled = true }, Roles = { Administrator.Name } };
					if (!Own)
						foreach (var Variables in C.FormulaVariables)      // The formula variables are the service's, the same for every carrier
							New.FormulaVariables[Variables.Key] = Variables.Value;
					Carriers[Id] = New;
				}));
			case "BackupList":
				var Names = new BackupList();
				Names.AddRange(C.Backups.Keys.OrderBy(n => n));
				return Reply(Names);
			case "BackupRestore":
				var Request = Read<BackupRestore>(body);
				if (Request.IsRestore && !C.Backups.ContainsKey(Request.Name))
					return (404, "");
				return Reply(StartProcess(() =>
				{
					if (!Request.IsRestore)
						C.Backups[Request.Name] = JsonConvert.SerializeObject(C);
					else
					{
						var Restored = JsonConvert.DeserializeObject<Carrier>(C.Backups[Request.Name]);   // A test restore only reads the backup back
						if (!Request.IsTestRestore)
							Restore(C, Restored);
					}
				}));
			case "DeleteBackups":
				var Doomed = Read<BackupList>(body);
				return Reply(Doomed.Count(C.Backups.Remove) == Doomed.Count);
			case "IsProcessRunning":
				return Reply(Processes.TryGetValue(Read<long>(body), out Task Process) && !Process.IsCompleted);

			case "AddInvoice":
				var Invoice = Read<Invoice>(body);
				Invoice.InvoiceNumber = NextId(C, "invoice", C.Invoices.Select(i => (int)i.InvoiceNumber));
				C.Invoices.Add(Invoice);
				return Reply(Invoice.InvoiceNumber);
			case "GetInvoices":
				var Find = Read<GetInvoices>(body);
				var Invoices = new Invoices();
				Invoices.AddRange(C.Invoices.Where(i => Find.InvoiceNumber != 0 ? i.InvoiceNumber == Find.InvoiceNumber
				                                        : Find.AccountId.IsNotNullOrWhiteSpace() ? i.AccountId.Equals(Find.AccountId, StringComparison.OrdinalIgnoreCase)
				                                        : i.InvoiceDateTime >= Find.FromDate && i.InvoiceDateTime <= Find.ToDate));
				return Reply(Invoices);
			case "Report":
				string Html = Report(C, Read<Report>(body));
				return Html == null ? (404, "") : Reply(new ReportReply { HtmlReport = Html });
			}
			return null;
		}

		private static Staff WithoutPassword(Staff record) => new Staff(record) { Password = "" };

		/// <summary>
		/// A new member, or the changes to one (in place, so a signed-in member's session sees them); an empty
		/// or undecodable password keeps the one kept, a new one arrives as a time-limited token.
		/// </summary>
		private (int, string) UpdateStaffMember(Session s, UpdateStaffMemberWithRolesAndZones update)
		{
			Staff Record = update.Staff;
			Record.StaffId = Record.StaffId.Trim();
			if (Record.StaffId.IsNullOrWhiteSpace())
				return (400, "");
			bool IsNew = !s.Carrier.Staff.TryGetValue(Record.StaffId, out StaffMember Member);
			if (IsNew)
				s.Carrier.Staff[Record.StaffId] = Member = new StaffMember();
			(string Password, bool Ok) = Record.Password.FromTimeLimitedToken();
			Record.Password = Ok ? Password : Member.Record.Password;
			Member.Record = Record;
			Member.Roles = update.Roles.Select(r => r.Name).ToList();
			AddLog(s, LOG.STAFF, Record.StaffId, IsNew ? "Staff member added" : "Staff member updated", new { Staff = WithoutPassword(Record), Member.Roles });
			return (200, "");
		}

		private static List<StaffMember> Lookup(List<StaffMember> ordered, StaffLookup lookup)
		{
			int Count = lookup.PreFetchCount > 0 ? lookup.PreFetchCount : ordered.Count;
			switch (lookup.Fetch)
			{
			case PreFetch.PREFETCH.LAST:
				return ordered.Skip(Math.Max(0, ordered.Count - Count)).ToList();
			case PreFetch.PREFETCH.RANGE:
				return ordered.Where(m => string.Compare(m.UserName, lookup.Key, StringComparison.OrdinalIgnoreCase) >= 0).Take(Count).ToList();
			case PreFetch.PREFETCH.MATCH:
				return ordered.Where(m => m.UserName.StartsWith(lookup.Key, StringComparison.OrdinalIgnoreCase)).Take(Count).ToList();
			default:
				return ordered.Take(Count).ToList();
			}
		}

		private static StaffLookupSummaryList Summaries(IEnumerable<StaffMember> members)
		{
			var List = new StaffLookupSummaryList();
			List.AddRange(members.Select(m => new StaffLookupSummary { StaffId = m.UserName, FirstName = m.Record.FirstName, LastName = m.Record.LastName, AddressLine1 = m.Record.Address?.AddressLine1 ?? "" }));
			return List;
		}

		/// <summary>
		/// Runs work after the request that starts it (under the server's lock) and gives its process id.
		/// </summary>
		private long StartProcess(Action work)
		{
			long Id = Processes.Count + 1;
			Processes[Id] = Task.Run(() =>
			{
				lock (this)
				{
					try { work(); }
					catch (Exception E) { Console.WriteLine($"Process {Id}: {E.Message}"); }
				}
			});
			return Id;
		}

		/// <summary>
		/// The restored copy takes the carrier's place, keeping its backups, the boards' live listener queues and the ids given out; sessions move to it.
		/// </summary>
		private void Restore(Carrier current, Carrier restored)
		{
			restored.Backups = current.Backups;
			foreach (var Queue in current.Feed)
				restored.Feed[Queue.Key] = Queue.Value;
			(restored.LastIds, restored.LastCompanyId, restored.LastTripNumber, restored.LastScheduleId, restored.LastPacketId) =
				(current.LastIds, current.LastCompanyId, current.LastTripNumber, current.LastScheduleId, current.LastPacketId);       // Ids given out since the backup are not given again
			Carriers[current.Id] = restored;
			foreach (Session S in Sessions.Values.Where(v => v.Carrier == current))
			{
				S.Carrier = restored;
				if (restored.Staff.TryGetValue(S.Staff.UserName, out StaffMember Member))
					S.Staff = Member;
			}
		}

		/// <summary>
		/// The named report (names as the report screens send them, any case) for its arguments, as an HTML page
		/// computed from the trips, accounts, staff and invoices kept; null for a report this server does not make.
		/// Dates: DateTimeArg1..2, whole days, on the call time (invoices: their date); StringArg1: a driver or account ("All" or empty: all), a trip id
		/// or an invoice number; DecimalArg1..2: a status range (UNSET: open) or an invoice number.
		/// </summary>
		private static string Report(Carrier c, Report r)
		{
			string Arg = r.StringArg1.Trim();
			bool All = Arg.IsNullOrWhiteSpace() || Arg.Equals("All", StringComparison.OrdinalIgnoreCase);
			var InRange = c.Trips.Values.Where(t => t.CallTime?.Date >= r.DateTimeArg1.Date && t.CallTime?.Date <= r.DateTimeArg2.Date).OrderBy(t => t.CallTime).ToList();
			var ByDriver = InRange.Where(t => All || t.Driver.Equals(Arg, StringComparison.OrdinalIgnoreCase)).ToList();
			var Body = new StringBuilder();

			switch (r.Name.ToLower())
			{
			case "generaltripreport":
				Table(Body, InRange.Where(t => (All || t.AccountId.Equals(Arg, StringComparison.OrdinalIgnoreCase)) && (r.DecimalArg1 == 0 || (int)t.Status1 >= r.DecimalArg1) && (r.DecimalArg2 == 0 || (int)t.Status1 <= r.DecimalArg2)), TripColumns);
				break;
			case "drivermanifest":
			case "driverarrivetimereport":
				foreach (var Driver in ByDriver.GroupBy(t => t.Driver).OrderBy(g => g.Key))
				{
					Body.Append($"<h2>{Encode(DriverName(c, Driver.Key))}</h2>");
					Table(Body, Driver, TripColumns.Where(col => col.Header != "Driver").Concat(new (string, Func<Trip, object>)[] { ("Picked up", t => t.PickupTime), ("Delivered", t => t.DeliveryTime) }).ToArray());
				}
				break;
			case "fuelsurchargeperiod":
			case "fuelsurchargedaily":
				bool Daily = r.Name.ToLower().EndsWith("daily");
				Table(Body, ByDriver.GroupBy(t => (Daily ? t.CallTime?.ToString("yyyy-MM-dd") : "", t.Driver)).OrderBy(g => g.Key),
				      new (string, Func<IGrouping<(string, string), Trip>, object>)[]
				      {
					      ("Date", g => g.Key.Item1), ("Driver", g => DriverName(c, g.Key.Item2)), ("Shipments", g => g.Count()),
					      ("Fuel surcharge", g => g.SelectMany(t => t.TripCharges).Where(ch => c.Charges.Any(k => k.IsFuelSurcharge && k.ChargeId == ch.ChargeId)).Sum(ch => ch.Value)),
					      ("Total", g => g.Sum(t => t.TotalAmount))
				      });
				break;
			case "calltakerstatistics":
			case "calltakerdaily":
			case "calltakerrevenue":
				bool PerDay = r.Name.ToLower().EndsWith("daily");
				Table(Body, InRange.GroupBy(t => (PerDay ? t.CallTime?.ToString("yyyy-MM-dd") : "", t.CallTakerId)).OrderBy(g => g.Key),
				      new (string, Func<IGrouping<(string, string), Trip>, object>)[]
				      {
					      ("Date", g => g.Key.Item1), ("Call taker", g => DriverName(c, g.Key.Item2)), ("Shipments", g => g.Count()),
					      ("Pieces", g => g.Sum(t => t.Pieces)), ("Weight", g => g.Sum(t => t.Weight)), ("Revenue", g => g.Sum(t => t.TotalAmount))
				      });
				break;
			case "glpostingtotals":
				Table(Body, InRange.Where(t => t.Status1 >= STATUS.POSTED && t.Status1 != STATUS.DELETED).GroupBy(t => t.AccountId).OrderBy(g => g.Key),
				      new (string, Func<IGrouping<string, Trip>, object>)[]
				      {
					      ("Account", g => AccountName(c, g.Key)), ("Shipments", g => g.Count()), ("Amount", g => g.Sum(t => t.TotalAmount - t.TotalTaxAmount)),
					      ("Tax", g => g.Sum(t => t.TotalTaxAmount)), ("Total", g => g.Sum(t => t.TotalAmount))
				      });
				break;
			case "waybillreport":
				if (!c.Trips.TryGetValue(Arg, out Trip Waybill))
					return null;
				Waybills(Body, c, new[] { Waybill });
				break;
			case "barcodetest":
				Table(Body, c.Trips.Values.OrderBy(t => t.TripId), new (string, Func<Trip, object>)[] { ("Shipment", t => t.TripId), ("Barcode", t => $"*{t.TripId}*") });
				break;
			case "invoicereport":
			case "bulkinvoicereport":
				var Invoices = long.TryParse(Arg, out long Number) ? c.Invoices.Where(i => i.InvoiceNumber == Number).ToList()
				               : c.Invoices.Where(i => i.InvoiceDateTime.Date >= r.DateTimeArg1.Date && i.InvoiceDateTime.Date <= r.DateTimeArg2.Date).ToList();
				if (Invoices.Count == 0)
					return null;
				foreach (Invoice I in Invoices.OrderBy(i => i.InvoiceNumber))
				{
					Body.Append($"<h2>Invoice {I.InvoiceNumber}, {I.InvoiceDateTime:yyyy-MM-dd}</h2><p>{Encode(I.BillingCompanyName)}<br>{Encode(AccountName(c, I.AccountId))}</p>");
					var Trips = I.TripIds.Where(c.Trips.ContainsKey).Select(id => c.Trips[id]).ToList();
					Table(Body, Trips, TripColumns);
					Body.Append($"<p>Total: {Trips.Sum(t => t.TotalAmount):0.00} (tax {Trips.Sum(t => t.TotalTaxAmount):0.00})</p>");
				}
				break;
			case "phoenixinvoicewaybill":
				var Invoice = c.Invoices.FirstOrDefault(i => i.InvoiceNumber == r.DecimalArg1);
				Waybills(Body, c, Invoice != null ? Invoice.TripIds.Where(c.Trips.ContainsKey).Select(id => c.Trips[id])
				                                  : InRange.Where(t => All || t.AccountId.Equals(Arg, StringComparison.OrdinalIgnoreCase)));
				break;
			default:
				return null;
			}
			return $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Encode(r.Name)}</title>"
			       + $"<style>@page {{ size: {(r.IsLandscape ? "landscape" : "portrait")}; }} td, th {{ border: 1px solid #999; padding: 2px 6px; }}</style></head>"
			       + $"<body><h1>{Encode(r.Name)}</h1><p>{Encode(c.Id)}{(r.DateTimeArg1 > DateTimeOffset.MinValue ? $", {r.DateTimeArg1:yyyy-MM-dd} - {r.DateTimeArg2:yyyy-MM-dd}" : "")}</p>{Body}</body></html>";
		}

		private static readonly (string Header, Func<Trip, object> Value)[] TripColumns =
		{
			("Shipment", t => t.TripId), ("Account", t => t.AccountId), ("Called", t => t.CallTime), ("Status", t => t.Status1.AsString()), ("Driver", t => t.Driver),
			("From", t => $"{t.PickupCompanyName}, {t.PickupAddressAddressLine1}, {t.PickupAddressCity}"), ("To", t => $"{t.DeliveryCompanyName}, {t.DeliveryAddressAddressLine1}, {t.DeliveryAddressCity}"),
			("Service", t => t.ServiceLevel), ("Pieces", t => t.Pieces), ("Weight", t => t.Weight), ("Total", t => t.TotalAmount)
		};

		private static void Table<T>(StringBuilder html, IEnumerable<T> rows, (string Header, Func<T, object> Value)[] columns)
		{
			html.Append("<table><tr>").Append(string.Concat(columns.Select(col => $"<th>{Encode(col.Header)}</th>"))).Append("</tr>");
			foreach (T Row in rows)
				html.Append("<tr>").Append(string.Concat(columns.Select(col => $"<td>{Encode(Format(col.Value(Row)))}</td>"))).Append("</tr>");
			html.Append("</table>");
		}

		private static void Waybills(StringBuilder html, Carrier c, IEnumerable<Trip> trips)
		{
			foreach (Trip T in trips)
			{
				html.Append($"<h2>Waybill {Encode(T.TripId)}</h2>");
				Table(html, new[] { T }, TripColumns.Concat(new (string, Func<Trip, object>)[] { ("Billing", t => $"{t.BillingCompanyName} ({AccountName(c, t.AccountId)})"), ("Reference", t => t.Reference), ("POP", t => t.POP), ("POD", t => t.POD) }).ToArray());
			}
		}

		private static string Format(object value) => value is decimal D ? D.ToString("0.##") : value is DateTimeOffset Time ? Time.ToString("yyyy-MM-dd HH:mm") : value?.ToString() ?? "";
		private static string Encode(string text) => WebUtility.HtmlEncode(text ?? "");

		private static string DriverName(Carrier c, string staffId) =>
			staffId != null && c.Staff.TryGetValue(staffId, out StaffMember M) && $"{M.Record.FirstName} {M.Record.LastName}".Trim() is string Name && Name != "" ? $"{Name} ({staffId})" : staffId ?? "";

		private static string AccountName(Carrier c, string accountId) =>
			accountId != null && c.Accounts.TryGetValue(accountId, out CustomerCompany A) && A.Company.CompanyName.IsNotNullOrWhiteSpace() ? $"{A.Company.CompanyName} ({accountId})" : accountId ?? "";
	}
}
