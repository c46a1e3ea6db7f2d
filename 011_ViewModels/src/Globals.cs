/*
 * Static hub shared by the view models, holding program names and their page types, lookups of the
 * main window model, resource access, menu preferences, modal dialogs and session values. Programs
 * maps each name to a Program entry with its page type, permission flags and related programs.
 * DataContext finds the main window model through the dispatcher and caches it, and RunProgram,
 * Menu.IsVisible and CurrentUser all go through it. Resource reads and writes go through delegate
 * fields that stay null until assigned, and fall back to a default when unset or failing. Menu
 * preferences are fetched from the server once and callers block until they arrive, and the dialog
 * helpers also block until the dialog closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using ViewModels.Dialogues;

namespace ViewModels {
	public static class Globals {
		/// <summary>
		/// Most of these strings are also the keys of the Programs table below.
		/// </summary>
		public const string LOGIN = "Login";
		public const string CARRIER_CREATE_WIZARD = "IDS/Wizard";
		public const string MAINTAIN_SETTINGS = "Maintain Settings";
		public const string MAINTAIN_STAFF = "Maintain Staff";
		public const string SHIFT_RATES = "Shift Rates";
		public const string SEARCH_TRIPS = "Search Shipments";
		public const string DISPATCH_BOARD = "Dispatch Board";
		public const string DRIVERS_BOARD = "Drivers Board";
		public const string STAFF_AUDIT_TRAIL = "Staff Audit Trail";
		public const string TRIP_AUDIT_TRAIL = "Trip Audit Trail";
		public const string PRIORITY_ROUTES = "Priority Maintain Routes";
		public const string TRIP_ENTRY = "Shipment Entry";
		public const string MAINTAIN_ROLES = "Maintain Roles";
		public const string RATE_WIZARD = "Rate Wizard";
		public const string ZONE_WIZARD = "Zone Wizard";
		public const string CHARGES_WIZARD = "Charges Wizard";
		public const string CUSTOMER_IMPORT = "Customer Import";
		public const string MAP_BROWSER = "Map Browser";
		public const string ADDRESS_BOOK = "Address Book";
		public const string ACCOUNTS = "Accounts";
		public const string LANVARIA_INVENTORY = "Lanvaria Inventory";
		public const string UPLIFT_PRODUCTS = "Uplift Products";
		public const string UPLIFT_SHIPMENTS = "Uplift Shipments";
		public const string REPORT_BROWSER = "Reports";
		public const string ROUTE_SHIPMENTS = "RouteShipments";
		public const string WEB_REPORTS = "Web Reports";
        public const string INVOICING = "Invoicing";
        public const string PRICING_POSTING = "Pricing/Posting";
        public const string BACKUP_RESTORE = "Backup/Restore";
        public const string SERVER_TIME = "Server Time";
        public const string STRESS_TEST = "Stress Test";

        /// <summary>
        /// The related-program entries below call this each time they are checked, so a change in
        /// preferences takes effect without rebuilding Programs. The first read blocks until menu
        /// preferences are loaded.
        /// </summary>
        public static bool AutoOpenShipmentTab() => Menu.Preferences.AutoOpenMenuTab;

        /// <summary>
        /// Entries that set nothing else get all permission flags false, AllowClose true and no
        /// related programs, and only Login sets AllowClose to false. Search Shipments, Dispatch
        /// Board, Drivers Board and Map Browser list Shipment Entry as related, with
        /// AutoOpenShipmentTab passed as a delegate rather than as a value.
        /// </summary>
        public static Dictionary<string, Program> Programs = new Dictionary<string, Program> {
			[LOGIN] = new Program { PageType = typeof(ViewModels.StartPage.StartPage), AllowClose = false },
			[CARRIER_CREATE_WIZARD] = new Program { PageType = typeof(ViewModels._Ids.IdsCreateWizard) },
			[MAINTAIN_SETTINGS] = new Program { PageType = typeof(ViewModels.Settings.Settings) },
			[MAINTAIN_STAFF] = new Program { PageType = typeof(ViewModels.Staff.ShiftRates.MaintainStaff) },
			[SHIFT_RATES] = new Program { PageType = typeof(ViewModels.Staff.ShiftRates.ShiftRates.ShiftRates) },
			[SEARCH_TRIPS] = new Program { PageType = typeof(ViewModels.Trips.SearchTrips.SearchTrips),
				RelatedPrograms = [	(TRIP_ENTRY, AutoOpenShipmentTab) ]
			},
			[DISPATCH_BOARD] = new Program { PageType = typeof(ViewModels.Trips.Boards.DispatchBoard),
				RelatedPrograms = [	(TRIP_ENTRY, AutoOpenShipmentTab) ]
			},
			[DRIVERS_BOARD] = new Program { PageType = typeof(ViewModels.Trips.Boards.DriversBoard),
				RelatedPrograms = [	(TRIP_ENTRY, AutoOpenShipmentTab) ]
			},
			[STAFF_AUDIT_TRAIL] = new Program { PageType = typeof(ViewModels.AuditTrails.Staff) },
			[TRIP_AUDIT_TRAIL] = new Program { PageType = typeof(ViewModels.AuditTrails.Trip) },
			[TRIP_ENTRY] = new Program { PageType = typeof(ViewModels.Trips.TripEntry.TripEntry) },
			[PRIORITY_ROUTES] = new Program { PageType = typeof(ViewModels._Customers.Priority.Routes.Routes) },
			[MAINTAIN_ROLES] = new Program { PageType = typeof(ViewModels.Roles.MaintainRoles) },
			[RATE_WIZARD] = new Program { PageType = typeof(ViewModels.RateWizard.RateWizard) },
			[ZONE_WIZARD] = new Program { PageType = typeof(ViewModels.ZoneWizard.ZoneWizard) },
			[CHARGES_WIZARD] = new Program { PageType = typeof(ViewModels.ChargesWizard.ChargesWizard) },
			[MAP_BROWSER] = new Program { PageType = typeof(ViewModels.MapBrowser.MapBrowser),
				RelatedPrograms = [	(TRIP_ENTRY, AutoOpenShipmentTab) ]
			},
			[ADDRESS_BOOK] = new Program { PageType = typeof(ViewModels.Customers.AddressBook.AddressBook) },
			[ACCOUNTS] = new Program { PageType = typeof(ViewModels.Customers.Accounts.Accounts) },
			[LANVARIA_INVENTORY] = new Program { PageType = typeof(ViewModels._Customers.Lanvaria.Inventory) },
			[UPLIFT_PRODUCTS] = new Program { PageType = typeof(ViewModels.Uplift.Products.Products) },
			[UPLIFT_SHIPMENTS] = new Program { PageType = typeof(ViewModels.Uplift.Shipments.Shipments) },
			[REPORT_BROWSER] = new Program { PageType = typeof(ViewModels.ReportBrowser.ReportBrowser) },
            [INVOICING] = new Program { PageType = typeof(ViewModels.Invoicing.Invoicing) },
            [PRICING_POSTING] = new Program { PageType = typeof(ViewModels.Trips.PricingPosting.PricingPosting) },
            [ROUTE_SHIPMENTS] = new Program { PageType = typeof(ViewModels.RouteShipments.RouteShipments) },
			[WEB_REPORTS] = new Program { PageType = typeof(ViewModels.Reports.WebReports.WebReports) },
            [BACKUP_RESTORE] = new Program { PageType = typeof(ViewModels._Ids.Backup.BackupRestore) },
            [SERVER_TIME] = new Program { PageType = typeof(ViewModels._Diagnostics.ServerTime.Time) },
            [STRESS_TEST] = new Program { PageType = typeof(ViewModels._Diagnostics.StressTest.Test) },
        };

		public static class DataContext {
			private static MainWindow.MainWindowModel _MainDataContext = null;
			/// <summary>
			/// Returns the cached model, and on a miss reads the main window's DataContext on the
			/// dispatcher thread. Dispatcher.Invoke is synchronous, so RetVal is set before it is
			/// cached. With no application, no main window or a DataContext of another type, null
			/// is returned and cached, so the next read tries again.
			/// </summary>
			public static MainWindow.MainWindowModel MainDataContext {
				get {
					MainWindow.MainWindowModel RetVal = _MainDataContext;

					if (RetVal == null) {
						Application Current = Application.Current;

						Current?.Dispatcher.Invoke(() => RetVal = Current.MainWindow?.DataContext as MainWindow.MainWindowModel);

						_MainDataContext = RetVal;
					}
					return RetVal;
				}
			}

			/// <summary>
			/// Clears the cache so the next MainDataContext read looks the main window model up
			/// again.
			/// </summary>
			public static void ResetDataContext() => _MainDataContext = null;
		}

		/// <summary>
		/// Wrappers over the Find and Set delegate fields below. Any exception is swallowed, and an
		/// unset or failing finder yields a fallback value instead.
		/// </summary>
		internal static class Dictionary {
			internal static string AsString(string key) {
				try {
					// The delegate is copied to a local so the null check and the call use the
					// same instance even if the field is reassigned in between.
					Func<string, string> Find = FindStringResource;
					if (Find != null)
						return Find(key);
				}
				catch {
				}
				// The fallback is the key itself, so AsString("Accounts") with no finder set
				// returns "Accounts".
				return key;
			}

			internal static System.Windows.Media.Color AsColor(string key) {
				try {
					Func<string, System.Windows.Media.Color> Find = FindColorResource;
					if (Find != null)
						return Find(key);
				}
				catch {
				}
				// Red is the fallback whenever no colour finder is set or it throws.
				return System.Windows.Media.Colors.Red;
			}

			internal static void SetColor(string key, System.Windows.Media.Color value) {
				try {
					// Does nothing when no setter is assigned, and failures are ignored.
					SetColorResource?.Invoke(key, value);
				}
				catch {
				}
			}

			internal static System.Windows.Media.SolidColorBrush AsSolidColorBrush(string key) {
				try {
					Func<string, System.Windows.Media.SolidColorBrush> Find = FindSolidColorBrush;
					if (Find != null)
						return Find(key);
				}
				catch {
				}
				// A new red brush is built on each fallback, so callers never share one instance.
				return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
			}

			internal static void SetSolidBrush(string key, System.Windows.Media.SolidColorBrush value) {
				try {
					SetSolidBrushResource?.Invoke(key, value);
				}
				catch {
				}
			}

		}

		/// <summary>
		/// Lookup hooks that stay null until assigned elsewhere; the Dictionary helpers above read
		/// them on every call.
		/// </summary>
		public static Func<string, string[]> FindStringArrayResource = null;
		public static Func<string, string> FindStringResource = null;

		public static Func<string, System.Windows.Media.Color> FindColorResource = null;
		public static Action<string, System.Windows.Media.Color> SetColorResource = null;

		public static Func<string, System.Windows.Media.SolidColorBrush> FindSolidColorBrush = null;
		public static Action<string, System.Windows.Media.SolidColorBrush> SetSolidBrushResource = null;

		public static class Login {
			/// <summary>
			/// Sign-out hook, and SignOut does nothing while it is unset. The carrier creation
			/// wizard calls SignOut after a successful creation.
			/// </summary>
			public static Action _SignOut;
			public static void SignOut() => _SignOut?.Invoke();
		}

		public static class Menu {
			public static bool IsVisible {
				// Both accessors dereference MainDataContext directly, so they need the main
				// window model to be available.
				get => DataContext.MainDataContext.ShowMenu;
				set => DataContext.MainDataContext.ShowMenu = value;
			}

            /// <summary>
            /// Volatile so that the polling loop in Preferences sees the value written by the
            /// background fetch.
            /// </summary>
            private static volatile Protocol.Data.MenuPreference _Preferences;
			public static Protocol.Data.MenuPreference Preferences {
				get {
					// On a miss the fetch runs in the background while the calling thread waits in
					// the loop below.
					if (_Preferences == null) {
                        global::Utils.Tasks.RunVoid(async () => {
                            try {
                                Protocol.Data.MenuPreference Preferences = await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestMenuPreferences();

								_Preferences = Preferences;
							}
							catch (Exception Exception) {
								// If the fetch fails the application is shut down on the UI thread.
								// Defaults end the polling loop below, so a UI thread waiting in it
								// is freed to run the shutdown.
								global::Utils.Windows.Logging.WriteLogLine("Failed to get menu preferences: " + Exception.Message, "Preferences");
								Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
								_Preferences = new Protocol.Data.MenuPreference();
							}
						});
					}

					// The wait has no timeout and ends only when the fetch stores either the
					// server's preferences or, on failure, defaults.
					while (_Preferences == null)
						System.Threading.Thread.Sleep(10);
					
					return _Preferences;
				}
			}

            /// <summary>
            /// Refetches in the background. The old preferences stay readable until the new ones
            /// are stored, and a failed request leaves them in place with no logging or shutdown.
            /// </summary>
            public static void ResetMenuPreferences() => System.Threading.Tasks.Task.Run(async () => {
                Protocol.Data.MenuPreference Preferences = await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestMenuPreferences();

                _Preferences = Preferences;
            });
        }

        /// <summary>
        /// Permission flags start false, AllowClose starts true, and RelatedPrograms starts as an
        /// empty array rather than null.
        /// </summary>
        public class Program {
			public bool CanView = false;
			public bool CanEdit = false;
			public bool CanDelete = false;
			public bool CanCreate = false;

			public bool AllowClose = true;

			public System.Type PageType;

			/// <summary>
			/// Each related program is a program name plus a predicate that is evaluated on demand.
			/// </summary>
			public (string name, Func<bool> enabled)[] RelatedPrograms = Array.Empty<(string, Func<bool>)>();
		}

		/// <summary>
		/// Both run helpers forward to the main window model with no null check, so that model has
		/// to be found.
		/// </summary>
		public static void RunProgram(string programName, object arg = null) {
            DataContext.MainDataContext.RunProgram(programName, arg);
        }

		public static void RunNewProgram(string programName, object arg = null) {
            DataContext.MainDataContext.RunNewProgram(programName, arg);
        }

		public class Dialogues {
            public class Inform {
				/// <summary>
				/// Dispatcher.Invoke blocks until the modal dialog closes, and runs inline when
				/// already on the UI thread, so Busy is cleared before the wait loop first checks
				/// it.
				/// </summary>
				public static void Show(string text) {
					bool Busy = true;
					Application.Current.Dispatcher.Invoke(() => {
                        ViewModels.Dialogues.Inform Dialog = new() {
                            Owner = Windows.CurrentWindow
                        };
                        // The text goes through Dictionary.AsString, so a resource key is
                        // translated and unknown text is shown as given.
                        if (Dialog.DataContext is InformModel Model)
							Model.Text = Dictionary.AsString(text);
						Dialog.ShowDialog();
						Busy = false;
					});
					while (Busy)
						System.Threading.Thread.Sleep(100);
				}
			}
            public class Confirm {
                /// <summary>
                /// Same blocking pattern as Inform; the translated text goes both to the dialog's
                /// constructor and to its model.
                /// </summary>
                public static bool Show(string text) {
                    bool Busy = true, Result = false;
                    Application.Current.Dispatcher.Invoke(() => {
                        ViewModels.Dialogues.Confirm Dialog = new(Dictionary.AsString(text)) {
                            Owner = Windows.CurrentWindow
						};
                        if (Dialog.DataContext is ConfirmModel Model)
							Model.Text = Dictionary.AsString(text);
						// ShowDialog returns a nullable bool and only true counts as confirmed, so
						// false or null gives false.
						Result = Dialog.ShowDialog() == true;
						Busy = false;
					});
                    while (Busy)
                        System.Threading.Thread.Sleep(100);
                    return Result;
                }
            }
            public static class Error {
                public static void Show(string text) {
                    bool Busy = true;
                    // Same blocking pattern as Inform, with the currently active window as owner.
                    Application.Current.Dispatcher.Invoke(() => {
                        ViewModels.Dialogues.Error Dialog = new() {
                            Owner = Windows.CurrentWindow
						};
                        if (Dialog.DataContext is ErrorModel Model)
							Model.Text = Dictionary.AsString(text);
						Dialog.ShowDialog();
						Busy = false;
					});
                    while (Busy)
                        System.Threading.Thread.Sleep(100);
                }
            }
        }

        public static class CurrentVersion {
			/// <summary>
			/// For example, CURRENT_VERSION 42 gives 1.0.42, APP_VERSION gives Client Vsn: 1.0.42
			/// and IDS_VERSION gives IDS Shipments (1.0.42); until it is set, the number is 0.
			/// </summary>
			public static string VERSION => string.Format("1.0.{0}", CURRENT_VERSION);
			public static string APP_VERSION => "Client Vsn: " + VERSION;
			public static string IDS_VERSION => "IDS Shipments (" + VERSION + ")";
			public static uint CURRENT_VERSION { get; set; }
		}

		public class CurrentUser {
			public static string UserName {
				get => DataContext.MainDataContext.UserName;
				// Stored on the main window model after Utils.Strings.Capitalise, so both
				// accessors need that model to be found.
				set => DataContext.MainDataContext.UserName = global::Utils.Strings.Capitalise(value);
			}
		}

		public static class Security {
			/// <summary>
			/// Alias for Company.CompanyName, so setting it trims the value, and a null value
			/// throws on Trim.
			/// </summary>
			public static string CarrierId {
				get => Company.CompanyName;
				set => Company.CompanyName = value;
			}

			public static bool IsIds;
			public static bool IsNewCarrier;
		}

		public class Modifications {
			/// <summary>
			/// Case-insensitive ordinal comparison, so ids and IDS match.
			/// </summary>
			private static bool IsCompany(string companyName, string compareName) => string.Compare(companyName, compareName, StringComparison.OrdinalIgnoreCase) == 0;
			private static bool IsCompany(string companyName) => IsCompany(companyName, Company.CompanyName);

			/// <summary>
			/// Both flags come from the menu preferences, so the first read can block until they
			/// load.
			/// </summary>
			public static bool IsLanvaria => Menu.Preferences.IsLanvaria;
			public static bool IsPriority { get { return Menu.Preferences.IsPriority; } }
		}

		public class Modules {
			/// <summary>
			/// Also read from the menu preferences, with the same blocking first read.
			/// </summary>
			public static bool HasInventoryModule => Menu.Preferences.HasInventory;
		}

		public static class Uri {
			public static void Execute(string uri) {
				// The trimmed string must parse as an absolute URI or System.Uri throws. The shell
				// then opens AbsoluteUri with its default handler, because UseShellExecute is
				// true.
				System.Uri UriParts = new System.Uri(uri.Trim());
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(UriParts.AbsoluteUri) { UseShellExecute = true });
            }
		}

		public static class Company {
			/// <summary>
			/// CompanyName and CarrierId share this field, and both setters trim the value.
			/// </summary>
			private static string _CompanyName;
			public static string CompanyName {
				get => _CompanyName;
				set => _CompanyName = value.Trim();
			}

			public static string CarrierId {
				get => _CompanyName;
				set => _CompanyName = value.Trim();
			}
		}

		public class Windows {
			public static Action MainWindowColourChange;

			/// <summary>
			/// OfType converts the non-generic window collection. The first active window owns
			/// dialogs, and the main window is used when none is active.
			/// </summary>
			public static Window CurrentWindow => Application.Current.Windows.OfType<Window>().Where(W => W.IsActive).FirstOrDefault() ?? Application.Current.MainWindow;
			public static Window MainWindow => Application.Current.MainWindow;
		}
	}
}
