using System.Collections.Generic;
using Protocol.Data;
using ViewModels.Roles;
using ViewModels.Staff.ShiftRates;
using Xunit;

namespace Staff.Tests
{
	public class RolesAndShiftsTests
	{
		/// <summary>
		/// The roles screen saves a role's menu areas as JsonObject (Role.ToJson) and reads them back from it
		/// when the role list is loaded; a renamed role is then saved as a rename.
		/// </summary>
		[Fact]
		public void RoleFromServerReadsItsAreasFromJsonObject()
		{
			var Saved = new Role { Name = "Dispatch", IsDriver = true, JsonObject = new Role { Boards = true, DispatchBoard = true }.ToJson };
			var Changes = new List<string>();
			var Row = new CheckableRole(Saved) { OnChanged = (name, _) => { Changes.Add(name); return System.Threading.Tasks.Task.CompletedTask; } };

			Assert.True(Row.Role.Boards && Row.Role.DispatchBoard);
			Assert.False(Row.Role.DriversBoard || Row.IsAdmin || Row.IsRename);
			Assert.True(Row.IsDriver);

			Row.Name = "Dispatchers";
			Assert.True(Row.IsRename);
			Assert.Equal(new[] { nameof(CheckableRole.Name) }, Changes);
		}

		/// <summary>
		/// A shift's day is shown one-based, which is its index in the day list of the grid's day columns,
		/// and a loaded row only counts as modified (so Save sends it) once it is edited.
		/// </summary>
		[Fact]
		public void LoadedShiftShowsItsDayAndIsSentOnlyWhenEdited()
		{
			int Edits = 0;
			var Row = new DisplayShift(new DisplayShift(new StaffShift { ShiftName = "Night", StartDay = DAY_OF_WEEK.MONDAY, EndDay = DAY_OF_WEEK.ALL_DAYS }, _ => Edits++));

			Assert.Equal("Monday", DisplayShift.DAYS_OF_WEEK[Row.StartDay]);
			Assert.Equal("Every Day", DisplayShift.DAYS_OF_WEEK[Row.EndDay]);
			Assert.False(Row.IsModified);

			Row.PropertyChanged += delegate { }; // as the grid's bindings do
			Row.Loaded = true;
			Row.Formula = "10";
			Assert.True(Row.IsModified);
			Assert.True(Edits > 0);
		}

		/// <summary>
		/// A Saturday-night shift that runs into Sunday is active at a real time inside it and not after it.
		/// </summary>
		[Fact]
		public void OvernightShiftIsActiveAtARealTime()
		{
			var Night = new StaffShift { ServiceLevel = "Rush", StartDay = DAY_OF_WEEK.SATURDAY, Start = new System.TimeSpan(22, 0, 0), EndDay = DAY_OF_WEEK.SUNDAY, End = new System.TimeSpan(6, 0, 0) };
			var Sunday3am = new System.DateTimeOffset(2024, 1, 7, 3, 0, 0, System.TimeSpan.Zero);
			Assert.True(ShiftExtensions.InShift(Night, "rush", Sunday3am));
			Assert.False(ShiftExtensions.InShift(Night, "rush", Sunday3am.AddHours(4)));
		}
	}
}
