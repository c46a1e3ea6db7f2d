namespace ViewModels.Staff.ShiftRates;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AzureRemoteService;
using Protocol.Data;
using Utils;

/// <summary>
/// Lists the staff members and edits one at a time: names, password, contact and commission
/// details, and the roles and zones given to the member. The form works on a copy of the member
/// (Staff's copy shares the address), which Save sends.
/// </summary>
public class MaintainStaffModel : XamlViewModel.Wpf.ViewModelBase {
   public ObservableCollection<Staff> StaffMembers { get => Get(() => StaffMembers, new ObservableCollection<Staff>()); set => Set(() => StaffMembers, value); }

   public Staff SelectedStaff { get => Get(() => SelectedStaff, (Staff)null); set => Set(() => SelectedStaff, value); }

   /// <summary>
   /// The copy the form edits.
   /// </summary>
   public Staff Current { get => Get(() => Current, (Staff)null); set => Set(() => Current, value); }

   /// <summary>
   /// Drives the role list, which ticks the roles the member holds.
   /// </summary>
   public string CurrentStaffId { get => Get(() => CurrentStaffId, ""); set => Set(() => CurrentStaffId, value); }

   /// <summary>
   /// Only a new member's id can be typed in.
   /// </summary>
   public bool IsNew { get => Get(() => IsNew, false); set => Set(() => IsNew, value); }

   /// <summary>
   /// Left empty, the member keeps the password already stored.
   /// </summary>
   public string NewPassword { get => Get(() => NewPassword, ""); set => Set(() => NewPassword, value); }

   public IList<Role> SelectedRoles { get => Get(() => SelectedRoles, new List<Role>() as IList<Role>); set => Set(() => SelectedRoles, value); }
   public List<Zone> SelectedZones { get => Get(() => SelectedZones, new List<Zone>()); set => Set(() => SelectedZones, value); }

   public bool EnableSave { get => Get(() => EnableSave, false); set => Set(() => EnableSave, value); }
   public bool EnableDelete { get => Get(() => EnableDelete, false); set => Set(() => EnableDelete, value); }

   protected override async void OnInitialised() {
      base.OnInitialised();
      if (!IsInDesignMode)
         await Reload(null);
   }

   /// <summary>
   /// Fetches the staff list again and selects the member with the given id, if any.
   /// </summary>
   async System.Threading.Tasks.Task Reload(string selectStaffId) {
      StaffList List = await Azure.Client.RequestGetStaff();
      StaffMembers = new ObservableCollection<Staff>((List ?? new StaffList()).OrderBy(S => S.StaffId.ToLower()));
      SelectedStaff = StaffMembers.FirstOrDefault(S => S.StaffId == selectStaffId);
   }

   [DependsUpon(nameof(SelectedStaff))]
   public void WhenSelectedStaffChanges() {
      if (SelectedStaff is Staff Member) {
         Current = new Staff(Member);
         IsNew = false;
         NewPassword = "";
         CurrentStaffId = Member.StaffId;
         EnableDelete = true;
      }
   }

   [DependsUpon(nameof(Current))]
   public void WhenCurrentChanges() => EnableSave = Current is not null;

   public ICommand NewStaff => Commands[nameof(NewStaff)];

   public void Execute_NewStaff() {
      SelectedStaff = null;
      Current = new Staff { Enabled = true };
      IsNew = true;
      NewPassword = "";
      CurrentStaffId = "";
      EnableDelete = false;
   }

   public ICommand Save => Commands[nameof(Save)];

   public async System.Threading.Tasks.Task Execute_Save() {
      if (Current is Staff Member) {
         Member.StaffId = Member.StaffId.Trim();
         if (Member.StaffId.IsNullOrWhiteSpace()) {
            Globals.Dialogues.Error.Show("MaintainStaffIdRequired");
            return;
         }
         if (IsNew && await Azure.Client.RequestStaffMemberExists(Member.StaffId)) {
            Globals.Dialogues.Error.Show("MaintainStaffIdExists");
            return;
         }
         if (NewPassword.IsNotNullOrWhiteSpace())
            Member.Password = Encryption.ToTimeLimitedToken(NewPassword);

         await Azure.Client.RequestUpdateStaffMember(new UpdateStaffMemberWithRolesAndZones(Globals.MAINTAIN_STAFF, Member) {
            Roles = SelectedRoles.ToList(),
            Zones = SelectedZones
         });
         await Reload(Member.StaffId);
      }
   }

   public ICommand DeleteStaff => Commands[nameof(DeleteStaff)];

   public async System.Threading.Tasks.Task Execute_DeleteStaff() {
      if (SelectedStaff is Staff Member && Globals.Dialogues.Confirm.Show("MaintainStaffConfirmDelete")) {
         await Azure.Client.RequestDeleteStaffMember(Globals.MAINTAIN_STAFF, Member.StaffId);
         Current = null;
         CurrentStaffId = "";
         EnableDelete = false;
         await Reload(null);
      }
   }
}
