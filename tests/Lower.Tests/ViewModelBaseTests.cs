/*
 * Tests for the view-model base. Properties stored through Get and Set raise PropertyChanged only
 * when the value changes, and DependsUpon passes a change on to dependent properties and methods.
 * Each Execute_ method becomes an entry in Commands. Properties marked Setting are written to a
 * per-product file and read back, and an unreadable store keeps the defaults. The last test checks
 * the mapping between the status enums and their text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Protocol.Data;
using XamlViewModel;
using Xunit;

namespace Lower.Tests
{
	public class ViewModelBaseTests
	{
		public class Model : XamlViewModelBase
		{
			/// <summary>
			/// A new Guid per process gives the settings file a name unique to this run, and being
			/// static it lets a second Model read the file the first one saved.
			/// </summary>
			public static string Product = "Ids2ClientTests" + Guid.NewGuid().ToString("N");
			protected override string ProductName => Product;
			public string FileName => MakeFileName();

			[Setting]
			public string Carrier
			{
				// The second argument is the value returned before any Set.
				get => Get(() => Carrier, "");
				set => Set(() => Carrier, value);
			}

			public int Count
			{
				get => Get(() => Count);
				set => Set(() => Count, value);
			}

			public string Doubled
			{
				// Reads as an empty string until WhenCountChanges sets it, which the first test
				// asserts.
				get => Get(() => "");
				set => Set(value);
			}

			[DependsUpon(nameof(Count))]
			public string CountText => Count.ToString();

			/// <summary>
			/// Runs when Count changes: setting Count to 21 makes Doubled "42".
			/// </summary>
			[DependsUpon(nameof(Count))]
			public void WhenCountChanges() => Doubled = (Count * 2).ToString();

			public readonly List<string> Ran = new List<string>();
			public void Execute_Save() => Ran.Add("Save");
			/// <summary>
			/// The test expects a null command parameter to fall back to this default, giving "Open
			/// none".
			/// </summary>
			public void Execute_Open(string name = "none") => Ran.Add("Open " + name);
		}

		[Fact]
		public void SetRaisesPropertyChangedAndRunsDependentMethods()
		{
			var M = new Model();
			var Changed = new List<string>();
			M.PropertyChanged += (_, e) => Changed.Add(e.PropertyName);
			Assert.Equal("", M.Doubled);
			M.Count = 21;
			Assert.Equal("42", M.Doubled);
			Assert.Contains("Count", Changed);
			Assert.Contains("Doubled", Changed);
			Assert.Contains("CountText", Changed);
			Changed.Clear();
			// Setting the same value again must raise nothing.
			M.Count = 21;
			Assert.Empty(Changed);
		}

		[Fact]
		public void CommandsRunTheExecuteMethodsWithTheirParameter()
		{
			var M = new Model();
			M.Commands["Save"].Execute(null);
			M.Commands["Open"].Execute("Trips");
			M.Commands["Open"].Execute(null);
			Assert.Equal(new[] { "Save", "Open Trips", "Open none" }, M.Ran);
		}

		[Fact]
		public void SettingsAreSavedToTheSettingsFileAndLoadedBack()
		{
			var M = new Model { Carrier = "DEMO" };
			M.SaveSettings();
			try
			{
				// The value must not appear in the file as plain text, yet a fresh Model still
				// reads it back.
				Assert.DoesNotContain("DEMO", File.ReadAllText(M.FileName));
				Assert.Equal("DEMO", new Model().Carrier);
			}
			finally
			{
				// The file name is unique to the run, so it is removed even when an assertion
				// fails.
				File.Delete(M.FileName);
			}
		}

		public class UnreadableSettingsModel : ViewModelsBase.ViewModelBase
		{
			/// <summary>
			/// The first delegate throws IOException and the second ignores its argument, so the
			/// Get default "DEMO" must survive construction.
			/// </summary>
			public UnreadableSettingsModel() : base(() => throw new IOException("Storage unavailable"), _ => { }) { }

			[Setting]
			public string Carrier
			{
				get => Get(() => Carrier, "DEMO");
				set => Set(() => Carrier, value);
			}
		}

		[Fact]
		public void SettingsThatCannotBeReadLeaveTheDefaults() => Assert.Equal("DEMO", new UnreadableSettingsModel().Carrier);

		[Fact]
		public void StatusMapsToTheOlderSingleStatusAndBack()
		{
			// Matching the text trims it and ignores case, text with no match gives UNKNOWN, and
			// the out-of-range value 15 prints as "UNKNOWN".
			Assert.Equal((STATUS.DELIVERED, STATUS1.UNDELIVERED), IDS1_STATUS.UNDELIVERED.FromIds1Status());
			Assert.Equal(IDS1_STATUS.UNDELIVERED, STATUS.INVOICED.ToIds1Status(STATUS1.UNDELIVERED));
			Assert.Equal(IDS1_STATUS.DELETED, STATUS.LIMBO.ToIds1Status(STATUS1.WAS_DELETED));
			Assert.Equal("PICKED UP", STATUS.PICKED_UP.AsString());
			Assert.Equal(STATUS.PICKED_UP, " picked up ".AsStatus());
			Assert.Equal(STATUS.UNKNOWN, "lost".AsStatus());
			Assert.Equal(STATUS.PAID, STATUS.PAID.AsString().AsStatus());
			Assert.Equal("UNKNOWN", ((STATUS)15).AsString());
		}
	}
}
