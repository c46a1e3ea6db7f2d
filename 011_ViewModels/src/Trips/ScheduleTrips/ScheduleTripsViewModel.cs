/*
 * Drives a screen that lists, edits, saves and deletes trip schedules through the remote client.
 * On initialisation it loads the driver names and the schedule rows, then runs the trigger checks
 * once so the defaults are validated. Picking a row copies its stored Schedule into the editable
 * properties: trip id, a five-by-seven day grid, twelve months, hour, minute, trigger type and
 * driver. Save rebuilds a Schedule from those properties, sends it and reloads the list. Methods
 * tagged DependsUpon recompute error flags from the properties they read, and EnableSave is on
 * only while every flag is clear. Toggle commands flip whole rows, columns or the months, using
 * private flags that remember the last state each toggle set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommandViewModel;
using Protocol.Data;
using Utils;
using XamlViewModel.Wpf;
using static Protocol.Data.Schedule;
using static Protocol.Data.STATUS;

namespace ViewModels.Trips.ScheduleTrips
{
  public class
    ScheduleTripsViewModel : ViewModelBase
  {
    /// <summary>
    /// Sent with each saved schedule as its ClientTimeZoneId; OnInitialised fills it with the local
    /// zone's Id.
    /// </summary>
    public string TimeZone
    {
      get => Get(() => "");
      set => Set(value);
    }

    /// <summary>
    /// The driver load and the schedule load run one after the other, each awaited before the next
    /// starts. In design mode no remote calls are made and the message strings stay empty, but
    /// TimeZone and the trigger checks are still set up.
    /// </summary>
    protected override async void OnInitialised()
    {
      base.OnInitialised();
      if (!IsInDesignMode)
      {
        await System.Threading.Tasks.Task.Run(async () =>
        {
          var Drvs = await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestGetDrivers();
          // Each name reads "StaffId - FirstName LastName" with outer spaces trimmed; for example,
          // staff "D7", first "Ann" and an empty last name give "D7 - Ann".
          Drivers = new ObservableCollection<string>(from d in Drvs select (d.StaffId + " - " + d.FirstName + " " + d.LastName).Trim());
        });
        await System.Threading.Tasks.Task.Run(async () =>
        {
          await GetSchedules();
        });
        ShipmentNotFound = Globals.FindStringResource("ScheduleShipmentNotFound");
        MustBeNewOrActive = Globals.FindStringResource("ScheduleShipmentMustBeNewOrActive");
        ShipmentSaved = Globals.FindStringResource("ScheduleShipmentSaved");
      }
      TimeZone = TimeZoneInfo.Local.Id;
      // Called directly so that EnableMainSchedule and the date errors match the default
      // TriggerType, TriggerDate, Hour and Minute before the user changes anything.
      WhenTriggerTypeChanges();
    }

    /// <summary>
    /// Replaces the whole Schedules collection with one row per schedule the server returns.
    /// </summary>
    async System.Threading.Tasks.Task GetSchedules()
    {
      Schedules = new ObservableCollection<DisplaySchedule>(
        from s in await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestGetSchedules() select new DisplaySchedule(s,
          () =>
          {
            // Runs whenever a row property changes, such as a ticked Selected box. It reads
            // Schedules when it runs, so EnableDelete is on while any row in the current list is
            // ticked.
            EnableDelete = Schedules.Any(t => t.Selected);
          })
        );
    }

    public ICommand RefreshSchedules => Commands[nameof(RefreshSchedules)];

    /// <summary>
    /// Reloads the rows from the server; the previous row objects and their ticks are dropped.
    /// </summary>
    public async void Execute_RefreshSchedules() => await GetSchedules();

    public ObservableCollection<DisplaySchedule> Schedules
    {
      get => Get(() => new ObservableCollection<DisplaySchedule>());
      set => Set(value);
    }

    public DisplaySchedule SelectedSchedule
    {
      get => Get(() => (DisplaySchedule)null);
      set => Set(value);
    }

    [DependsUpon(nameof(SelectedSchedule))]
    public void WhenSelectedScheduleChanges()
    {
      // A null selection, such as when the list is replaced, leaves the edit fields holding their
      // last values.
      DisplaySchedule S = SelectedSchedule;
      if (S != null)
      {
        Schedule Sch = S.Schedule;
        TripId = Sch.TripId;
        Monday1 = Sch.Monday1;
        Tuesday1 = Sch.Tuesday1;
        Wednesday1 = Sch.Wednesday1;
        Thursday1 = Sch.Thursday1;
        Friday1 = Sch.Friday1;
        Saturday1 = Sch.Saturday1;
        Sunday1 = Sch.Sunday1;

        Monday2 = Sch.Monday2;
        Tuesday2 = Sch.Tuesday2;
        Wednesday2 = Sch.Wednesday2;
        Thursday2 = Sch.Thursday2;
        Friday2 = Sch.Friday2;
        Saturday2 = Sch.Saturday2;
        Sunday2 = Sch.Sunday2;

        Monday3 = Sch.Monday3;
        Tuesday3 = Sch.Tuesday3;
        Wednesday3 = Sch.Wednesday3;
        Thursday3 = Sch.Thursday3;
        Friday3 = Sch.Friday3;
        Saturday3 = Sch.Saturday3;
        Sunday3 = Sch.Sunday3;

        Monday4 = Sch.Monday4;
        Tuesday4 = Sch.Tuesday4;
        Wednesday4 = Sch.Wednesday4;
        Thursday4 = Sch.Thursday4;
        Friday4 = Sch.Friday4;
        Saturday4 = Sch.Saturday4;
        Sunday4 = Sch.Sunday4;

        Monday5 = Sch.Monday5;
        Tuesday5 = Sch.Tuesday5;
        Wednesday5 = Sch.Wednesday5;
        Thursday5 = Sch.Thursday5;
        Friday5 = Sch.Friday5;
        Saturday5 = Sch.Saturday5;
        Sunday5 = Sch.Sunday5;

        Hour = Sch.Hour;
        Minute = Sch.Minute;

        January = Sch.January;
        February = Sch.February;
        March = Sch.March;
        April = Sch.April;
        May = Sch.May;
        June = Sch.June;
        July = Sch.July;
        August = Sch.August;
        September = Sch.September;
        October = Sch.October;
        November = Sch.November;
        December = Sch.December;

        // Stored as an int so it can index TriggerTypes.
        TriggerType = (int)Sch.TriggerType;
        // Keeps only the calendar day; the time of day comes back from Hour and Minute.
        TriggerDate = Sch.Date.Date;
        string Driver = Sch.Driver;
        // SelectedDriver is set before AutoAssign. When the stored driver is blank, AutoAssign
        // turns false and WhenAutoSelectChanges clears the driver again.
        SelectedDriver = Driver;
        AutoAssign = Driver.IsNotNullOrWhiteSpace();
      }
    }

    public bool EnableDelete
    {
      get => Get(() => false);
      set => Set(value);
    }

    public ICommand DeleteSelected => Commands[nameof(DeleteSelected)];

    /// <summary>
    /// Deletes every ticked row after a confirmation and then drops those rows from the list.
    /// </summary>
    public async void Execute_DeleteSelected()
    {
      if (!IsInDesignMode)
      {
        ObservableCollection<DisplaySchedule> Schs = Schedules;
        // The pelrimex are captured before the dialog, so the rows deleted are the ones ticked
        // when the command ran.
        List<long> Selected = Schs.Where(S => S.Selected).Select(S => S.Id).ToList();
        if (Selected.Count > 0)
        {
          // Nothing is sent to the server unless the dialogue is confirmed.
          if (new Dialogues.Confirm("Delete Schedule(s)").ShowDialog())
          {
            // Deletes are sent one at a time, each awaited before the next.
            foreach (long Id in Selected)
              await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestDeleteSchedule(Id);
            // The same collection instance is cleared and refilled with the unticked rows, so
            // bindings to Schedules keep the same object and each kept row keeps its callback.
            List<DisplaySchedule> ToAdd = Schs.Where(S => !S.Selected).ToList();
            Schs.Clear();
            foreach (DisplaySchedule S in ToAdd)
              Schs.Add(S);
          }
        }
      }
      // Reached on every path, including a cancelled dialogue or no ticked rows.
      EnableDelete = false;
    }

    [DependsUpon(nameof(TripInError))]
    [DependsUpon(nameof(DaysInError))]
    [DependsUpon(nameof(DriverInError))]
    [DependsUpon(nameof(TriggerDateInError))]
    [DependsUpon(nameof(HourInError))]
    [DependsUpon(nameof(MinuteInError))]
    public void WhenSomeErrorChanges()
    {
      // Save needs all six flags false. TripInError starts true, so Save stays off until
      // WhenTripIdChanges finds a NEW or ACTIVE trip.
      EnableSave = !TripInError && !DaysInError && !DriverInError && !TriggerDateInError && !HourInError && !MinuteInError;
    }

    public bool EnableSave 
    { 
      get => Get(() => false);
      set => Set(value);
    }

    public ICommand Save => Commands[nameof(Save)];

    /// <summary>
    /// Builds a full Schedule from the edit fields, sends it as an add or update, reloads the list
    /// and shows the saved message.
    /// </summary>
    public async void Execute_Save()
    {
      if (!IsInDesignMode)
      {
        // Id is -1 when no row is selected; otherwise it is the selected row's Id. Hour and Minute
        // fit in a byte because the pickers offer 0–23 and 0–59. The driver is sent only when
        // AutoAssign is on, and otherwise as "".
        Schedule Schedule = new()
        {
          Id = SelectedSchedule?.Id ?? -1,
          TripId = TripId,
          TriggerType = (TRIGGER_TYPE)TriggerType,
          ClientTimeZoneId = TimeZone,
          Date = TriggerDate,
          Hour = (byte)Hour,
          Minute = (byte)Minute,
          Driver = AutoAssign ? SelectedDriver ?? "" : ""
        };
        Schedule.January = January;
        Schedule.February = February;
        Schedule.March = March;
        Schedule.April = April;
        Schedule.May = May;
        Schedule.June = June;
        Schedule.July = July;
        Schedule.August = August;
        Schedule.September = September;
        Schedule.October = October;
        Schedule.November = November;
        Schedule.December = December;

        Schedule.Monday1 = Monday1;
        Schedule.Monday2 = Monday2;
        Schedule.Monday3 = Monday3;
        Schedule.Monday4 = Monday4;
        Schedule.Monday5 = Monday5;

        Schedule.Tuesday1 = Tuesday1;
        Schedule.Tuesday2 = Tuesday2;
        Schedule.Tuesday3 = Tuesday3;
        Schedule.Tuesday4 = Tuesday4;
        Schedule.Tuesday5 = Tuesday5;

        Schedule.Wednesday1 = Wednesday1;
        Schedule.Wednesday2 = Wednesday2;
        Schedule.Wednesday3 = Wednesday3;
        Schedule.Wednesday4 = Wednesday4;
        Schedule.Wednesday5 = Wednesday5;

        Schedule.Thursday1 = Thursday1;
        Schedule.Thursday2 = Thursday2;
        Schedule.Thursday3 = Thursday3;
        Schedule.Thursday4 = Thursday4;
        Schedule.Thursday5 = Thursday5;

        Schedule.Friday1 = Friday1;
        Schedule.Friday2 = Friday2;
        Schedule.Friday3 = Friday3;
        Schedule.Friday4 = Friday4;
        Schedule.Friday5 = Friday5;

        Schedule.Saturday1 = Saturday1;
        Schedule.Saturday2 = Saturday2;
        Schedule.Saturday3 = Saturday3;
        Schedule.Saturday4 = Saturday4;
        Schedule.Saturday5 = Saturday5;

        Schedule.Sunday1 = Sunday1;
        Schedule.Sunday2 = Sunday2;
        Schedule.Sunday3 = Sunday3;
        Schedule.Sunday4 = Sunday4;
        Schedule.Sunday5 = Sunday5;

        await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestAddUpdateSchedule(Schedule);
        // Reloading replaces the rows, which clears SelectedSchedule's row from the list and drops
        // all ticks.
        await GetSchedules();
        MessageBox.Show(ShipmentSaved);
      }
    }

    public ObservableCollection<string> Drivers
    {
      get => Get(() => new ObservableCollection<string>());
      set => Set(value);
    }

    public string SelectedDriver
    {
      get => Get(() => (string)null);
      set => Set(value);
    }

    public bool AutoAssign
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool EnableDrivers
    {
      get => Get(() => false);
      set => Set(value);
    }

    [DependsUpon(nameof(AutoAssign))]
    public void WhenAutoSelectChanges()
    {
      // Turning auto-assign off also clears the chosen driver, so a hidden choice cannot linger.
      bool E = AutoAssign;
      EnableDrivers = E;
      if (!E) SelectedDriver = null;
    }

    public bool DriverInError
    {
      get => Get(() => false);
      set => Set(value);
    }

    [DependsUpon(nameof(AutoAssign))]
    [DependsUpon(nameof(SelectedDriver))]
    public void WhenDriverChanges()
    {
      // This is an error only when auto-assign is on and no driver is chosen; with auto-assign off
      // the driver is never checked.
      DriverInError = AutoAssign && string.IsNullOrEmpty(SelectedDriver);
    }

    public bool EnableTriggerDate
    {
      get => Get(() => false);
      set => Set(value);
    }

    public DateTime TriggerDate
    {
      // Defaults to the current moment, so a fresh form targets today.
      get => Get(() => DateTime.Now);
      set => Set(value);
    }

    public bool TriggerDateInError
    {
      get => Get(() => false);
      set => Set(value);
    }

    [Setting]
    public int Hour
    {
      get => Get(() => 0);
      set => Set(value);
    }

    public ObservableCollection<int> Hours
    {
      // Hours 0 to 23, matching the range DateTime.AddHours is given in the trigger checks.
      get => Get(() => new ObservableCollection<int>(Enumerable.Range(0,24)));
      set => Set(value);
    }

    [Setting]
    public int Minute
    {
      get => Get(() => 0);
      set => Set(value);
    }

    public ObservableCollection<int> Minutes
    {
      // Minutes 0 to 59.
      get => Get(() => new ObservableCollection<int>(Enumerable.Range(0,60)));
      set => Set(value);
    }

    public bool HourInError
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool MinuteInError
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool January
    {
      // Every month starts ticked, so a new schedule covers the whole year unless months are
      // cleared.
      get => Get(() => true);
      set => Set(value);
    }
    public bool February
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool March
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool April
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool May
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool June
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool July
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool August
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool September
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool October
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool November
    {
      get => Get(() => true);
      set => Set(value);
    }
    public bool December
    {
      get => Get(() => true);
      set => Set(value);
    }

    /// <summary>
    /// Starts true, but WhenTriggerTypeChanges, run during OnInitialised, sets it from the trigger
    /// type.
    /// </summary>
    public bool EnableMainSchedule
    {
      get => Get(() => true);
      set => Set(value);
    }

    public bool DaysInError
    {
      // Starts true because the day grid starts empty.
      get => Get(() => true);
      set => Set(value);
    }

    [DependsUpon(nameof(January))]
    [DependsUpon(nameof(February))]
    [DependsUpon(nameof(March))]
    [DependsUpon(nameof(April))]
    [DependsUpon(nameof(May))]
    [DependsUpon(nameof(June))]
    [DependsUpon(nameof(July))]
    [DependsUpon(nameof(August))]
    [DependsUpon(nameof(September))]
    [DependsUpon(nameof(October))]
    [DependsUpon(nameof(November))]
    [DependsUpon(nameof(December))]
    [DependsUpon(nameof(Monday1))]
    [DependsUpon(nameof(Monday2))]
    [DependsUpon(nameof(Monday3))]
    [DependsUpon(nameof(Monday4))]
    [DependsUpon(nameof(Monday5))]
    [DependsUpon(nameof(Tuesday1))]
    [DependsUpon(nameof(Tuesday2))]
    [DependsUpon(nameof(Tuesday3))]
    [DependsUpon(nameof(Tuesday4))]
    [DependsUpon(nameof(Tuesday5))]
    [DependsUpon(nameof(Wednesday1))]
    [DependsUpon(nameof(Wednesday2))]
    [DependsUpon(nameof(Wednesday3))]
    [DependsUpon(nameof(Wednesday4))]
    [DependsUpon(nameof(Wednesday5))]
    [DependsUpon(nameof(Thursday1))]
    [DependsUpon(nameof(Thursday2))]
    [DependsUpon(nameof(Thursday3))]
    [DependsUpon(nameof(Thursday4))]
    [DependsUpon(nameof(Thursday5))]
    [DependsUpon(nameof(Friday1))]
    [DependsUpon(nameof(Friday2))]
    [DependsUpon(nameof(Friday3))]
    [DependsUpon(nameof(Friday4))]
    [DependsUpon(nameof(Friday5))]
    [DependsUpon(nameof(Saturday1))]
    [DependsUpon(nameof(Saturday2))]
    [DependsUpon(nameof(Saturday3))]
    [DependsUpon(nameof(Saturday4))]
    [DependsUpon(nameof(Saturday5))]
    [DependsUpon(nameof(Sunday1))]
    [DependsUpon(nameof(Sunday2))]
    [DependsUpon(nameof(Sunday3))]
    [DependsUpon(nameof(Sunday4))]
    [DependsUpon(nameof(Sunday5))]
    [DependsUpon(nameof(EnableMainSchedule))]
    public void WhenDayChanges()
    {
      // && binds tighter than ||, so this is an error when the main schedule is in use and either
      // no month is ticked or none of the 35 day cells is ticked. For example, with all months on
      // and only Friday3 ticked, the result is false. When the trigger type turns
      // EnableMainSchedule off, this is always false.
      DaysInError = EnableMainSchedule && (!January && !February && !March && !April && !May && !June && !July && !August && !September && !October && !November && !December ||
        !Monday1 && !Tuesday1 && !Wednesday1 && !Thursday1 && !Friday1 && !Saturday1 && !Sunday1 && !Monday2 && !Tuesday2 && !Wednesday2 && !Thursday2 && !Friday2 && !Saturday2 && !Sunday2 &&
        !Monday3 && !Tuesday3 && !Wednesday3 && !Thursday3 && !Friday3 && !Saturday3 && !Sunday3 && !Monday4 && !Tuesday4 && !Wednesday4 && !Thursday4 && !Friday4 && !Saturday4 && !Sunday4 &&
        !Monday5 && !Tuesday5 && !Wednesday5 && !Thursday5 && !Friday5 && !Saturday5 && !Sunday5);
    }

    public bool Monday1
    {
      // Each day cell defaults to unticked; the digit is the grid row that the row toggles act on.
      get => Get(() => false);
      set => Set(value);
    }

    public bool Monday2
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Monday3
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Monday4
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Monday5
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Tuesday1
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Tuesday2
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Tuesday3
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Tuesday4
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Tuesday5
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Wednesday1
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Wednesday2
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Wednesday3
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Wednesday4
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Wednesday5
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Thursday1
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Thursday2
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Thursday3
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Thursday4
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Thursday5
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Friday1
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Friday2
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Friday3
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Friday4
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Friday5
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Saturday1
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Saturday2
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Saturday3
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Saturday4
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Saturday5
    {
      get => Get(() => false);
      set => Set(value);
    }
    public bool Sunday1
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Sunday2
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Sunday3
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Sunday4
    {
      get => Get(() => false);
      set => Set(value);
    }

    public bool Sunday5
    {
      get => Get(() => false);
      set => Set(value);
    }

    /// <summary>
    /// Every trigger type in order, so a list's index is the TriggerType value.
    /// </summary>
    public List<TRIGGER_TYPE> TriggerTypes { get; } = Enum.GetValues(typeof(TRIGGER_TYPE)).Cast<TRIGGER_TYPE>().ToList();

    /// <summary>
    /// Cast to TRIGGER_TYPE wherever it is used, so it must stay a valid index of TriggerTypes.
    /// </summary>
    [Setting]
    public int TriggerType
    {
      get => Get(() => 0);
      set => Set(value);
    }

    /// <summary>
    /// These hold the state each toggle last applied, not the cells' current state. A toggle after
    /// cells were ticked by hand can set them to the value they already had.
    /// </summary>
    bool Row1 = false;
    bool Row2 = false;
    bool Row3 = false;
    bool Row4 = false;
    bool Row5 = false;
    bool ColumnMonday = false;
    bool ColumnTuesday = false;
    bool ColumnWednesday = false;
    bool ColumnThursday = false;
    bool ColumnFriday = false;
    bool ColumnSaturday = false;
    bool ColumnSunday = false;
    bool All = false;

    string ShipmentNotFound = "";
    string MustBeNewOrActive = "";
    string ShipmentSaved = "";

    /// <summary>
    /// Starts true to match the ticked month defaults, so the first ToggleMonths clears all twelve.
    /// </summary>
    bool RowMonths = true;

    [DependsUpon(nameof(TriggerType))]
    [DependsUpon(nameof(TriggerDate))]
    [DependsUpon(nameof(Hour))]
    [DependsUpon(nameof(Minute))]
    public void WhenTriggerTypeChanges()
    {
      // EVERY and ONCE turn off the month and day grid. Date checks apply to types ordered at or
      // after ONDATE in the enum.
      TRIGGER_TYPE Type = (TRIGGER_TYPE)TriggerType;
      EnableMainSchedule = Type != TRIGGER_TYPE.EVERY && Type != TRIGGER_TYPE.ONCE;
      bool TakesTriggerDate = Type >= TRIGGER_TYPE.ONDATE;
      EnableTriggerDate = TakesTriggerDate;
      if (TakesTriggerDate)
      {
        // DateTime.Now is read once, so all three comparisons use the same instant.
        DateTime D = DateTime.Now;
        DateTime DD = D.Date;
        DateTime TDD = TriggerDate.Date;
        // The comparisons grow step by step: day only, then day plus hour, then day plus hour plus
        // minute. For example, at 14:30 with today's date, Hour 14 and Minute 20: the day is fine,
        // 14:00 vs 14:00 is fine for the hour, and 14:20 vs 14:30 sets MinuteInError. A date of
        // tomorrow at 00:00 passes all three checks. The checks rerun only when one of the four
        // tagged properties changes, not as the clock moves on.
        TriggerDateInError = TDD < DD;
        DD = DD.AddHours(D.Hour);
        TDD = TDD.AddHours(Hour);
        HourInError = TDD < DD;
        DD = DD.AddMinutes(D.Minute);
        TDD = TDD.AddMinutes(Minute);
        MinuteInError = TDD < DD;
      }
      else
      {
        // Without a trigger date none of the date or time checks apply.
        TriggerDateInError = HourInError = MinuteInError = false;
      }
    }

    public ICommand ToggleMonths => Commands[nameof(ToggleMonths)];

    public void Execute_ToggleMonths()
    {
      // Flips the remembered state and writes it to all twelve months, whatever each month
      // currently holds.
      bool Toggle = !RowMonths;
      RowMonths = Toggle;
      January = February = March = April = May = June = July = August = September = October = November = December = Toggle;
    }

    public ICommand ToggleFirstRow => Commands[nameof(ToggleFirstRow)];

    public void Execute_ToggleFirstRow()
    {
      // Each row toggle flips its own flag and writes it to that row's seven cells. Column toggles
      // below do the same for one weekday's five cells.
      bool Toggle = !Row1;
      Row1 = Toggle;
      Monday1 = Tuesday1 = Wednesday1 = Thursday1 = Friday1 = Saturday1 = Sunday1 = Toggle;
    }

    public ICommand ToggleSecondRow => Commands[nameof(ToggleSecondRow)];

    public void Execute_ToggleSecondRow()
    {
      bool Toggle = !Row2;
      Row2 = Toggle;
      Monday2 = Tuesday2 = Wednesday2 = Thursday2 = Friday2 = Saturday2 = Sunday2 = Toggle;
    }

    public ICommand ToggleThirdRow => Commands[nameof(ToggleThirdRow)];

    public void Execute_ToggleThirdRow()
    {
      bool Toggle = !Row3;
      Row3 = Toggle;
      Monday3 = Tuesday3 = Wednesday3 = Thursday3 = Friday3 = Saturday3 = Sunday3 = Toggle;
    }

    public ICommand ToggleFourthRow => Commands[nameof(ToggleFourthRow)];

    public void Execute_ToggleFourthRow()
    {
      bool Toggle = !Row4;
      Row4 = Toggle;
      Monday4 = Tuesday4 = Wednesday4 = Thursday4 = Friday4 = Saturday4 = Sunday4 = Toggle;
    }

    public ICommand ToggleFifthRow => Commands[nameof(ToggleFifthRow)];

    public void Execute_ToggleFifthRow()
    {
      bool Toggle = !Row5;
      Row5 = Toggle;
      Monday5 = Tuesday5 = Wednesday5 = Thursday5 = Friday5 = Saturday5 = Sunday5 = Toggle;
    }

    public ICommand ToggleMondayColumn => Commands[nameof(ToggleMondayColumn)];

    public void Execute_ToggleMondayColumn()
    {
      bool Toggle = !ColumnMonday;
      ColumnMonday = Toggle;
      Monday1 = Monday2 = Monday3 = Monday4 = Monday5 = Toggle;
    }

    public ICommand ToggleTuesdayColumn => Commands[nameof(ToggleTuesdayColumn)];

    public void Execute_ToggleTuesdayColumn()
    {
      bool Toggle = !ColumnTuesday;
      ColumnTuesday = Toggle;
      Tuesday1 = Tuesday2 = Tuesday3 = Tuesday4 = Tuesday5 = Toggle;
    }

    public ICommand ToggleWednesdayColumn => Commands[nameof(ToggleWednesdayColumn)];

    public void Execute_ToggleWednesdayColumn()
    {
      bool Toggle = !ColumnWednesday;
      ColumnWednesday = Toggle;
      Wednesday1 = Wednesday2 = Wednesday3 = Wednesday4 = Wednesday5 = Toggle;
    }

    public ICommand ToggleThursdayColumn => Commands[nameof(ToggleThursdayColumn)];

    public void Execute_ToggleThursdayColumn()
    {
      bool Toggle = !ColumnThursday;
      ColumnThursday = Toggle;
      Thursday1 = Thursday2 = Thursday3 = Thursday4 = Thursday5 = Toggle;
    }

    public ICommand ToggleFridayColumn => Commands[nameof(ToggleFridayColumn)];

    public void Execute_ToggleFridayColumn()
    {
      bool Toggle = !ColumnFriday;
      ColumnFriday = Toggle;
      Friday1 = Friday2 = Friday3 = Friday4 = Friday5 = Toggle;
    }

    public ICommand ToggleSaturdayColumn => Commands[nameof(ToggleSaturdayColumn)];

    public void Execute_ToggleSaturdayColumn()
    {
      bool Toggle = !ColumnSaturday;
      ColumnSaturday = Toggle;
      Saturday1 = Saturday2 = Saturday3 = Saturday4 = Saturday5 = Toggle;
    }

    public ICommand ToggleSundayColumn => Commands[nameof(ToggleSundayColumn)];

    public void Execute_ToggleSundayColumn()
    {
      bool Toggle = !ColumnSunday;
      ColumnSunday = Toggle;
      Sunday1 = Sunday2 = Sunday3 = Sunday4 = Sunday5 = Toggle;
    }

    public ICommand ToggleAll => Commands[nameof(ToggleAll)];

    /// <summary>
    /// Sets every row and column flag to the old All value, then runs each toggle, which flips its
    /// flag. Every cell therefore ends at the new All. For example, with All false, all flags
    /// become false, each toggle writes true, and all 35 cells end ticked. The column pass writes
    /// the same value the row pass already set, and afterwards every flag matches All.
    /// </summary>
    public void Execute_ToggleAll()
    {
      bool Toggle = All;
      All = !Toggle;
      Row1 = Row2 = Row3 = Row4 = Row5 = ColumnMonday = ColumnTuesday = ColumnWednesday = ColumnThursday = ColumnFriday = ColumnSaturday = ColumnSunday = Toggle;
      Execute_ToggleFirstRow();
      Execute_ToggleSecondRow();
      Execute_ToggleThirdRow();
      Execute_ToggleFourthRow();
      Execute_ToggleFifthRow();
      Execute_ToggleMondayColumn();
      Execute_ToggleTuesdayColumn();
      Execute_ToggleWednesdayColumn();
      Execute_ToggleThursdayColumn();
      Execute_ToggleFridayColumn();
      Execute_ToggleSaturdayColumn();
      Execute_ToggleSundayColumn();
    }

    public bool TripInError
    {
      get => Get(() => true);
      set => Set(value);
    }

    public string TripErrorMessage
    {
      get => Get(() => "");
      set => Set(value);
    }

    [DependsUpon(nameof(Trip))]
    public void WhenTripChanges() => TripInError = Trip == null;

    /// <summary>
    /// Wraps one server Schedule as a list row. It copies the display fields once at construction,
    /// and on each real property change it raises PropertyChanged and then calls the owner's
    /// callback.
    /// </summary>
    public class DisplaySchedule : System.ComponentModel.INotifyPropertyChanged
    {
      public DisplaySchedule(Schedule schedule, System.Action onChanged)
      {
        Schedule = schedule;
        // _Selected is already false, so SetField finds the value equal and raises nothing during
        // construction.
        Selected = false;
        Id = schedule.Id;
        TripId = schedule.TripId;
        // Shown in the machine's local clock time rather than the stored offset.
        NextRun = schedule.Date.LocalDateTime;
        Driver = schedule.Driver;
        ClientTimeZone = schedule.ClientTimeZoneId;
        OnChanged = onChanged;
      }

      /// <summary>
      /// Kept so that selecting a row can copy every schedule field back into the editor.
      /// </summary>
      public readonly Schedule Schedule;

      readonly System.Action OnChanged;

      public readonly long Id;

      bool _Selected;
      public bool Selected
      {
        get => _Selected;
        set => SetField(ref _Selected, value);
      }

      private TRIGGER_TYPE _TriggerType;
      public TRIGGER_TYPE TriggerType
      {
        get => _TriggerType;
        set => SetField(ref _TriggerType, value);
      }

      string _TripId = "";
      public string TripId
      {
        get => _TripId;
        set => SetField(ref _TripId, value);
      }

      DateTimeOffset _NextRun;
      public DateTimeOffset NextRun
      {
        get => _NextRun;
        set => SetField(ref _NextRun, value);
      }

      string _Driver = "";
      public string Driver
      {
        get => _Driver;
        set => SetField(ref _Driver, value);
      }

      public string ClientTimeZone
      {
        get;
        private set;
      }

      /// <summary>
      /// Listeners are told first, then the owner's callback runs, so EnableDelete is recomputed
      /// after bindings see the new value.
      /// </summary>
      protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
      {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        OnChanged?.Invoke();
      }

      protected void SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
      {
        // An equal value returns early, so neither PropertyChanged nor the owner's callback fires.
        if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
        {
          field = value;
          OnPropertyChanged(propertyName);
        }
      }

      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Set only by WhenTripIdChanges; null means no usable trip for the current id.
    /// </summary>
    public Trip Trip
    {
      get => Get(() => (Trip)null);
      set => Set(value);
    }

    /// <summary>
    /// Filled from a selected row or typed by the user; changes trigger the trip lookup.
    /// </summary>
    public string TripId
    {
      get => Get(() => "");
      set => Set(value);
    }

    [DependsUpon500(nameof(TripId))]
    public async System.Threading.Tasks.Task WhenTripIdChanges()
    {
      string Id = TripId;
      // A blank id skips the request and leaves Trip null.
      if (Id.IsNotNullOrWhiteSpace())
      {
        Trip T = await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestGetTrip(new GetTrip() { TripId = Id, Signatures = false });
        // A returned trip whose own TripId is blank counts as not found.
        Trip = T != null && !(T.TripId.IsNullOrWhiteSpace()) ? T : null;
      }
      else Trip = null;


      // Assigned inside the conditional below, so Status1 is read only when a trip exists.
      STATUS Status;
      // Only trips whose Status1 is NEW or ACTIVE can be scheduled. Anything else gets
      // MustBeNewOrActive. An empty message means the trip is valid, and TripInError follows from
      // it.
      string ErrorMessage = 
        Trip == null ? ShipmentNotFound :
        (Status = Trip.Status1) != NEW && Status != ACTIVE ? MustBeNewOrActive : "";
      // TripInError comes from the message text, so it depends on the resource strings loaded in
      // OnInitialised. For example, an ACTIVE trip yields "" and clears the error.
      TripErrorMessage = ErrorMessage;
      TripInError = ErrorMessage.IsNotNullOrWhiteSpace();
    }
  }
}
