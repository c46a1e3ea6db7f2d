/*
 * Keeps the rate wizard's service levels and package types as local lists the user edits, and
 * turns each into a one-line display string for the UI. Moving, deleting or adding a service level
 * changes ServiceLevelObjects in memory, rebuilds the ServiceLevels string list on the dispatcher
 * thread and raises the pending-changes flags. SaveServiceLevels later sends every object, plus
 * the ones queued for deletion, to the remote client and reloads. Package types are loaded on a
 * background task into a collection that is returned empty and filled afterwards; duplicate or
 * gapped sort orders are renumbered and sent back as they are found.
 */
using Ids;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ViewModelsBase;
using WindowsUtils;
using static ViewModels.GlobalData.GlobalDataModel;
using Xceed.Wpf.Toolkit;
using AzureRemoteService;
using Utils.Windows;
using XamlViewModel.Wpf;

namespace ViewModels.RateWizard
{
	public partial class RateWizardModel : XamlViewModel.Wpf.ViewModelBase
	{
		// Check to see if a service level name exists already when the user is adding a new one
		public bool DoesServiceLevelNameExist(string name)
		{
			bool bExist = false;
			if (this.ServiceLevelObjects.Count > 0)
			{
				foreach (ServiceLevel sl in this.ServiceLevelObjects)
				{
					// Only the stored name is trimmed, so a name passed in with surrounding spaces
					// never matches; the comparison is also case-sensitive. An empty list gives
					// false.
					if (sl.N.Trim() == name)
					{
						bExist = true;
						break;
					}
				}
			}

			return bExist;
		}

		public void ReloadServiceLevels()
		{
			this.ServiceLevels = this.GetServiceLevels();
		}


		public string HelpUriServiceLevel
		{
			get
			{
				// Read-only: there is no setter, so the default link passed here is the value
				// returned.
				return this.Get(() => this.HelpUriServiceLevel, "https://wiki.example/pages/How+to+use+Rate+Wizard");
			}
		}

		public ObservableCollection<string> ServiceLevelPackageTypes
		{
			get
			{
				// Refilled by GetPackageTypes with the plain description of each package type, in
				// sort order.
				return this.Get(() => this.ServiceLevelPackageTypes, new ObservableCollection<string>());
			}
			set
			{
				this.Set(() => this.ServiceLevelPackageTypes, value);
			}
		}

		public ObservableCollection<string> SelectedServiceLevelPackageTypes
		{
			get
			{
				return this.Get(() => this.SelectedServiceLevelPackageTypes, new ObservableCollection<string>());
			}
			set
			{
				this.Set(() => this.SelectedServiceLevelPackageTypes, value);
			}
		}

		public string SelectedServiceLevelPackageType
		{
			get
			{
				return this.Get(() => this.SelectedServiceLevelPackageType, "");
			}
			set
			{
				this.Set(() => this.SelectedServiceLevelPackageType, value);
			}
		}

		/// <summary>
		/// Swaps rather than shifts: the item at index newSortOrder takes sl's old SortOrder and sl
		/// takes newSortOrder. This relies on each object's list index equalling its SortOrder.
		/// Example: A(0), B(1), C(2), moving C to 0 sets A to 2 and C to 0, and the re-sort below
		/// gives C, B, A.
		/// </summary>
		public void MoveServiceLevelLocally(ServiceLevel sl, int newSortOrder)
		{
			Logging.WriteLogLine("Moving ServiceLevel from " + sl.SortOrder + " to " + newSortOrder);
			this.ServiceLevelObjects[(int)newSortOrder].SortOrder = sl.SortOrder;
			this.ServiceLevelObjects[(int)sl.SortOrder].SortOrder = (ushort)newSortOrder;

			// Rebuilds the list in SortOrder order; if two objects share a SortOrder, only the
			// first is kept and the later one is logged and left out of the new list.
			SortedDictionary<int, ServiceLevel> sd = new SortedDictionary<int, ServiceLevel>();
			foreach (ServiceLevel s in this.ServiceLevelObjects)
			{
				if (!sd.ContainsKey(s.SortOrder))
					sd.Add(s.SortOrder, s);
				else Logging.WriteLogLine("ERROR sd already contains sortOrder: " + s.SortOrder);
			}
			var newList = new List<ServiceLevel>();
			foreach (var key in sd.Keys)
				newList.Add(sd[key]);

			this.ServiceLevelObjects.Clear();
			this.ServiceLevelObjects.AddRange(newList);

			var SlNames = new List<string>();
			foreach (ServiceLevel g in this.ServiceLevelObjects)
			{
				string sName = FormatServiceLevelDetailed(g);
				SlNames.Add(sName);
			}

			// The string collection is filled inside Dispatcher.Invoke so it is built on the UI
			// thread before being assigned to the bound ServiceLevels property.
			ObservableCollection<string> ServiceLevels = new ObservableCollection<string>();
			XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(new Action(() =>
			{
				foreach (string name in SlNames)
				{
					ServiceLevels.Add(name);
				}
			}));
			this.ServiceLevels = ServiceLevels;

			// Marks service levels as changed so the wizard knows a save is still needed.
			this.ArePendingServiceLevels = true;
			SetArePendingChanges(true);
		}



		public void DeleteServiceLevelLocally(ServiceLevel sl)
		{
			if (sl != null)
			{
				// The match below uses NewName against each object's N. Objects with that name are
				// dropped from the list, and the argument itself (not the matched object) is
				// queued with OldName set to the name and NewName emptied.
				string name = sl.NewName;

				Logging.WriteLogLine("Deleting Service Level: " + name);
				var newList = new List<ServiceLevel>();
				foreach (ServiceLevel c in this.ServiceLevelObjects)
				{
					if (c.N == name)
					{
						sl.OldName = name;
						sl.NewName = string.Empty;
						this.ServiceLevelObjectsToDelete.Add(sl);
					}
					else
					{
						newList.Add(c);
					}
				}

				// Conduct sanity check on the sortorders to see if we have any gaps and hopefully fix the right ones
				SortedDictionary<int, ServiceLevel> sd = new SortedDictionary<int, ServiceLevel>();
				// Renumbers the survivors as 0..Count-1 to close the gap left by the removal;
				// SaveServiceLevels sends them to the remote service when the user clicks Save.
				for (int i = 0; i < newList.Count; i++)
				{
					ServiceLevel s = newList[i];
					if (s.SortOrder != i)
					{
						s.SortOrder = (ushort)i;
					}
					// Keys here are the loop index, so they are unique and already consecutive;
					// the dictionary only re-reads them in order.
					sd.Add(i, s);
				}

				newList.Clear();
				foreach (var key in sd.Keys)
					newList.Add(sd[key]);


				this.ServiceLevelObjects.Clear();
				this.ServiceLevelObjects.AddRange(newList);

				var SlNames = new List<string>();
				foreach (ServiceLevel g in this.ServiceLevelObjects)
				{
					string sName = FormatServiceLevelDetailed(g);
					SlNames.Add(sName);
				}

				// Same dispatcher rebuild as MoveServiceLevelLocally so the bound list matches the
				// renumbered objects.
				ObservableCollection<string> ServiceLevels = new ObservableCollection<string>();
				XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(new Action(() =>
				{
					foreach (string n in SlNames)
					{
						ServiceLevels.Add(n);
					}
				}));
				this.ServiceLevels = ServiceLevels;

				this.ArePendingServiceLevels = true;
				SetArePendingChanges(true);
			}
		}

		public void SaveServiceLevels()
		{
			Logging.WriteLogLine("Saving Service Levels");
			// Task.WaitAll blocks the caller until every request and the reload have finished, so
			// on return the lists are refreshed or an error has been logged.
			Task.WaitAll(
				Task.Run(async () =>
				{

					try
					{
						// Sends every current object, whether changed or not, through the
						// add/update request.
						foreach (ServiceLevel Sl in this.ServiceLevelObjects)
						{
							Logging.WriteLogLine("Saving NewName: " + Sl.NewName + ", OldName: " + Sl.OldName);
							await Azure.Client.RequestAddUpdateServiceLevel(Sl);
						}

						// Queued deletions go through the same add/update request, carrying the
						// emptied NewName and the OldName set in DeleteServiceLevelLocally.
						foreach (ServiceLevel Sl in this.ServiceLevelObjectsToDelete)
						{
							Logging.WriteLogLine("Deleting NewName: " + Sl.NewName + ", OldName: " + Sl.OldName);
							await Azure.Client.RequestAddUpdateServiceLevel(Sl);
						}

						// The queue is cleared only after all requests succeed; if one throws, the
						// queue and the pending flag stay as they were.
						this.ServiceLevelObjectsToDelete = new List<ServiceLevel>();
						System.Threading.Thread.Sleep(100);

						// Refreshes the shared global data first so the following GetServiceLevels
						// builds its strings from the reloaded levels.
						await GlobalDataModel.GetServiceLevels();
						ObservableCollection<string> Sls = GetServiceLevels();
						this.ServiceLevels = Sls;

						this.ArePendingServiceLevels = false;
						// Recomputes the overall pending flag from ArePendingChangesBool instead
						// of forcing false, so pending package type changes stay flagged.
						SetArePendingChanges(this.ArePendingChangesBool);
					}
					catch (Exception E)
					{
						Logging.WriteLogLine("Exception thrown: " + E);
						// The error box is queued on the dispatcher because this code runs on a
						// worker thread.
						Dispatcher.BeginInvoke(new Action(() =>
						{
							Xceed.Wpf.Toolkit.MessageBox.Show("Error Saving Service Levels:\n" + E, "Error", MessageBoxButton.OK);
						}));
					}
				})
			);
		}

		/// <summary>
		/// Builds a string like "&lt;Service&gt; [Express, &lt;DelHrs&gt; 02:00:00,
		/// &lt;StartTime&gt; 08:00:00, &lt;EndTime&gt; 17:00:00, &lt;Mon&gt;,&lt;Tue&gt;]
		/// (SortOrder 3)". The text in angle brackets comes from application resources.
		/// </summary>
		string FormatServiceLevelDetailed(ServiceLevel sl)
		{
			string serviceText = (string)Application.Current.TryFindResource("RateWizardTabServiceLevelDescriptionService");

			string deliveryHours = sl.DeliveryHours.ToString();
			string startTime = sl.StartTime.ToString();
			string endTime = sl.EndTime.ToString();

			// A time whose text contains 23:59:59.9990000 is shown as 00:00:00; the check is on
			// the formatted text, not the value.
			if (deliveryHours.Contains("23:59:59.9990000"))
				deliveryHours = "00:00:00";
			if (startTime.Contains("23:59:59.9990000"))
				startTime = "00:00:00";
			if (endTime.Contains("23:59:59.9990000"))
				endTime = "00:00:00";

			deliveryHours = (string)Application.Current.TryFindResource("RateWizardTabServiceLevelDescriptionDelHrs") + " " + deliveryHours;
			startTime = (string)Application.Current.TryFindResource("RateWizardTabServiceLevelDescriptionStartTime") + " " + startTime;
			endTime = (string)Application.Current.TryFindResource("RateWizardTabServiceLevelDescriptionEndTime") + " " + endTime;


			string days = string.Empty;
			// All seven days collapse into the single every-day label; otherwise the chosen day
			// labels are joined by commas.
			if (sl.Sunday && sl.Monday && sl.Tuesday && sl.Wednesday && sl.Thursday && sl.Friday && sl.Saturday)
				days += (string)Application.Current.TryFindResource("RateWizardTabServiceLevelDescriptionEveryDay");
			else
			{
				if (sl.Sunday)
					days += (string)Application.Current.TryFindResource("RateWizardTabServiceLevelSun") + ",";
				if (sl.Monday)
					days += (string)Application.Current.TryFindResource("RateWizardTabServiceLevelMon") + ",";
				if (sl.Tuesday)
					days += (string)Application.Current.TryFindResource("RateWizardTabServiceLevelTue") + ",";
				if (sl.Wednesday)
					days += (string)Application.Current.TryFindResource("RateWizardTabServiceLevelWed") + ",";
				if (sl.Thursday)
					days += (string)Application.Current.TryFindResource("RateWizardTabServiceLevelThu") + ",";
				if (sl.Friday)
					days += (string)Application.Current.TryFindResource("RateWizardTabServiceLevelFri") + ",";
				if (sl.Saturday)
					days += (string)Application.Current.TryFindResource("RateWizardTabServiceLevelSat") + ",";

				// Removes the trailing comma; with no days selected the days part stays empty.
				if (days.Length > 0)
					days = days.Substring(0, days.Length - 1);
			}

			string sName = serviceText + " [" + sl.N.Trim() + ", " + deliveryHours + ", " + startTime + ", " + endTime + ", " + days + "] (SortOrder " + sl.SortOrder + ")";

			return sName;
		}

		void UpdateLocalServiceLevels(ServiceLevel sl)
		{
			// Looks up the existing entry by the argument's NewName, compared to each stored N,
			// and replaces it at the same index, so its place and SortOrder in the list are kept.
			var name = sl.NewName;
			Logging.WriteLogLine("Updating " + name);

			var found = false;
			for (int i = 0; i < this.ServiceLevelObjects.Count; i++)
			{
				var sll = this.ServiceLevelObjects[i];
				if (sll.N == name)
				{
					found = true;
					this.ServiceLevelObjects[i] = sl;
					break;
				}
			}

			// A level with no match is appended as new: OldName is cleared and NewName is set from
			// N.
			if (!found)
			{
				sl.OldName = string.Empty;
				sl.NewName = sl.N;
				this.ServiceLevelObjects.Add(sl);
			}

			var SlNames = new List<string>();
			foreach (ServiceLevel g in this.ServiceLevelObjects)
			{
				string sName = FormatServiceLevelDetailed(g);
				SlNames.Add(sName);
			}

			ObservableCollection<string> ServiceLevels = new ObservableCollection<string>();
			XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(new Action(() =>
			{
				foreach (string n in SlNames)
				{
					ServiceLevels.Add(n);
				}
			}));
			this.ServiceLevels = ServiceLevels;

			this.ArePendingServiceLevels = true;
			SetArePendingChanges(true);
		}

		/// <summary>
		/// Always returns true; all the work is done in UpdateLocalServiceLevels, which already
		/// sets the same pending flags.
		/// </summary>
		public bool AddUpdateServiceLevel(ServiceLevel sl)
		{
			bool rv = true;

			Logging.WriteLogLine("Adding/Updating Service Level: " + sl.N);
			UpdateLocalServiceLevels(sl);

			this.ArePendingServiceLevels = true;
			SetArePendingChanges(true);

			return rv;
		}

		public void Execute_ShowHelpServiceLevel()
		{
			Logging.WriteLogLine("Opening " + this.HelpUriServiceLevel);
			// The Uri constructor throws if the help link is not a valid absolute URI; the link is
			// then opened through Process.Start.
			Uri uri = new Uri(this.HelpUriServiceLevel);
			Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
		}
		#region Package Types


		public ObservableCollection<string> PackageTypes
		{
			get
			{
				// The default comes from GetPackageTypes, which returns its collection at once and
				// fills it later from a background task, so bound views see the items arrive after
				// the first read.
				return this.Get(() => this.PackageTypes, GetPackageTypes);
			}
			set
			{
				this.Set(() => this.PackageTypes, value);
			}
		}

		public ObservableCollection<string> PackageTypeNames
		{
			get
			{
				return this.Get(() => this.PackageTypeNames, new ObservableCollection<string>());
			}
			set
			{
				this.Set(() => this.PackageTypeNames, value);
			}
		}

		ObservableCollection<string> GetPackageTypes()
		{
			ObservableCollection<string> PackageTypes = new ObservableCollection<string>();

			Task.Run(() =>
			{
				try
				{
					Logging.WriteLogLine("Getting package types...");

					List<PackageType> Pts = null;
					// In design mode Pts stays null and everything below is skipped, leaving the
					// collection empty.
					if (!IsInDesignMode)
					{
						Pts = GlobalDataModel.PackageTypeObjects;

						XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(new Action(() =>
						{
							// UI work only runs when a view is attached: it refills the name list,
							// selects the first combo item and sets the selected and previous
							// matrix package type to the first name, or an empty string if there
							// are none.
							if (this.View != null)
							{
								this.PackageTypeNames.Clear();

								foreach (PackageType pt in Pts)
								{
									this.PackageTypeNames.Add(pt.Description);

								}

								this.View.CbPackageTypes.SelectedIndex = 0;
								this.PreviousPackageTypeForMatrix = this.SelectedPackageTypeForMatrix = this.PackageTypeNames.Count > 0 ? this.PackageTypeNames[0] : "";

								this.View.PopulateSurchargePackageTypeList();
							}
						}));
					}

					if (Pts != null)
					{
						SortedDictionary<int, PackageType> Sd = new SortedDictionary<int, PackageType>();
						List<PackageType> dups = new List<PackageType>();

						// An empty local list is built from the loaded data, keeping the first
						// object for each SortOrder and setting the later ones aside as
						// duplicates.
						if (this.PackageTypeObjects.Count == 0)
						{
							this.PackageTypeObjects = new List<PackageType>();
							foreach (PackageType p in Pts)
							{
								Logging.WriteLogLine("Loading PackageType: " + p.Description + ", sortOrder: " + p.SortOrder);
								if (Sd.ContainsKey(p.SortOrder))
								{
									dups.Add(p);
								}
								else
								{
									Sd.Add(p.SortOrder, p);
									this.PackageTypeObjects.Add(p);
								}
							}

							if (dups.Count > 0)
							{
								// Each duplicate gets SortOrder equal to the current count and is
								// sent to the server without awaiting. Example: orders 0, 1, 1
								// give the duplicate 2. If that number is already taken, as with
								// 0, 2, 2, the request is still sent but the object is not added
								// locally.
								foreach (var p in dups)
								{
									Logging.WriteLogLine("SortOrder already exists - changing it to " + Sd.Count);
									p.SortOrder = (ushort)Sd.Count;
									Azure.Client.RequestAddUpdatePackageType(p);
									if (!Sd.ContainsKey(p.SortOrder))
									{
										Sd.Add(p.SortOrder, p);
										this.PackageTypeObjects.Add(p);
									}
								}
							}
						}
						else
						{
							// With a list already loaded, the dictionary is built from it instead,
							// skipping nulls and later objects that repeat a SortOrder.
							foreach (PackageType p in this.PackageTypeObjects)
							{
								if (p != null && !Sd.ContainsKey(p.SortOrder))
									Sd.Add(p.SortOrder, p);
							}
						}

						List<int> notExist = new List<int>();
						// A gap shows as a missing key below the count. Example: keys 0, 2, 3 have
						// count 3 and no key 1, so all three are renumbered 0, 1, 2 in key order
						// and each is sent without awaiting.
						for (int i = 0; i < Sd.Count; i++)
						{
							if (!Sd.ContainsKey(i))
							{
								Logging.WriteLogLine("ERROR there isn't a package type with a sortorder of " + i);
								notExist.Add(i);
							}
						}
						if (notExist.Count > 0)
						{
							var newList = new List<PackageType>();
							foreach (var key in Sd.Keys)
							{
								newList.Add(Sd[key]);
							}

							for (int i = 0; i < newList.Count; i++)
							{
								var n = newList[i];
								n.SortOrder = (ushort)i;
								Azure.Client.RequestAddUpdatePackageType(n);
							}
						}

						// The display loop still walks the old keys, but FormatPackageTypeDetailed
						// reads each object's SortOrder, so the strings show the renumbered
						// values.
						XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(new Action(() =>
						{
							ServiceLevelPackageTypes.Clear();

							foreach (var sort in Sd.Keys)
							{
								string sPackageType = FormatPackageTypeDetailed(Sd[sort]);
								PackageTypes.Add(sPackageType);
								ServiceLevelPackageTypes.Add(Sd[sort].Description);
							}
						}));
					}
				}
				catch (Exception E)
				{
					Logging.WriteLogLine("Exception thrown: " + E);
					// The error box here is shown directly from the worker task, without the
					// dispatcher.
					Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Package Types\n" + E, "Error", MessageBoxButton.OK);
				}
			});
			return PackageTypes;
		}

		/// <summary>
		/// Same steps as GetPackageTypes, except the list is fetched from the remote client,
		/// blocking the worker task on .Result, instead of being read from the global data.
		/// </summary>
		ObservableCollection<string> GetPackageTypes_V1()
		{
			ObservableCollection<string> PackageTypes = new ObservableCollection<string>();

			Task.Run(() =>
			{
				try
				{
					Logging.WriteLogLine("Getting package types...");

					PackageTypeList Pts = null;
					if (!IsInDesignMode)
					{
						Pts = Azure.Client.RequestGetPackageTypes().Result;

						XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(new Action(() =>
						{
							if (this.View != null)
							{
								this.PackageTypeNames.Clear();

								foreach (PackageType pt in Pts)
								{
									this.PackageTypeNames.Add(pt.Description);

								}

								this.View.CbPackageTypes.SelectedIndex = 0;
								this.PreviousPackageTypeForMatrix = this.SelectedPackageTypeForMatrix = this.PackageTypeNames.Count > 0 ? this.PackageTypeNames[0] : "";

								this.View.PopulateSurchargePackageTypeList();
							}
						}));
					}

					if (Pts != null)
					{
						SortedDictionary<int, PackageType> Sd = new SortedDictionary<int, PackageType>();
						List<PackageType> dups = new List<PackageType>();

						if (this.PackageTypeObjects.Count == 0)
						{
							this.PackageTypeObjects = new List<PackageType>();
							foreach (PackageType p in Pts)
							{
								Logging.WriteLogLine("Loading PackageType: " + p.Description + ", sortOrder: " + p.SortOrder);
								if (Sd.ContainsKey(p.SortOrder))
								{
									dups.Add(p);
								}
								else
								{
									Sd.Add(p.SortOrder, p);
									this.PackageTypeObjects.Add(p);
								}
							}

							if (dups.Count > 0)
							{
								foreach (var p in dups)
								{
									Logging.WriteLogLine("SortOrder already exists - changing it to " + Sd.Count);
									p.SortOrder = (ushort)Sd.Count;
									Azure.Client.RequestAddUpdatePackageType(p);
									if (!Sd.ContainsKey(p.SortOrder))
									{
										Sd.Add(p.SortOrder, p);
										this.PackageTypeObjects.Add(p);
									}
								}
							}
						}
						else
						{
							foreach (PackageType p in this.PackageTypeObjects)
							{
								if (p != null && !Sd.ContainsKey(p.SortOrder))
									Sd.Add(p.SortOrder, p);
							}
						}

						List<int> notExist = new List<int>();
						for (int i = 0; i < Sd.Count; i++)
						{
							if (!Sd.ContainsKey(i))
							{
								Logging.WriteLogLine("ERROR there isn't a package type with a sortorder of " + i);
								notExist.Add(i);
							}
						}
						if (notExist.Count > 0)
						{
							var newList = new List<PackageType>();
							foreach (var key in Sd.Keys)
							{
								newList.Add(Sd[key]);
							}

							for (int i = 0; i < newList.Count; i++)
							{
								var n = newList[i];
								n.SortOrder = (ushort)i;
								Azure.Client.RequestAddUpdatePackageType(n);
							}
						}

						XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(new Action(() =>
						{
							ServiceLevelPackageTypes.Clear();

							foreach (var sort in Sd.Keys)
							{
								string sPackageType = FormatPackageTypeDetailed(Sd[sort]);
								PackageTypes.Add(sPackageType);
								ServiceLevelPackageTypes.Add(Sd[sort].Description);
							}
						}));
					}
				}
				catch (Exception E)
				{
					Logging.WriteLogLine("Exception thrown: " + E);
					Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Package Types\n" + E, "Error", MessageBoxButton.OK);
				}
			});
			return PackageTypes;
		}

		public string SelectedPackageTypeName
		{
			get
			{
				return this.Get(() => this.SelectedPackageTypeName, "");
			}
			set
			{
				this.Set(() => this.SelectedPackageTypeName, value);
			}
		}

		public bool SelectedPackageTypeHide
		{
			get
			{
				return this.Get(() => this.SelectedPackageTypeHide, false);
			}
			set
			{
				this.Set(() => this.SelectedPackageTypeHide, value);
			}
		}

		/// <summary>
		/// Builds a string like "Box [&lt;Hide label&gt;: True] (SortOrder 2)", showing the
		/// HideOnTripEntry value after the resource label.
		/// </summary>
		string FormatPackageTypeDetailed(PackageType pt)
		{
			string HideOnTrip = (string)Application.Current.TryFindResource("RateWizardTabPackageTypeDescriptionHide") + ": " + pt.HideOnTripEntry;

			string sPackageType = pt.Description.Trim() + " [" + HideOnTrip + "] (SortOrder " + pt.SortOrder + ")";

			return sPackageType;
		}

		public PackageType CurrentlyEditedPackageType
		{
			get
			{
				// The default is a new empty object, so reading the property before anything is
				// set returns an instance rather than null.
				return this.Get(() => this.CurrentlyEditedPackageType, new PackageType());
			}
			set
			{
				this.Set(() => this.CurrentlyEditedPackageType, value);
			}
		}

		public ServiceLevel CurrentlyEditedServiceLevel
		{
			get
			{
				return this.Get(() => this.CurrentlyEditedServiceLevel, new ServiceLevel());
			}
			set
			{
				this.Set(() => this.CurrentlyEditedServiceLevel, value);
			}
		}

		public bool IsEditingPackageType
		{
			get
			{
				return this.Get(() => this.IsEditingPackageType, false);
			}
			set
			{
				this.Set(() => this.IsEditingPackageType, value);
			}
		}

		[AViewModelBase.DependsUpon("IsEditingPackageType")]
		public bool IsPackageTypeTextBoxReadOnly
		{
			get
			{
				// The default is the inverse of IsEditingPackageType, so the text box is read-only
				// unless a package type is being edited.
				return this.Get(() => this.IsPackageTypeTextBoxReadOnly, !IsEditingPackageType);
			}

			set
			{
				this.Set(() => this.IsPackageTypeTextBoxReadOnly, value);
			}
		}

		// Check to see if a package type name exists already when the user is adding a new one
		public bool DoesPackageTypeNameExist(string name)
		{
			bool bExist = false;
			if (this.PackageTypeObjects.Count > 0)
			{
				foreach (PackageType pt in this.PackageTypeObjects)
				{
					// As with service levels, only the stored description is trimmed and the
					// comparison is case-sensitive; an empty list gives false.
					if (pt.Description.Trim() == name)
					{
						bExist = true;
						break;
					}
				}
			}

			return bExist;
		}

		public string HelpUriPackageType
		{
			get
			{
				// Read-only with the same default link as HelpUriServiceLevel.
				return this.Get(() => this.HelpUriPackageType, "https://wiki.example/pages/How+to+use+Rate+Wizard");
			}
		}
		#endregion
	}
}
