// Stand-in server, pricing area: the actions of the pricing screens, answered from what the carrier keeps.
// Zones, postal zones, package types, service levels, rate matrix items, charges and Lanvaria routes are
// kept as the wizards send them; EvaluateFormula works out a formula from the variables sent with it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Protocol.Data;
using Protocol.Data._Customers.Lanvaria;

namespace Server
{
	public partial class StandInServer
	{
		public partial class Carrier
		{
			public Zones Zones = new Zones();
			public PostcodesToZonesList PostalZones = new PostcodesToZonesList();
			public PackageTypeList PackageTypes = new PackageTypeList();
			public ServiceLevelListDetailed ServiceLevels = new ServiceLevelListDetailed();
			public RateMatrixItems RateMatrixItems = new RateMatrixItems();
			public Charges Charges = new Charges();
			public LanvariaRoutes LanvariaRoutes = new LanvariaRoutes();
			public Dictionary<string, FormulaVariables> FormulaVariables = new Dictionary<string, FormulaVariables>(StringComparer.OrdinalIgnoreCase);  // Data type -> variable names
		}

		/// <summary>
		/// Seed lines of this area, kept as the Rate Wizard's saves keep them (ids given out in order, sorted in seed order):
		///   variables &lt;data type&gt; &lt;name&gt; ...   the variables a formula of that data type (TRIP, SHIFT) can use
		///   zone &lt;name&gt; [abbreviation]            a zone
		///   packagetype &lt;name&gt;                  a package type
		///   servicelevel &lt;name&gt; [package type ...]   a service level, and the package types it takes (none: all)
		/// </summary>
		private static bool SeedPricing(Carrier c, string[] w)
		{
			switch (w[0].ToLower())
			{
			case "variables":
				var Names = new FormulaVariables();
				Names.AddRange(w.Skip(2));
				c.FormulaVariables[w[1]] = Names;
				return true;
			case "zone":
				c.Zones.Add(new Zone { Name = w[1], Abbreviation = w.Length > 2 ? w[2] : w[1], SortIndex = c.Zones.Count, Id = NextId(c, "zone", c.Zones.Select(z => z.Id)) });
				return true;
			case "packagetype":
				c.PackageTypes.Add(new PackageType { Description = w[1], SortOrder = (ushort)c.PackageTypes.Count, PackageTypeId = NextId(c, "package type", c.PackageTypes.Select(p => p.PackageTypeId)) });
				return true;
			case "servicelevel":
				c.ServiceLevels.Add(new ServiceLevel { OldName = w[1], NewName = w[1], PackageTypes = w.Skip(2).ToList(), SortOrder = (ushort)c.ServiceLevels.Count, Id = NextId(c, "service level", c.ServiceLevels.Select(l => l.Id)) });
				return true;
			}
			return false;
		}

		private (int, string)? AnswerPricing(Session s, string action, string body)
		{
			Carrier C = s.Carrier;
			switch (action)
			{
			case "Zones":
				return Reply(C.Zones);
			case "AddUpdateZones":
				foreach (Zone Z in Read<Zones>(body))
				{
					if (Z.Id == 0)
						Z.Id = C.Zones.FirstOrDefault(k => k.Name == Z.Name)?.Id ?? NextId(C, "zone", C.Zones.Select(k => k.Id));
					Keep(C.Zones, Z, k => k.Id == Z.Id);
				}
				return Reply(true);
			case "DeleteZones":
				var ZoneNames = Read<ZoneNameList>(body);
				return Reply(C.Zones.RemoveAll(z => ZoneNames.Contains(z.Name)) > 0);
			case "GetPostalZones":
				var Find = Read<Dictionary<string, string>>(body);
				var PostalZones = new PostcodesToZonesList();
				PostalZones.AddRange(C.PostalZones.Where(p => Matches(Find["routeName"], p.RouteName) && Matches(Find["postalCode"], p.PostalCode) && Matches(Find["zone"], p.Zone1)));
				return Reply(PostalZones);
			case "AddUpdatePostalZones":
				var PostalZone = Read<PostcodesToZonesBase>(body);
				PostalZone.PostalCode = PostalCode(PostalZone.PostalCode);
				Keep(C.PostalZones, PostalZone, p => Same(p.PostalCode, PostalZone.PostalCode));
				return (200, "");
			case "DeletePostalZones":
				var Gone = Read<Dictionary<string, string>>(body);
				C.PostalZones.RemoveAll(p => Same(p.RouteName, Gone["routeName"]) && Same(p.PostalCode, Gone["postalCode"]));
				return (200, "");
			case "GetPackageTypes":
				return Reply(C.PackageTypes);
			case "AddUpdatePackageType":
				var Pt = Read<PackageType>(body);
				Predicate<PackageType> SamePt = p => Pt.PackageTypeId != 0 ? p.PackageTypeId == Pt.PackageTypeId : p.Description == Pt.Description;
				if (Pt.Deleted)
					C.PackageTypes.RemoveAll(SamePt);
				else
				{
					if (Pt.PackageTypeId == 0)
						Pt.PackageTypeId = C.PackageTypes.Find(SamePt)?.PackageTypeId ?? NextId(C, "package type", C.PackageTypes.Select(p => p.PackageTypeId));
					Keep(C.PackageTypes, Pt, p => p.PackageTypeId == Pt.PackageTypeId);
				}
				return (200, "");
			case "GetServiceLevels":
				var Names = new ServiceLevelList();
				Names.AddRange(C.ServiceLevels.OrderBy(l => l.SortOrder).Select(l => l.NewName));
				return Reply(Names);
			case "GetServiceLevelsDetailed":
				return Reply(C.ServiceLevels);
			case "AddUpdateServiceLevel":
				// Kept under its new name (OldName = NewName); an empty NewName deletes the level named OldName
				var Sl = Read<ServiceLevel>(body);
				Predicate<ServiceLevel> SameSl = l => Sl.Id != 0 ? l.Id == Sl.Id : l.NewName == (string.IsNullOrEmpty(Sl.OldName) ? Sl.NewName : Sl.OldName);
				if (string.IsNullOrWhiteSpace(Sl.NewName))
					C.ServiceLevels.RemoveAll(SameSl);
				else
				{
					Sl.OldName = Sl.NewName;
					if (Sl.Id == 0)
						Sl.Id = C.ServiceLevels.Find(SameSl)?.Id ?? NextId(C, "service level", C.ServiceLevels.Select(l => l.Id));
					Keep(C.ServiceLevels, Sl, l => l.Id == Sl.Id);
				}
				return (200, "");
			case "GetAllRateMatrixItems":
				return Reply(C.RateMatrixItems);
			case "AddUpdateRateMatrixItems":
				foreach (RateMatrixItem R in Read<RateMatrixItems>(body))
					Keep(C.RateMatrixItems, R, k => k.FromZoneId == R.FromZoneId && k.ToZoneId == R.ToZoneId && k.PackageTypeId == R.PackageTypeId && k.ServiceLevelId == R.ServiceLevelId);
				return (200, "");
			case "GetAllCharges":
				return Reply(C.Charges);
			case "AddUpdateCharges":
				// The screens send the carrier's whole charge list (charges, account defaults, surcharges):
				// it replaces the kept one, less those marked DeleteCharge
				C.Charges.Clear();
				C.Charges.AddRange(Read<Charges>(body).Where(Ch => !Ch.DeleteCharge));
				return (200, "");
			case "GetFormulaVariables":
				return Reply(C.FormulaVariables.TryGetValue(Read<string>(body), out FormulaVariables Variables) ? Variables : new FormulaVariables());
			case "EvaluateFormula":
				return Reply(Evaluate(C, Read<EvaluateFormula>(body)));
			case "LANVARIA_GetRoutes":
				return Reply(C.LanvariaRoutes);
			case "LANVARIA_AddUpdateRoutes":
				foreach (LanvariaRoute Route in Read<LanvariaRoutes>(body))
				{
					Route.PostalCode = PostalCode(Route.PostalCode);
					Keep(C.LanvariaRoutes, Route, r => Same(r.PostalCode, Route.PostalCode));
				}
				return (200, "");
			case "LANVARIA_DeletePostcodes":
				var Postcodes = Read<LanvariaDeletePostCodes>(body);
				C.LanvariaRoutes.RemoveAll(r => Postcodes.Any(p => Same(p, r.PostalCode)));
				return (200, "");
			case "LANVARIA_PostCodeToRouteImport":
				// Lines of Postcode,Operation,Region,Route after a header line, as the Zone Wizard exports them
				long Imported = 0;
				foreach (string[] Cells in Read<string>(body).Split('\n').Skip(1).Select(l => l.Trim().Split(',')).Where(c => c.Length >= 4 && c[0].Trim() != ""))
				{
					var Route = new LanvariaRoute { PostalCode = PostalCode(Cells[0]), Operation = Cells[1].Trim(), Region = Cells[2].Trim(), IdsRoute = Cells[3].Trim() };
					Keep(C.LanvariaRoutes, Route, r => Same(r.PostalCode, Route.PostalCode));
					Imported++;
				}
				return Reply(Imported);
			case "ClientPreferences":
				return Reply(new ClientPreferences { Lanvaria = C.Preferences.Any(p => p.Description?.Trim().ToLower() == "lanvaria" && p.Enabled) });
			}
			return null;
		}

		private static void Keep<T>(List<T> kept, T item, Predicate<T> same)
		{
			int Index = kept.FindIndex(same);
			if (Index < 0)
				kept.Add(item);
			else
				kept[Index] = item;
		}

		/// <summary>
		/// The next id of a kind of item: above every id kept and every id given out before, so a deleted item's id is not given again.
		/// </summary>
		private static int NextId(Carrier c, string kind, IEnumerable<int> ids) =>
			c.LastIds[kind] = Math.Max(c.LastIds.TryGetValue(kind, out int Last) ? Last : 0, ids.DefaultIfEmpty(0).Max()) + 1;
		private static string PostalCode(string code) => code?.Trim().ToLower();     // Postal codes are kept trimmed and lower-cased, as the Zone Wizard's checks expect
		private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
		private static bool Matches(string wanted, string value) => wanted == null || wanted == "*" || Same(wanted, value);

		/// <summary>
		/// Works out a formula: lines of "Name = expression" (or one bare expression) with + - * / and
		/// brackets over numbers and the variables of its data type; the value is the last line's.
		/// </summary>
		private static FormulaResult Evaluate(Carrier c, EvaluateFormula formula)
		{
			var Result = new FormulaResult();
			var Known = c.FormulaVariables.TryGetValue(formula.DataType ?? "", out FormulaVariables Names) ? Names : new FormulaVariables();
			var Values = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
			foreach (var V in formula.Variables ?? new Dictionary<string, string>())
			{
				if (!Known.Contains(V.Key, StringComparer.OrdinalIgnoreCase))
					Result.ErrorList.Add($"Unknown variable {V.Key}");
				else if (decimal.TryParse(V.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal Value))
					Values[V.Key] = Value;
				else
					Result.ErrorList.Add($"{V.Key}: {V.Value} is not a number");
			}
			foreach (string Line in (formula.Expression ?? "").Split('\n').Select(l => l.Trim()).Where(l => l != ""))
			{
				Match Assign = Regex.Match(Line, @"^([A-Za-z_]\w*)\s*=(?!=)(.*)$");
				try
				{
					var Tokens = Regex.Matches(Assign.Success ? Assign.Groups[2].Value : Line, @"\d+(\.\d+)?|[A-Za-z_]\w*|\S").Cast<Match>().Select(m => m.Value).ToList();
					int At = 0;
					decimal Value = Sum(Tokens, ref At, Values);
					if (At < Tokens.Count)
						throw new FormatException($"'{Tokens[At]}' not expected");
					Result.Value = Value;
					if (Assign.Success)
						Values[Assign.Groups[1].Value] = Value;
				}
				catch (Exception E) when (E is FormatException || E is DivideByZeroException || E is ArgumentOutOfRangeException)
				{
					Result.ErrorList.Add($"{Line}: {E.Message}");
				}
			}
			return Result;
		}

		private static decimal Sum(List<string> tokens, ref int at, Dictionary<string, decimal> values)
		{
			decimal Value = Product(tokens, ref at, values);
			while (at < tokens.Count && (tokens[at] == "+" || tokens[at] == "-"))
				Value = tokens[at++] == "+" ? Value + Product(tokens, ref at, values) : Value - Product(tokens, ref at, values);
			return Value;
		}

		private static decimal Product(List<string> tokens, ref int at, Dictionary<string, decimal> values)
		{
			decimal Value = Term(tokens, ref at, values);
			while (at < tokens.Count && (tokens[at] == "*" || tokens[at] == "/"))
				Value = tokens[at++] == "*" ? Value * Term(tokens, ref at, values) : Value / Term(tokens, ref at, values);
			return Value;
		}

		private static decimal Term(List<string> tokens, ref int at, Dictionary<string, decimal> values)
		{
			string Token = tokens[at++];
			if (Token == "-")
				return -Term(tokens, ref at, values);
			if (Token == "(")
			{
				decimal Value = Sum(tokens, ref at, values);
				if (at >= tokens.Count || tokens[at++] != ")")
					throw new FormatException("')' missing");
				return Value;
			}
			if (decimal.TryParse(Token, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal Number))
				return Number;
			if (values.TryGetValue(Token, out decimal Variable))
				return Variable;
			throw new FormatException($"'{Token}' is not a number or a known variable");
		}
	}
}
