/*
 * Holds the editable list of staff shift rates behind a grid: each server shift is wrapped in a
 * DisplayShift that tracks new, modified and deleted state and colours its row through the
 * converter. Reload fetches service levels and shifts, keeps the fetched list as the reset
 * baseline, and shows copies of it in Shifts. Change tracking starts only after the copies are
 * marked Loaded. Any tracked edit calls OnEdit, which enables Save and Cancel. Save sends only the
 * changed rows, then reloads and resets the grid.
 */
namespace ViewModels.Staff.ShiftRates; 
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using AzureRemoteService;
using JetBrains.Annotations;
using Protocol.Data;
using ViewModelsBase;

public class DisplayStaff {
   public Staff Staff;
   /// <summary>
   /// Without a usable first or last name, FullName keeps the literal text "FullName"; likewise
   /// StaffId is the text "StaffId" until the Staff constructor sets it.
   /// </summary>
   public string FullName = nameof(FullName);
   public string StaffId = nameof(StaffId);

   public DisplayStaff() { }

   public DisplayStaff(Staff st) {
      Staff = st;
      StaffId = st.StaffId;
      // The first name gets a trailing space so that, for example, first "Ann" and last "Lee" give
      // "Ann Lee".
      if (Utils.Strings.IsNotNullOrWhiteSpace(st.FirstName))
         FullName = st.FirstName.Trim() + " ";
      if (Utils.Strings.IsNotNullOrWhiteSpace(st.LastName))
         FullName += st.LastName.Trim();
      Utils.Windows.Logging.WriteLogLine("Created new DisplayStaff: StaffId: " + StaffId + ", FullName: " + FullName);
   }
}

public class DisplayShiftToColourConvertor : IValueConverter {
   /// <summary>
   /// The brushes are looked up on first use and cached in static fields, so every converter
   /// instance shares them.
   /// </summary>
   private static SolidColorBrush DefaultRowColor;
   private static SolidColorBrush DeletedRowColor;
   private static SolidColorBrush ModifiedRowColor;
   private static SolidColorBrush NewRowColor;

   public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture) {
      // The checks run in order, so a deleted row shows the deleted colour even if it is also new
      // or modified, and a new row shows the new colour even after edits.
      if (value is DisplayShift Shift)
         if (Shift.IsDeleted)
            return DeletedRowColor ?? (DeletedRowColor = Globals.Dictionary.AsSolidColorBrush("DataGridRowDeletedBrush"));
         else if (Shift.IsNew)
            return NewRowColor ?? (NewRowColor = Globals.Dictionary.AsSolidColorBrush("DataGridRowMNewBrush"));
         else if (Shift.IsModified)
            return ModifiedRowColor ?? (ModifiedRowColor = Globals.Dictionary.AsSolidColorBrush("DataGridRowModifiedBrush"));
         else
            return DefaultRowColor ?? (DefaultRowColor = Globals.Dictionary.AsSolidColorBrush("DataGridRowBackgroundBrush"));
      // Any value that is not a DisplayShift gets a transparent background.
      return Brushes.Transparent;
   }

   /// <summary>
   /// One-way only: converting back throws.
   /// </summary>
   public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture) => throw new System.NotImplementedException();
}

public class DisplayShift : INotifyPropertyChanged {
   public static List<string> DAYS_OF_WEEK => ShiftExtensions.DAY_OF_WEEK_AS_LIST;

   /// <summary>
   /// Both dates fall on 1 January of year 1, so a new shift spans the whole day from 00:00:00 to
   /// 23:59:59.
   /// </summary>
   private static readonly DateTime MinDate = new(1, 1, 1, 0, 0, 0);
   private static readonly DateTime MaxDate = new(1, 1, 1, 23, 59, 59);

   /// <summary>
   /// Raising a change for "Self" makes bindings to the whole row, such as the colour converter,
   /// evaluate again.
   /// </summary>
   public DisplayShift Self => this;
   public string OriginalName { get; }

   private string _Name = null;
   public string Name {
      get {
         return _Name;
      }
      set {
         if (_Name != value) {
            _Name = value;
            Modified(true);
         }
      }
   }
   private string _Formula = null;
   public string Formula {
      get {
         return _Formula;
      }
      set {
         if (_Formula != value) {
            _Formula = value;
            Modified(true);
         }
      }
   }
   private string _ServiceLevel = null;
   public string ServiceLevel {
      get {
         return _ServiceLevel;
      }
      set {
         if (_ServiceLevel != value) {
            _ServiceLevel = value;
            Modified(true);
         }
      }
   }
   private bool _IsDeleted;
   public bool IsDeleted {
      get {
         return _IsDeleted;
      }
      set {
         if (_IsDeleted != value) {
            _IsDeleted = value;
            Modified(true);
         }
      }
   }
   private bool _Loaded;
   public readonly bool IsNew;
   public bool IsModified { get; private set; }

   public bool Loaded {
      get {
         return _Loaded;
      }
      set {
         _Loaded = value;
         OnPropertyChanged("Self");
      }
   }

   public Action<DisplayShift> OnChange;

   /// <summary>
   /// Flags and notifies only once the row is Loaded and has an OnChange handler. Until then,
   /// constructors can set every property without marking the row changed. propertyName comes from
   /// the calling setter, for example "Name".
   /// </summary>
   protected internal void Modified(bool modified = true, [CallerMemberName] string propertyName = null) {
      if (Loaded && OnChange is not null) {
         IsModified = modified;
         OnPropertyChanged("Self");
         OnPropertyChanged(propertyName);
      }
   }

   [NotifyPropertyChangedInvocator]
   protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
      // OnChange runs after each notification, so a single edit can call it several times, for
      // example once for "Self" and once for the property. It also runs only while some listener
      // is subscribed to PropertyChanged.
      if (Loaded && OnChange is not null && PropertyChanged is not null) {
         PropertyChanged.Invoke(this, new(propertyName));
         OnChange(this);
      }
   }

   public DisplayShift(StaffShift s) {
      Name = s.ShiftName;
      OriginalName = s.ShiftName;
      // Days are held one-based for the grid; Save subtracts one again, so a stored day value of 0
      // shows as 1.
      StartDay = (int)s.StartDay + 1;
      // Builds a DateTime from the same tick count, so a time of day falls on the same first day
      // of year 1 as MinDate and MaxDate.
      Start = new DateTime(s.Start.Ticks);
      EndDay = (int)s.EndDay + 1;
      End = new DateTime(s.End.Ticks);
      Formula = s.Formula;
      ServiceLevel = s.ServiceLevel;
   }

   public DisplayShift(StaffShift s, Action<DisplayShift> onChange) : this(s) => OnChange = onChange;
   /// <summary>
   /// Copies every field before OnChange and sets OnChange last, so assigning Loaded here raises
   /// nothing. The copy shares the source's OnChange handler.
   /// </summary>
   public DisplayShift(DisplayShift s) {
      Name = s.Name;
      OriginalName = s.OriginalName;
      StartDay = s.StartDay;
      Start = new DateTime(s.Start.Ticks);
      EndDay = s.EndDay;
      End = new DateTime(s.End.Ticks);
      Formula = s.Formula;
      ServiceLevel = s.ServiceLevel;
      IsModified = s.IsModified;
      Loaded = s.Loaded;
      OnChange = s.OnChange;
   }

   /// <summary>
   /// Constructs a blank shift flagged IsNew; it starts not Loaded, so the caller must set Loaded
   /// for later edits to be tracked.
   /// </summary>
   public DisplayShift(Action<DisplayShift> onChange) {
      Name = "";
      OriginalName = "";
      Formula = "";
      ServiceLevel = "";
      IsNew = true;
      Start = MinDate;
      End = MaxDate;
      OnChange = onChange;
   }

   public event PropertyChangedEventHandler PropertyChanged;

   /// <summary>
   /// Formats the span computed from both day numbers and times as days:hours:minutes:seconds; the
   /// colons are escaped so they are taken literally.
   /// </summary>
   public string Duration => String.Format(@"{0:dd\:hh\:mm\:ss}", ShiftExtensions.Duration(StartDay, Start.TimeOfDay, EndDay, End.TimeOfDay));

   private void DurationChanged() => OnPropertyChanged(nameof(Duration));

   public int StartDay {
      get {
         return _StartDay;
      }
      // Unlike the text properties, there is no equality check, so assigning the same day still
      // marks the row modified once it is Loaded.
      set {
         _StartDay = value;
         Modified(true);
         DurationChanged();
      }
   }

   private int _StartDay;
   private DateTime _Start;
   private int _EndDay;
   private DateTime _End;

   public DateTime Start {
      get {
         return _Start;
      }
      set {
         if (_Start != value) {
            _Start = value;
            Modified();
            DurationChanged();
         }
      }
   }
   public int EndDay {
      get {
         return _EndDay;
      }
      set {
         _EndDay = value;
         Modified(true);
         DurationChanged();
      }
   }

   public DateTime End {
      get {
         return _End;
      }
      set {
         if (_End != value) {
            _End = value;
            Modified(true);
            DurationChanged();
         }
      }
   }
}

public class StaffShiftsViewModel : XamlViewModel.Wpf.ViewModelBase {
   const string HELP_URI = "https://help.example/wiki/spaces/I2P/pages/1726349317/Staff+Shift+Rates";

   public List<string> ServiceLevels { get => Get(() => ServiceLevels, new List<string>()); set => Set(() => ServiceLevels, value); }

   #region Handlers ======================================= OnInitialised ==========================================

   List<DisplayShift> OriginalShifts = new();

   /// <summary>
   /// async void: the base class's start-up code does not wait for the first load.
   /// </summary>
   protected override async void OnInitialised() {
      base.OnInitialised();
      await Reload();
   }

   async Task Reload() {
      if (!IsInDesignMode) {
         ServiceLevels = await Azure.Client.RequestGetServiceLevels();
         List<DisplayShift> DisplayShifts = (await Azure.Client.RequestGetStaffShifts()).Select(S => new DisplayShift(S, OnEdit)).ToList();
         // The grid gets copies while the fetched objects become OriginalShifts, so edits in the
         // grid never touch the baseline that Cancel restores.
         DoCancel(DisplayShifts);
         OriginalShifts = DisplayShifts;
      }
   }

   #endregion Handlers
   #region Commands ======================================= Save ==========================================

   public ICommand Save => Commands["Save"];

   public async void Execute_Save() {

      StaffShiftsUpdate Updates = new();

      // Only rows that are deleted, new or modified are sent; unchanged rows are left out of the
      // update.
      Updates.AddRange(Shifts.Where(S => S.IsDeleted || S.IsNew || S.IsModified).Select(S => new StaffShiftUpdate() {
         ShiftName = S.Name, OriginalName = S.OriginalName, Delete = S.IsDeleted,
         Formula = S.Formula, StartDay = (DAY_OF_WEEK)(short)(S.StartDay - 1), Start = S.Start.TimeOfDay, EndDay = (DAY_OF_WEEK)(short)(S.EndDay - 1), End = S.End.TimeOfDay,
         ServiceLevel = S.ServiceLevel
      }));

      await Azure.Client.RequestUpdateStaffShifts(Updates);

      System.Threading.Thread.Sleep(500);

      // Reload replaces OriginalShifts with the saved server state; Execute_Cancel then rebuilds
      // the grid from it and resets the button states.
      await Reload();
      Execute_Cancel();

      OnShowSavedDialogue?.Invoke();
   }

   /// <summary>
   /// Set by the page's constructor; it is null until then and is skipped when unset.
   /// </summary>
   public Action OnShowSavedDialogue;


   #endregion Commands
   #region Commands ======================================= Cancel ==========================================
   public ICommand Cancel => Commands["Cancel"];

   /// <summary>
   /// Replacing Shifts triggers WhenShiftsChange, which marks the new copies Loaded so that
   /// tracking begins. Save and Cancel stay off until the next edit.
   /// </summary>
   public void DoCancel(List<DisplayShift> shifts) {
      Shifts = new ObservableCollection<DisplayShift>(shifts.Select(Shift => new DisplayShift(Shift)));
      EnableAdd = true;
      EnableCancel = false;
      EnableSave = false;
   }

   public void Execute_Cancel() => DoCancel(OriginalShifts);

   #endregion Commands
   #region Commands ======================================= Help ==========================================
   public ICommand Help => Commands["Help"];

   public void Execute_Help() => Globals.Uri.Execute(HELP_URI);

   #endregion Commands
   #region Control Properties ===================== Formula =====================


   public string Formula { get => Get(() => Formula, ""); set => Set(() => Formula, value); }

   /// <summary>
   /// Uses the text box to provide a formula for the selected shift
   /// </summary>
   [DependsUpon250(nameof(Formula))]
   public void WhenFormulaChanges() {
      if (SelectedItem is DisplayShift Shift)
         Shift.Formula = Formula;
   }

   public bool EnableSave { get => Get(() => EnableSave, false); set => Set(() => EnableSave, value); }
   public bool EnableCancel { get => Get(() => EnableCancel, false); set => Set(() => EnableCancel, value); }

   public bool EnableAdd { get => Get(() => EnableAdd, true); set => Set(() => EnableAdd, value); }
   public bool EnableDelete { get => Get(() => EnableDelete, true); set => Set(() => EnableDelete, value); }

   [DependsUpon(nameof(Shifts))]
   [DependsUpon(nameof(EnableAdd))]
   public void WhenShiftsOrAddChanges() => EnableDelete = Shifts.Count > 0;

   #endregion Control Properties
   #region Grid Properties ======================= Shifts =======================

   /// <summary>
   /// The edited row is ignored; any tracked change to any row enables Save and Cancel.
   /// </summary>
   private void OnEdit(DisplayShift item) {
      EnableCancel = true;
      EnableSave = true;
   }

   public ObservableCollection<DisplayShift> Shifts { get => Get(() => Shifts, new ObservableCollection<DisplayShift>()); set => Set(() => Shifts, value); }

   [DependsUpon350(nameof(Shifts))]
   public void WhenShiftsChange() {
      foreach (DisplayShift Shift in Shifts)
         Shift.Loaded = true;
   }

   #endregion Grid Properties
   #region Commands ======================================= New ==========================================

   public ICommand NewShift => Commands["NewShift"];

   public void Execute_NewShift() {
      // Loaded is set at once so the first edit to the new row is tracked. Adding a row alone does
      // not enable Save; an edit or reset is needed first.
      DisplayShift Shift = new(OnEdit) { Loaded = true };
      Shifts.Add(Shift);
      SelectedItem = Shift;
      // Disables adding until Save or Cancel runs DoCancel, which enables adding again, so only
      // one new row is added at a time.
      EnableAdd = false;
   }

   #endregion Commands
   #region Commands ======================================= Delete ==========================================

   public ICommand DeleteShift => Commands["DeleteShift"];

   public void Execute_DeleteShift() {
      // The row is only flagged, not removed: it stays in the grid with the deleted colour and is
      // sent with Delete set on the next Save.
      if (SelectedItem is DisplayShift Shift)
         Shift.IsDeleted = true;
   }

   #endregion Commands
   #region Control Properties ==================== SelectedItem =====================

   public DisplayShift SelectedItem { get => Get(() => SelectedItem, (DisplayShift)null); set => Set(() => SelectedItem, value); }

   /// <summary>
   /// Copies the selected shift's formula into the text box; with no selection, Formula keeps its
   /// previous text.
   /// </summary>
   [DependsUpon(nameof(SelectedItem))]
   public void WhenSelectedItemChanges() {
      if (SelectedItem is DisplayShift Shift)
         Formula = Shift.Formula;
   }

   #endregion Control Properties
}
