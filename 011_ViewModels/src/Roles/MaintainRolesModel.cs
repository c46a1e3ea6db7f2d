/*
 * View model for a role editor. The constructor loads every non-mandatory role from the remote
 * service on a background task. When a role is selected, its Role permission flags are copied into
 * the Enable* properties that the checkboxes bind to. A change to any of those flags writes all of
 * them back into that role and reports it through OnChanged, which queues the role in ChangedRoles
 * and enables Save. Save sends each queued role as a rename or an add/update request, and delete
 * removes the checked roles from the list before one delete request.
 */
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AzureRemoteService;
using Utils;
using XamlViewModel.Wpf;
using Utils.Windows;

// ReSharper disable ExplicitCallerInfoArgument

namespace ViewModels.Roles
{
    public class MaintainRolesModel:ViewModelBase
    {
        /// <summary>
        /// Set while flags are being loaded from a role or reset for admin. It stops
        /// WhenMenuChanges from writing a half-loaded set of flags back into the role after each
        /// single assignment and queuing it as changed.
        /// </summary>
        private bool InLoadMenu = false;
        public override string HelpUri =>
            Get(() => HelpUri, "https://wiki.example/spaces/I2P/pages/638124048/How+to+Maintain+Roles");
        public ObservableCollection<CheckableRole> Roles { get => Get(()=>Roles,new ObservableCollection<CheckableRole>()); set => Set(()=>Roles,value); }
        /// <summary>
        /// The default is an empty CheckableRole rather than null, so reading SelectedRole before
        /// anything is chosen still yields an object.
        /// </summary>
        public CheckableRole SelectedRole { get => Get(() => SelectedRole, new CheckableRole("", "")); set => Set(()=>SelectedRole,value); }
        public bool EnableReports { get => Get(()=>EnableReports); set => Set(()=>EnableReports,value); }
        public bool EnableEdit { get => Get(()=>EnableEdit); set => Set(()=>EnableEdit,value); }
        public bool EnableRateWizard { get => Get(()=>EnableRateWizard); set => Set(()=>EnableRateWizard,value); }
        public bool EnableBoards { get => Get(()=>EnableBoards); set => Set(()=>EnableBoards,value); }
        public bool EnableDriversBoard { get => Get(() => EnableDriversBoard); set => Set(() => EnableDriversBoard, value); }
		public bool EnableDispatchBoard { get => Get(() => EnableDispatchBoard); set => Set(() => EnableDispatchBoard, value); }
		public bool EnablePreferences { get => Get(()=>EnablePreferences); set => Set(()=>EnablePreferences,value); }
		public bool EnableRoles { get => Get(()=>EnableRoles); set => Set(()=>EnableRoles,value); }
		public bool EnableSearch { get => Get(()=>EnableSearch); set => Set(()=>EnableSearch,value); }
		public bool EnableAudit { get => Get(()=>EnableAudit); set => Set(()=>EnableAudit,value); }
        public bool EnableAuditStaff { get => Get(() => EnableAuditStaff); set => Set(() => EnableAuditStaff, value); }
		public bool EnableAuditTrip { get => Get(()=>EnableAuditTrip); set => Set(()=>EnableAuditTrip,value); }
		public bool EnableRoutes { get => Get(()=>EnableRoutes); set => Set(()=>EnableRoutes,value); }
		public bool EnableDeleteButton { get => Get(()=>EnableDeleteButton); set => Set(()=>EnableDeleteButton,value); }

        public bool EnableLogs { get => Get(() => EnableLogs); set => Set(() => EnableLogs, value); }
        public bool EnableViewCurrentLog { get => Get(() => EnableViewCurrentLog); set => Set(() => EnableViewCurrentLog, value); }
        public bool EnableExploreLog { get => Get(() => EnableExploreLog); set => Set(() => EnableExploreLog, value); }

        public bool EnableCustomers { get => Get(() => EnableCustomers); set => Set(() => EnableCustomers, value); }
        public bool EnableCustomerAccounts { get => Get(() => EnableCustomerAccounts); set => Set(() => EnableCustomerAccounts, value); }
        public bool EnableCustomerAddresses { get => Get(() => EnableCustomerAddresses); set => Set(() => EnableCustomerAddresses, value); }

        public ICommand DeleteSelectedRoles=>Commands[nameof(DeleteSelectedRoles)];
        /// <summary>
        /// Roles edited since the last save. OnChanged keeps each role in it at most once, and
        /// delete and save both take roles out of it.
        /// </summary>
        public List<CheckableRole> ChangedRoles { get=>Get(()=>ChangedRoles,new List<CheckableRole>()); set => Set(()=>ChangedRoles,value); }
        public bool EnableSaveButton { get => Get(()=>EnableSaveButton); set => Set(()=>EnableSaveButton,value); }

        /// <summary>
        /// Runs when SelectedRole changes and loads the checkboxes from that role. InLoadMenu stays
        /// true for the whole copy so none of these assignments are treated as user edits.
        /// </summary>
        [DependsUpon(nameof(SelectedRole))]
        public void WhenSelectedRoleChanges()
        {
            InLoadMenu = true;
            CheckableRole role = SelectedRole;
            bool hasInventoryModule = HasInventoryModule;
            // A role object with no Role inside it is handled like no selection: editing is
            // disabled and the flags are cleared.
            if (role.IsNotNull() && role.Role.IsNotNull())
            {
                EnableEdit = true;
                Role r = role.Role;
                // Inventory shows as on only when the inventory module is present. For example,
                // r.Inventory true with HasInventoryModule false gives an unchecked box.
                EnableInventory = r.Inventory && hasInventoryModule;
                EnablePreferences = r.Preferences;
                EnableRoles = r.Roles;
                EnableShipments = r.Shipments;
                EnableShipment = r.Shipment;
                EnableAdvancedShipment = r.AdvancesShipment;
                EnableSearch = r.Search;
                EnableReports = r.Reports;
                EnableAudit = r.Audit; EnableAuditStaff = r.AuditStaff; EnableAuditTrip = r.AuditTrip;
                EnableStaff = r.Staff;
                EnableMaintainStaff = r.MaintainStaff;
                EnableShiftRates = r.ShiftRates;
                EnableRoutes = r.Routes;
                EnableBoards = r.Boards;
                EnableDispatchBoard = r.DispatchBoard;
                EnableDriversBoard = r.DriversBoard;
                EnableRateWizard = r.RateWizard;
                EnableLogs = r.Logs;
                EnableViewCurrentLog = r.ViewLog;
                EnableExploreLog = r.ExploreLog;
                EnableCustomers = r.Customers;
                EnableCustomerAccounts = r.CustomerAccounts;
                EnableCustomerAddresses = r.CustomerAddresses;
                EnableLANVARIA = r.Lanvaria;
                EnableLANVARIA_Products = r.LanvariaProducts;
                EnableLANVARIA_Shipments = r.LanvariaShipments;
            }
            else
            {
                EnableEdit = false;
                EnableInventory = false;
                EnablePreferences = false;
                EnableRoles = false;
				EnableShipments = false;
				EnableSearch = false;
                EnableReports = false;
                EnableAudit = false; EnableAuditStaff = false; EnableAuditTrip = false;
                EnableStaff = false;
                EnableMaintainStaff = false;
                EnableShiftRates = false;
                EnableRoutes = false;
                EnableBoards = false;
                EnableDispatchBoard = false;
                EnableDriversBoard = false;
                EnableRateWizard = false;
                EnableLogs = false;
                EnableViewCurrentLog = false;
                EnableExploreLog = false;
                EnableCustomers = false;
                EnableCustomerAccounts = false;
                EnableCustomerAddresses = false;
                EnableLANVARIA = false;
                EnableLANVARIA_Products = false;
                EnableLANVARIA_Shipments = false;
            }
            // Cleared only after every flag is set, so clicks made afterwards are written back to
            // the role.
            InLoadMenu = false;
        }

        /// <summary>
        /// Each DependsUpon names one checkbox flag, so a change to any of them runs
        /// WhenMenuChanges. SetupAdmin also calls it directly once the admin reset is done.
        /// </summary>
        [DependsUpon(nameof(EnableInventory)),
         DependsUpon(nameof(EnablePreferences)),
         DependsUpon(nameof(EnableRoles)),
         DependsUpon(nameof(EnableShipments)),
         DependsUpon(nameof(EnableShipment)),
         DependsUpon(nameof(EnableAdvancedShipment)),
         DependsUpon(nameof(EnableSearch)),
         DependsUpon(nameof(EnableReports)),
         DependsUpon(nameof(EnableAudit)),
         DependsUpon(nameof(EnableAuditStaff)),
         DependsUpon(nameof(EnableAuditTrip)),
         DependsUpon(nameof(EnableRoutes)),
         DependsUpon(nameof(EnableBoards)),
         DependsUpon(nameof(EnableDriversBoard)),
         DependsUpon(nameof(EnableDispatchBoard)),
         DependsUpon(nameof(EnableRateWizard)),
        DependsUpon(nameof(EnableLogs)),
        DependsUpon(nameof(EnableViewCurrentLog)),
        DependsUpon(nameof(EnableExploreLog)),
        DependsUpon(nameof(EnableCustomers)),
        DependsUpon(nameof(EnableCustomerAccounts)),
        DependsUpon(nameof(EnableCustomerAddresses)),

        DependsUpon(nameof(EnableLANVARIA)),
        DependsUpon(nameof(EnableLANVARIA_Products)),
        DependsUpon(nameof(EnableLANVARIA_Shipments)),

        DependsUpon(nameof(EnableStaff)),
        DependsUpon(nameof(EnableMaintainStaff)),
         DependsUpon(nameof(EnableShiftRates))
        ]
        public async Task WhenMenuChanges()
        {
            // Skipped while flags are being loaded. Otherwise the whole flag set is copied into
            // the selected role's Role, not just the flag that changed.
            if (InLoadMenu == false)
            {
                CheckableRole Sr = SelectedRole;
                Role R = SelectedRole.Role;
                bool hasInventory = HasInventoryModule;
                // As when loading, inventory is stored as allowed only if the module is present.
                R.Inventory = EnableInventory && hasInventory;
                R.Preferences = EnablePreferences;
                R.Roles = EnableRoles;
                R.Shipments = EnableShipments;
                R.Shipment = EnableShipment;
                R.AdvancesShipment = EnableAdvancedShipment;
                R.Search = EnableSearch;
                R.Reports = EnableReports;
                R.Audit = EnableAudit; R.AuditStaff = EnableAuditStaff; R.AuditTrip = EnableAuditTrip;
                R.Staff = EnableStaff;
                R.MaintainStaff = EnableMaintainStaff;
                R.ShiftRates = EnableShiftRates;
                R.Routes = EnableRoutes;
                R.Boards = EnableBoards;
                R.DriversBoard = EnableDriversBoard;
                R.DispatchBoard = EnableDispatchBoard;
                R.RateWizard = EnableRateWizard;
                R.Logs = EnableLogs;
                R.ViewLog = EnableViewCurrentLog;
                R.ExploreLog = EnableExploreLog;
                R.Customers = EnableCustomers;
                R.CustomerAccounts = EnableCustomerAccounts;
                R.CustomerAddresses = EnableCustomerAddresses;
                R.Lanvaria = EnableLANVARIA;
                R.LanvariaProducts = EnableLANVARIA_Products;
                R.LanvariaShipments = EnableLANVARIA_Shipments;

                // The empty property name falls through to the default case of OnChanged, which
                // queues this role for saving.
                await OnChanged(string.Empty, Sr);
            }
        }

        
        /// <summary>
        /// Removes every checked role from the list and from ChangedRoles, so a later save will not
        /// send a deleted role. All the names then go to the service in one request.
        /// </summary>
        public async Task Execute_DeleteSelectedRoles()
        {
            DeleteRoles DRoles = new DeleteRoles();
            ObservableCollection<CheckableRole> Rs = Roles;

            // Walks backwards so that RemoveAt never shifts items not yet visited. With three
            // roles where 0 and 2 are checked, I=2 is removed, I=1 is kept, then I=0 is removed.
            for(int I = Rs.Count-1; I >= 0; I--)
            {
                CheckableRole R = Rs[I];
                if (R.Checked)
                {
                    DRoles.Add(R.Name);
                    Rs.RemoveAt(I);
                    ChangedRoles.Remove(R);
                }
            }
            // The request is sent even when nothing was checked, carrying an empty DeleteRoles.
            await Azure.Client.RequestDeleteRoles(DRoles);
        }

		/// <summary>
		/// Sends each queued role to the service one at a time, awaiting each request before the
		/// next. Nothing is sent in design mode.
		/// </summary>
		public async Task Execute_SaveRoles()
		{
			Logging.WriteLogLine("DEBUG Saving " + ChangedRoles.Count + " roles");
            if (IsInDesignMode == false)
            {
                if (ChangedRoles.Count > 0)
                {
                    // Loops over a copy because the body removes items from ChangedRoles, and
                    // changing a List while enumerating it throws.
                    foreach(CheckableRole role in ChangedRoles.ToList())
                    {
                        ChangedRoles.Remove(role);
                        // A renamed role is sent with both its old and new names. Any other role
                        // is sent as an add or update under its current name.
                        if (role.IsRename)
                        {
                            // The permissions sent come from the role object in the list, not
                            // from the current menu checkboxes; a role with no areas sends none.
                            await Azure.Client.RequestRenameRole(new RoleRename(){NewName = role.Name, Name = role.OriginalName, IsAdministrator = role.IsAdmin, IsDriver = role.IsDriver, JsonObject=role.Role?.ToJson ?? ""});
                        }
                        else 
                            await Azure.Client.RequestAddUpdateRole(new Role(){ Name = role.Name, IsAdministrator = role.IsAdmin, IsDriver = role.IsDriver, JsonObject=role.Role?.ToJson ?? ""});
                    }
                }
                
                // Each role leaves the list as it is sent. Save stays enabled after the loop only
                // if roles were changed while saving.
                Logging.WriteLogLine("DEBUG Clearing " + ChangedRoles.Count + " roles");
                EnableSaveButton = ChangedRoles.Count > 0;
            }
		}

        /// <summary>
        /// In design mode nothing is loaded and HasInventoryModule keeps its false default.
        /// </summary>
        public MaintainRolesModel()
        {
            if (IsInDesignMode == false)
            {
                HasInventoryModule = Globals.Modules.HasInventoryModule;
                // Roles and menu preferences are fetched off the UI thread, one after the other,
                // so the view opens before the data arrives.
                Task.Run(async () =>
                {
                    
                    Protocol.Data.Roles RequestRoles = await Azure.Client.RequestRoles();
                    MenuPreference Prefs = await Azure.Client.RequestMenuPreferences();
                    IsLanvaria = Prefs.IsLanvaria;
                    ObservableCollection<CheckableRole> Rls = new ObservableCollection<CheckableRole>();
                    foreach (Role Role in RequestRoles)
                    {
                        // Mandatory roles are never shown, so they cannot be edited or deleted
                        // here.
                        if (Role.Mandatory == false)
                        {
                            // Hooking OnChanged lets edits made on a role in the list, such as
                            // renaming it or ticking admin or delete, reach this model.
                            CheckableRole R = new CheckableRole(Role) { OnChanged = OnChanged };
                            Rls.Add(R);
                        }
                    }
                    // Roles is replaced through the Dispatcher so the bound collection changes on
                    // the UI thread.
                    Dispatcher.Invoke(() =>
                    {
                        Roles = Rls;
                    });
                });
            }
        }

		/// <summary>
		/// Builds a fresh Role from the current checkbox values, with view, create, edit and delete
		/// all allowed. The inventory flag is copied as is, without the module check.
		/// </summary>
		Role GetRole() => new Role
		{
			CanView = true,
			CanCreate = true,
			CanEdit = true,
			CanDelete = true,
			Inventory = EnableInventory,
			Routes = EnableRoutes,
			Roles = EnableRoles,
			Shipments = EnableShipments,
			Shipment = EnableShipment,
			AdvancesShipment = EnableAdvancedShipment,
			Preferences = EnablePreferences,
			Search = EnableSearch,
            Staff = EnableStaff,
			MaintainStaff = EnableMaintainStaff,
			ShiftRates = EnableShiftRates,
			Reports = EnableReports,
			Audit = EnableAudit,
			AuditStaff = EnableAuditStaff,
			AuditTrip = EnableAuditTrip,
			Boards = EnableBoards,
			DriversBoard = EnableDriversBoard,
			DispatchBoard = EnableDispatchBoard,
			RateWizard = EnableRateWizard,
			Logs = EnableLogs,
			ViewLog = EnableViewCurrentLog,
			ExploreLog = EnableExploreLog,
            Customers = EnableCustomers,
            CustomerAccounts = EnableCustomerAccounts,
            CustomerAddresses = EnableCustomerAddresses,
            Lanvaria = EnableLANVARIA,
			LanvariaProducts = EnableLANVARIA_Products,
			LanvariaShipments = EnableLANVARIA_Shipments

		};

		/// <summary>
		/// Sets every menu flag to isAdmin: all areas on for an admin, all off otherwise. Editing
		/// individual areas is disabled while the role is admin. InLoadMenu suppresses per-flag
		/// write-backs, so the caller writes the result once.
		/// </summary>
		void SetupAdmin(bool isAdmin)
        {
            InLoadMenu = true;
            EnableEdit = !isAdmin;
            bool e = isAdmin && HasInventoryModule;
            EnableInventory = e;
            EnablePreferences = isAdmin;
            EnableRoles = isAdmin;
            EnableShipments = isAdmin;
			EnableShipment = isAdmin;
			EnableAdvancedShipment = isAdmin;
			EnableSearch = isAdmin;
            EnableReports = isAdmin;
            EnableAudit = isAdmin; EnableAuditStaff = isAdmin; EnableAuditTrip = isAdmin;
            EnableStaff = isAdmin;
            EnableMaintainStaff = isAdmin;
            EnableShiftRates = isAdmin;
            EnableRoutes = isAdmin;
            EnableBoards = isAdmin;
            EnableDriversBoard = isAdmin;
            EnableDispatchBoard = isAdmin;
            EnableRateWizard = isAdmin;
            EnableLogs = isAdmin;
            EnableViewCurrentLog = isAdmin;
            EnableExploreLog = isAdmin;
            EnableCustomers = isAdmin;
            EnableCustomerAccounts = isAdmin;
            EnableCustomerAddresses = isAdmin;
            EnableLANVARIA = isAdmin;
            EnableLANVARIA_Products = isAdmin;
            EnableLANVARIA_Shipments = isAdmin;
            InLoadMenu = false;
        }

        /// <summary>
        /// Central change handler for the roles in the list and for WhenMenuChanges. Changes are
        /// ignored in design mode and for roles whose name is blank, so a newly added role is not
        /// queued until it has a name.
        /// </summary>
        async Task OnChanged(string propertyName,CheckableRole c)
        {
            if (IsInDesignMode == false && c.Name.IsNotNullOrWhiteSpace())
            {
                // Save is enabled for any reported change, including a tick in the delete column.
                EnableSaveButton = true;
                switch (propertyName)
                {
                    // Toggling admin on the selected role resets its checkboxes and writes them
                    // back. For another role only the role itself is queued, and its stored areas
                    // are left as they are.
                    case nameof(CheckableRole.IsAdmin):
                        if (c == SelectedRole)
                        {
                            SetupAdmin(c.IsAdmin);
                            await WhenMenuChanges();
                        }
                        else
                            await OnChanged(string.Empty, c);
                        break;
                    // The delete button reflects whether any role in the whole list is checked,
                    // not just the one that changed.
                    case nameof(CheckableRole.Checked):
                        if (Roles.Any((CheckableRole Role) => Role.Checked))
						{
							EnableDeleteButton = true;
						} else
							EnableDeleteButton = false;
                        break;
                    // Removing before adding keeps one entry per role and moves it to the end.
                    // Roles are then saved in the order they were last changed.
                    default:
                        if (ChangedRoles.Contains(c)) ChangedRoles.Remove(c);
                        ChangedRoles.Add(c);
                        break;
                }
            }
        }

        /// <summary>
        /// Bound command that runs Execute_AddRole.
        /// </summary>
        public ICommand AddRole => Commands[nameof(AddRole)];
        public delegate void OnAddRoleEvent(CheckableRole newRole);
        /// <summary>
        /// Optional callback for the view, raised after the new role is added and selected; when
        /// nothing is attached it is skipped.
        /// </summary>
        public OnAddRoleEvent OnAddRole;
        /// <summary>
        /// Adds a role with an empty name and selects it, which runs WhenSelectedRoleChanges for
        /// it. It is not queued for saving until a change arrives while it has a name.
        /// </summary>
        public void Execute_AddRole()
        {
            CheckableRole r=new CheckableRole(""){OnChanged = OnChanged};
            Roles.Add(r);
            SelectedRole = r;
            OnAddRole?.Invoke(r);
        }

        public bool EnableShipments { get => Get(() => EnableShipments); set => Set(() => EnableShipments, value); }
        public bool EnableShipment { get => Get(() => EnableShipment); set => Set(() => EnableShipment, value); }
        public bool EnableAdvancedShipment { get => Get(() => EnableAdvancedShipment); set => Set(() => EnableAdvancedShipment, value); }
        public bool EnableStaff { get => Get(() => EnableStaff); set => Set(() => EnableStaff, value); }
        public bool EnableMaintainStaff { get => Get(() => EnableMaintainStaff); set => Set(() => EnableMaintainStaff, value); }
        public bool EnableShiftRates { get => Get(() => EnableShiftRates); set => Set(() => EnableShiftRates, value); }

        /// <summary>
        /// Set once in the constructor from the global module list. It gates the inventory flag on
        /// both load and write-back.
        /// </summary>
        public bool HasInventoryModule { get => Get(() => HasInventoryModule,false); set => Set(() => HasInventoryModule, value); }
		public bool EnableInventory { get => Get(() => EnableInventory); set => Set(() => EnableInventory, value); }

        /// <summary>
        /// Set from the menu preferences fetched in the constructor's background task.
        /// </summary>
        public bool IsLanvaria { get => Get(() => IsLanvaria); set => Set(() => IsLanvaria, value); }
        public bool EnableLANVARIA { get => Get(() => EnableLANVARIA); set => Set(() => EnableLANVARIA, value); }
        public bool EnableLANVARIA_Products { get => Get(() => EnableLANVARIA_Products); set => Set(() => EnableLANVARIA_Products, value); }
        public bool EnableLANVARIA_Shipments { get => Get(() => EnableLANVARIA_Shipments); set => Set(() => EnableLANVARIA_Shipments, value); }
       


    }
}
