/*
 * Code-behind for a WPF page that shows drivers and their trips on a map rendered in an embedded
 * WebView2 control, passing user actions on to a MapBrowserModel taken from the page's
 * DataContext. OnInitialized loads the model's data, gives the model a reference to the page,
 * starts the live update if it is not running and then loads the map HTML. Most handlers read the
 * shared Model field and do nothing while it is null. Map changes reach the browser in two ways:
 * script strings run through CoreWebView2.ExecuteScriptAsync, and MapHelper calls that are handed
 * webView. Driver check boxes are matched to drivers either by a sibling TextBlock's text or by
 * the CheckBox's DataContext.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using AzureRemoteService;
using Microsoft.Win32;
using MapHelper = Utils.MapHelper;
using ViewModels.Trips.Boards.Common;
using Utils;
using static Utils.Strings;
using static Utils.Widgets;
using static Utils.Windows.Logging;
using MenuItem = System.Windows.Controls.MenuItem;
using Protocol.Data;
using System.Timers;
using System.Diagnostics;
using ViewModels.Trips;
using System.Threading;
using Microsoft.Web.WebView2.Core;
using System.Text.RegularExpressions;

namespace ViewModels.MapBrowser
{
	/// <summary>
	/// Interaction logic for MapBrowser.xaml
	/// </summary>
	public partial class MapBrowser : Page, IDisposable
	{
		// Model
		private MapBrowserModel? Model;

		/// <summary>
		/// Because this override is async void, base initialization returns before the awaits
		/// finish. Model stays null until the assignment below, which is why every handler checks
		/// it. The model's key, drivers and service levels are loaded before SetView and the live
		/// update start, and the map HTML is loaded only after all of them.
		/// </summary>
		protected override async void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
            // A DataContext of another type makes the cast throw InvalidCastException. A null
            // DataContext casts to null, and the first await on M then throws
            // NullReferenceException.
            MapBrowserModel M = Model = (MapBrowserModel)DataContext;
			await M.GetBingMapApiKey();
            await M.LoadDrivers();
            await M.GetServiceLevels();
            M.SetView(this);
            // The running check keeps a second live update from being started when the model
            // already has one going.
            if (!M.IsUpdateLiveMapRunning()) M.StartUpdateLiveMap();
            M.CurrentMapLabelView = FindStringResource("DriversMapLabelCurrentMapViewLiveNoAccelerator");
			await LoadMap();
            M.SwitchToLiveLines();
			dtpFromDateTime.ShowDropDownButton = true;
			// LoadMap hides webView while it navigates and shows it again, and it is made visible
			// here as well after the live lines are switched on.
			webView.Visibility = Visibility.Visible;
			webView.InvalidateVisual();
        }

		/// <summary>
		/// The cursor is reset before and outside the try, so it is cleared even when stopping the
		/// live update throws. Any exception from logging or StopUpdateLiveMap is swallowed. When
		/// Model is null, nothing is logged or stopped.
		/// </summary>
		public void Dispose()
		{
			// Reset the wait cursor because I've seen it reported that although the Map browser unloads,
			// the wait cursor often remains.
			Mouse.OverrideCursor = null;
			try
			{
				if(Model != null)
				{
					WriteLogLine("Disposing");
					Model.StopUpdateLiveMap();
				}
			}
			catch
			{
			}
		}

        #region Reusable parts

        /*
		* These parts are generic in that they will probably be reusable in other code behind files.
		*/

        /// <summary>
        /// Sets the mouse cursor to the wait cursor - could be loading a URL, 
        /// Executing an ingen rapport.
        /// </summary>
        public void SetWaitCursor()
        {
            // Mouse.OverrideCursor applies to the whole application until it is set back to null
            // by ClearWaitCursor or Dispose.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        /// <summary>
        /// Clears the override to the wait cursor.
        /// </summary>
        public void ClearWaitCursor()
        {
            Mouse.OverrideCursor = null;
        }

		/// <summary>
		/// Searches vicinity of a Dependency Object for other visuals of a certain type.
		/// This is how you can find controls in a XAML object.
		/// Credits: //https://msdn.microsoft.com/en-gb/library/bb613579.aspx
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="depObj"></param>
		/// <returns></returns>
		public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
		{
			// Walks the tree depth first and lazily: each child is yielded before its own
			// descendants, and the walk only advances as the caller enumerates. A null root yields
			// nothing.
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					// A match is still descended into, so a T nested inside another T is returned
					// too. For example, a StackPanel holding a StackPanel yields both panels.
					if (child != null && child is T) yield return (T)child;

					foreach (T childOfChild in FindVisualChildren<T>(child)) yield return childOfChild;
				}
			}
		}
        #endregion			/* Reusables */


        #region Application Section

        /*
		* Application specific
		*/
        public async Task LoadMap()
		{
			// With null environment and options the control uses its defaults. This must complete
			// before NavigateToString and before CoreWebView2 is used below or in any script call.
			await webView.EnsureCoreWebView2Async(null, null);
            MapBrowserModel? M = Model;
            if (M != null)
            {
				webView.Visibility = Visibility.Hidden;
				string Html = M.GetMapHtml();
                // NavigateToString starts a navigation and returns without waiting for it to
                // finish. The blank document is sent first and the map HTML after it.
                webView.NavigateToString("<html><head></head><body></body></html>");
				webView.NavigateToString(Html);
				if(webView.IsLoaded)
				{
					WriteLogLine("webView isn't finished loading - sleeping for 1 second");
					Thread.Sleep(1000);
				}
				webView.Visibility = Visibility.Visible;
				webView.InvalidateVisual();
            }
			// Enabling web messages lets the page's posted messages reach
			// WebView_WebMessageReceived. This line runs even when Model is null and no map HTML
			// was loaded.
			webView.CoreWebView2.Settings.IsWebMessageEnabled= true;
		}

        /// <summary>
        /// Looks up a string resource by name.
        /// </summary>
        public static string FindStringResource(string name)
        {
                // TryFindResource returns null when no resource has the key, and the cast passes
                // that null on, so callers that call Replace on the result would throw. A resource
                // that is not a string makes the cast throw InvalidCastException.
                return (string)Application.Current.TryFindResource(name);
		}

		/// <summary>
		/// Reads three PNG files from fixed local paths, base64-encodes each and writes the
		/// encoding to the log. Only the truck encoding is returned. ReadAllBytes throws if any of
		/// the files is missing.
		/// </summary>
		public string LoadIcons()
		{
            // TRUCK
            byte[] imageArray = System.IO.File.ReadAllBytes(@"c:\tmp\trucknew1.png");
            string base64Truck = Convert.ToBase64String(imageArray);
            WriteLogLine("DEBUG base64truck: " + base64Truck);

            // PU
            imageArray = System.IO.File.ReadAllBytes(@"c:\tmp\TripPinPUnew1.png");
            string base64PU = Convert.ToBase64String(imageArray);
            WriteLogLine("DEBUG base64PU: " + base64PU);

            // DEL
            imageArray = System.IO.File.ReadAllBytes(@"c:\tmp\TripPinDelnew1.png");
            string base64Del = Convert.ToBase64String(imageArray);
            WriteLogLine("DEBUG base64Del: " + base64Del);
            return base64Truck;
        }

        /// <summary>
        /// As async void, this cannot be awaited and its exceptions do not reach the caller.
        /// CoreWebView2 must already exist, which LoadMap guarantees. The script calls a function
        /// the loaded map page has to define.
        /// </summary>
        public async void CentreMapOnPoint(GpsPoint point)
		{
			// The coordinates use the invariant culture, so a locale with a decimal comma still
			// prints 51.5 as "51.5" and the script gets exactly two arguments.
			string Script = "CentreMapOnPoint(" + point.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + ");";
            await webView.CoreWebView2.ExecuteScriptAsync(Script);
       }
        #endregion			/* Application Section */
        #region Web Browser Events

        #region Control Events

        public MapBrowser()
        {
            // InitializeComponent creates the named controls, such as webView, lbDrivers and
            // lbSelectedDrivers, that every handler here reads.
            InitializeComponent();
        }

        private void BtnOpenHelp_Click(object sender, RoutedEventArgs e)
        {
			MapBrowserModel? M = Model;
			if (M != null)
			{
                WriteLogLine("Opening " + M.HelpUri);
                // A relative or malformed HelpUri makes the Uri constructor throw
                // UriFormatException, and this handler does not catch it.
                System.Uri helpUri = new System.Uri(M.HelpUri);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(helpUri.AbsoluteUri));
            }
        }

		/// <summary>
		/// The driver is identified by the first TextBlock among the CheckBox's siblings in its
		/// parent StackPanel, and that text is used as the display name. If the parent is not a
		/// StackPanel or has no TextBlock, nothing is added.
		/// </summary>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			CheckBox? CB = sender as CheckBox;
			MapBrowserModel? M = Model;
			if(CB !=null && M != null)
			{
				// The CheckBox's parent is the StackPanel.
				StackPanel? sp = CB.Parent as StackPanel;
				if(sp != null)
				{
					foreach(var item in sp.Children)
					{
						TextBlock? textBlock = item as TextBlock;
						if(textBlock!=null)
						{
							// Build DriversBoard.SelectedDrivers
							WriteLogLine("Driver checked: " + textBlock.Text);
							M.AddSelectedDriver(textBlock.Text, true);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// The sibling TextBlock's text is looked up in AllDrivers by DisplayName, so when names
		/// repeat only the first match is used. That driver and the entry in Drivers with the same
		/// StaffId, which may be a separate object, both get HasTrips cleared and are removed from
		/// SelectedDrivers. The map is then cleaned up according to the active view.
		/// </summary>
		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			CheckBox? CB = sender as CheckBox;
			MapBrowserModel? M = Model;
			if (CB != null && M != null)
			{
				// The CheckBox's parent is the StackPanel.
				StackPanel? SP = CB.Parent as StackPanel;
				if (SP != null)
				{
					foreach (var item in SP.Children)
					{
						TextBlock? TB = item as TextBlock;
						if (TB != null)
						{
							// Build DriversBoard.SelectedDrivers
                            WriteLogLine("Driver unchecked: " + TB.Text);
                            var Found = M.AllDrivers.Where(D => D.DisplayName == TB.Text).FirstOrDefault();
							string? StaffId = Found?.StaffId;
							if (StaffId != null)
							{
								// Found! cannot be null here, because a non-null StaffId was read
								// from Found.
								var Driver = M.Drivers.Where(D => D.StaffId == Found!.StaffId).FirstOrDefault();
								if(Driver!=null)
								{
									Driver.HasTrips = false;
									M.SelectedDrivers.Remove(Driver);
								}
								Found!.HasTrips = false;
								M.SelectedDrivers.Remove(Found);
								// Remove driver from map
								if (M.ActiveMapView == ActiveMapViews.Live)
								{
									// Remove trips before driver - so we have the info needed to erase them
									M.TripsByDriverLive.TryGetValue(Found.StaffId, out List<Trip>? L);
									if (L != null)
									{
                                        // The three lists are built from L in the same order, so
                                        // index i of each refers to the same trip. A driver with 2
                                        // trips gives three lists of 2 entries each.
                                        List<string> tripIds = L.Select(T => T.TripId).ToList();
                                        List<string> puCompanyNames = L.Select(T => T.PickupCompanyName).ToList();
                                        List<string> delCompanyNames = L.Select(T => T.DeliveryCompanyName).ToList();
                                        MapHelper.RemoveTripsForDriver(tripIds, puCompanyNames, delCompanyNames, webView);
                                    }
                                    MapHelper.RemoveAllTrips(webView);
 									MapHelper.RemoveEverything(webView);
									M.UpdateLiveMap_Tick(null, null);
								}
								else if (M.ActiveMapView == ActiveMapViews.History)
								{
									// In the history view RemoveDriver always runs. The full clear
									// and MapSelectedDriversHistory only run when the driver has
									// an entry in TripsByDriverHistory.
									MapHelper.RemoveDriver(Found.StaffId, webView);

									// Remove trips before driver - so we have the info needed to erase them
									List<Trip>? L = null;
									if (M.TripsByDriverHistory.ContainsKey(Found.StaffId)) L = M.TripsByDriverHistory[Found.StaffId];
									if (L != null)
									{
                                        List<string> tripIds = L.Select(T => T.TripId).ToList();
                                        List<string> puCompanyNames = L.Select(T => T.PickupCompanyName).ToList();
                                        List<string> delCompanyNames = L.Select(T => T.DeliveryCompanyName).ToList();
                                        MapHelper.RemoveTripsForDriver(tripIds, puCompanyNames, delCompanyNames, webView);
										MapHelper.RemoveEverything(webView);
										MapHelper.RemoveAllDrivers(webView);
										MapHelper.RemoveAllLines(webView);
										MapHelper.RemoveAllTrips(webView);
										M.MapSelectedDriversHistory();
									}
                                }
                            }
							break;
						}
					}
				}
			}
		}

        /// <summary>
        /// Unchecks the first CheckBox child of every StackPanel under lbDrivers, nested panels
        /// included. Unchecked events are raised only for boxes that were checked before.
        /// </summary>
        public void UncheckAllDrivers()
		{
			foreach (StackPanel s in FindVisualChildren<StackPanel>(lbDrivers))
			{
				foreach(var item in s.Children)
				{
					CheckBox? CB = item as CheckBox;
					if(CB!=null)
					{
						CB.IsChecked = false;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each CheckBox seen is remembered, and it is checked when a later TextBlock sibling in
		/// the same panel has the given text. Order matters: [CheckBox, TextBlock "A"] with "A"
		/// checks the box, but [TextBlock "A", CheckBox] does not. The break only leaves the
		/// current panel, so every panel whose text matches is checked. A blank name does nothing.
		/// </summary>
		public void CheckDriver(string displayName)
		{
			MapBrowserModel? M = Model;
			if(M != null)
			{
				if (displayName.IsNotNullOrWhiteSpace())
				{
                    foreach (StackPanel s in this.FindVisualChildren<StackPanel>(lbDrivers))
                    {
                        CheckBox? CB = null;
                        foreach (var item in s.Children)
                        {
                            CheckBox? childCheckBox = item as CheckBox;
                            if (childCheckBox != null)
                            {
                                CB = childCheckBox;
                            }
                            else
                            {
                                TextBlock? childTextBlock = item as TextBlock;
                                if (childTextBlock != null)
                                {
                                    if (childTextBlock.Text == displayName)
                                    {
                                        if (CB != null)
                                        {
                                            CB.IsChecked = true;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
			}
		}
		#endregion			/* Control Events */

		#region History Events

		/// <summary>
		/// A cleared picker (null Value) leaves the model's date unchanged; otherwise the boxed
		/// value is unboxed to DateTime.
		/// </summary>
		private void DtpFromDateTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
			MapBrowserModel? M = Model;
			if (M != null && dtpFromDateTime.Value != null)
				M.FromDateTime = (DateTime)dtpFromDateTime.Value;
        }


        private void DtpToDateTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
			MapBrowserModel? M = Model;
			if (M != null && dtpToDateTime.Value != null)
				M.ToDateTime = (DateTime)dtpToDateTime.Value;
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
			MapBrowserModel? M = Model;
			if (M != null)
			{
				// HasSearchRun is set before the search runs.
				M.HasSearchRun = true;
				M.Execute_SearchHistory();
			}
        }

        /// <summary>
        /// Switches tcDrivers to its second tab (index 1). The selected group name is only written
        /// to the log in this handler.
        /// </summary>
        private void BtnLoadDriversGroup_Click(object sender, RoutedEventArgs e)
        {
            MapBrowserModel? M = Model;
            if (M != null)   WriteLogLine("DEBUG Loading Drivers Group: " + M.SelectedDriverGroup);

            // Load the selecetd group
            tcDrivers.SelectedIndex = 1;
        }

        private void BtnSaveSelectedDriversNewGroup_Click(object sender, RoutedEventArgs e)
        {
            MapBrowserModel? M = Model;
            if (M != null && M.SelectedDrivers != null && M.SelectedDrivers.Count>0)   
            {
                // Check if the new group name already exists
                string? newDriversGroupName = M.NewDriversGroupName;
                string? driversGroupName = M.DriversGroupsNames.Where(N => string.Equals(N, newDriversGroupName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                if(driversGroupName.IsNullOrWhiteSpace())
                {
                    // Not an already existing Driver Group name - so save the selected drivers using the new name
                    WriteLogLine("DEBUG Save selected drivers to group " + newDriversGroupName);
                    M.Execute_SaveSelectedDrivers();
                    string caption = FindStringResource("DriversMapButtonSaveSelectedDriversTitle");
                    string messageInfo = FindStringResource("DriversMapButtonSaveSelectedDriversMessage");
                    messageInfo = messageInfo.Replace("@1", newDriversGroupName);
                    MessageBox.Show(messageInfo, caption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    string caption = FindStringResource("DriversMapLabelSaveSelectedDriversErrorTitle");
                    string messageError = FindStringResource("DriversMapLabelSaveSelectedDriversError");
                    messageError = messageError.Replace("@1", newDriversGroupName);
                    MessageBox.Show(messageError, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return;
            }

        }
        /// <summary>
        /// Updating needs both at least one selected driver and a non-blank SelectedDriverGroup.
        /// With no selected drivers, no message is shown.
        /// </summary>
        private void BtnUpdateGroup_Click(object sender, RoutedEventArgs e)
        {
            MapBrowserModel? M = Model;
            if (M != null && M.SelectedDrivers != null && M.SelectedDrivers.Count > 0)
            {
                if (M.SelectedDriverGroup.IsNotNullOrWhiteSpace())
                {
                    WriteLogLine("DEBUG Updating group " + M.SelectedDriverGroup);
                    M.Execute_UpdateSelectedGroup();
                    string caption = FindStringResource("DriversMapButtonUpdateSelectedGroupTitle");
                    string messageInfo = FindStringResource("DriversMapButtonUpdateSelectedGroupMessage");
                    messageInfo = messageInfo.Replace("@1", M.SelectedDriverGroup);
                    MessageBox.Show(messageInfo, caption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    string caption = FindStringResource("DriversMapButtonButtonUpdateErrorTitle");
                    string messageInfo = FindStringResource("DriversMapButtonButtonUpdateError");
                    MessageBox.Show(messageInfo, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// The button's current label doubles as its state: showing the "hide" text means the
        /// driver is on the map, so a click hides the driver and switches the label to "show". The
        /// staff id is the string form of the button's DataContext, and a null DataContext throws.
        /// </summary>
        private void TogHideOnMap_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton? togBtn = sender as ToggleButton;
			MapBrowserModel? M = Model;
			if (togBtn!=null && M!=null)
			{
				// We need Staff ID of selected Driver 
				string StaffId = togBtn.DataContext.ToString();
				if (togBtn.Content.ToString() == FindStringResource("DriversMapButtonHideOnMap"))
				{
					togBtn.Content = FindStringResource("DriversMapButtonShowOnMap");
					M.HideDriverOnMap(StaffId);
				}
				else
				{
					togBtn.Content = FindStringResource("DriversMapButtonHideOnMap");
					M.ShowDriverOnMap(StaffId);
				}
			}
		}

		/// <summary>
		/// Shows every selected driver, then resets each button named TogHideOnMap to the "hide"
		/// text. This keeps the labels in step with the state TogHideOnMap_Click reads from them.
		/// </summary>
		private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
		{
			MapBrowserModel? M = Model;
			if (M != null)
			{
                foreach (Driver D in M.SelectedDrivers)
                {
                    D.HasTrips = true;
                    M.ShowDriverOnMap(D.StaffId);
                }
                foreach (Visual child in Widgets.GetChildren(lbSelectedDrivers, true))
                {
                    ToggleButton? tog = child as ToggleButton;
					if(tog != null && tog.Name == "TogHideOnMap") tog.Content = FindStringResource("DriversMapButtonHideOnMap");
                }
            }
        }

        /// <summary>
        /// This mirrors BtnSelectAll_Click: every selected driver is hidden and each TogHideOnMap
        /// label is set to the "show" text.
        /// </summary>
        private void BtnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            MapBrowserModel? M = Model;
            if (M != null)
            {
                foreach (Driver D in M.SelectedDrivers)
                {
                    D.HasTrips = false;
                    M.HideDriverOnMap(D.StaffId);
                }
                foreach (Visual child in Widgets.GetChildren(lbSelectedDrivers, true))
                {
                    ToggleButton? tog = child as ToggleButton;
                    if(tog != null && tog.Name == "TogHideOnMap")tog.Content = FindStringResource("DriversMapButtonShowOnMap");
                }
            }
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selection changes in nested lists also
        /// reach this handler, and the current tab's view is applied again. Index 0 selects live
        /// and index 1 history; any other index changes nothing.
        /// </summary>
        private void TcSelectMap_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MapBrowserModel? M = Model;
            if (M != null)
            {
                switch (TcSelectMap.SelectedIndex)
                {
                    case 0:
                        M.ActiveMapView = ActiveMapViews.Live;
                        tiSelected.Visibility = Visibility.Visible;
                        M.SwitchToLiveLines();
                        break;
                    case 1:
                        M.ActiveMapView = ActiveMapViews.History;
                        this.tiSelect.Focus();
                        tiSelected.Visibility = Visibility.Hidden;
                        M.SwitchToHistoryLines();
                        break;
                }
            }
        }

        /// <summary>
        /// The DataContext of each checked row CheckBox is collected, and the box is unchecked.
        /// Matching boxes in lbDrivers are then unchecked, which raises their Unchecked events
        /// before RemoveSelected runs.
        /// </summary>
        private void BtnRemoveChecked_Click(object sender, RoutedEventArgs e)
        {
            List <Driver> checkedDrivers = new List <Driver>();
            // Find all drivers that are checked in the lbSelectedDrivers list
            foreach (Visual visual in GetChildren(lbSelectedDrivers, true))
            {
                CheckBox? chkBox = visual as CheckBox;
                if (chkBox?.IsChecked == true)
                {
                    // The row CheckBox inherits the Driver item as its DataContext from the
                    // ListBox template. The list is built from CheckBoxes that were checked.
                    checkedDrivers.Add((Driver)chkBox.DataContext);
                    chkBox.IsChecked = false;
                }
            }
            MapBrowserModel? M = Model;
            if (checkedDrivers.Count > 0 && M != null)
            {
                UncheckSelectedInDriversList(checkedDrivers);
                M.RemoveSelected(checkedDrivers);
            }
        }

        /// <summary>
        /// Every row CheckBox is collected whatever its state. The map's drivers and trips are
        /// cleared afterwards even when the list is empty or Model is null.
        /// </summary>
        private void BtnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            List<Driver> selectedDrivers = new List<Driver>();
            foreach (Visual visual in GetChildren(lbSelectedDrivers, true))
            {
                CheckBox? chkBox = visual as CheckBox;
                if (chkBox != null)
                {
                    selectedDrivers.Add((Driver)chkBox.DataContext);
                    chkBox.IsChecked = false;
                }
            }
            MapBrowserModel? M = Model;
            if (selectedDrivers.Count > 0 && M != null)
            {
                UncheckSelectedInDriversList(selectedDrivers);
                M.RemoveSelected(selectedDrivers);
            }
            MapHelper.RemoveAllDrivers(webView);
            MapHelper.RemoveAllTrips(webView);
        }
        /// <summary>
        /// Boxes are matched by StaffId, not by reference, so separate Driver objects with the same
        /// id still match. The cast throws if a CheckBox in lbDrivers has a DataContext that is not
        /// a Driver.
        /// </summary>
        private void UncheckSelectedInDriversList(List<Driver> toRemove)
        {
            foreach (Visual visual in GetChildren(lbDrivers, true))
            {
                CheckBox? chkBox = visual as CheckBox;
                if (chkBox != null)
                {
                    string d = ((Driver)chkBox.DataContext).StaffId;
                    foreach (Driver rd in toRemove)
                    {
                        if (d == rd.StaffId)
                        {
                            chkBox.IsChecked = false;
                            break;
                        }
                    }
                }
            }
        }

        private void CbShowRouteOnLive_Checked(object sender, RoutedEventArgs e)
        {
            MapBrowserModel? M = Model;
            if(M != null)
            {
                M.ShowDriversRouteOnLive = true;
            }
        }

        private void CbShowRouteOnLive_Unchecked(object sender, RoutedEventArgs e)
        {
            MapBrowserModel? M = Model;
            if(M != null)
            {
                M.ShowDriversRouteOnLive = false;
            }
        }

        private void CbShowDriverOnLive_Checked(object sender, RoutedEventArgs e)
        {
            // The null check is needed because Checked can be raised while the XAML is loading,
            // before CbShowRouteOnLive has been created. The route option is only enabled while
            // drivers are shown.
            if (CbShowRouteOnLive != null) CbShowRouteOnLive.IsEnabled = true;
			MapBrowserModel? M = Model;
			if (M != null)
			{
				M.ShowDriverOnLive = true;
			}
		}

        private void CbShowDriverOnLive_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CbShowRouteOnLive != null) CbShowRouteOnLive.IsEnabled = false;
            MapBrowserModel? M = Model;
            if (M != null)
            {
                M.ShowDriverOnLive = false;
            }
        }


        private void CbShowTripsOnLive_Checked(object sender, RoutedEventArgs e)
        {
		}

        private void CbShowTripsOnLive_Unchecked(object sender, RoutedEventArgs e)
        {

		}

        private void CbShowPUTripsOnLive_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CbShowPUTripsOnLive_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void CbShowDelTripsOnLive_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CbShowDelTripsOnLive_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        #endregion Control Events

        #region Web Events

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
		}

		private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
        }

        private void CbShowTraffic_Checked(object sender, RoutedEventArgs e)
        {
			ToggleTraffic(true);
        }

        private void CbShowTraffic_Unchecked(object sender, RoutedEventArgs e)
        {
			ToggleTraffic(false);
		}

        private async void ToggleTraffic(bool show)
		{
			MapBrowserModel? M = Model;
			if (M != null) M.IsTrafficVisible = show;
			// bool.ToString gives "True" or "False", and lowering it gives a script literal, for
			// example ShowTraffic(true). The model flag is set before the script runs.
			string Script = "ShowTraffic(" + show.ToString().ToLower() + ")";
			await webView.CoreWebView2.ExecuteScriptAsync(Script);
		}

		private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
			try
			{
				// TryGetWebMessageAsString throws when the message was not posted as a string. The
				// empty catch drops such messages, so only string messages are logged.
				string msg = e.TryGetWebMessageAsString();
				WriteLogLine("DEBUG WebMessage: " + msg);
			}
			catch(Exception)
			{
			}
        }
        private void CbShowShipmentTotals_Checked(object sender, RoutedEventArgs e)
        {
        }

		private void CbShowShipmentTotals_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void CbShowDriversInfoBoxes_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void CbShowDriversInfoBoxes_Checked(object sender, RoutedEventArgs e)
        {

        }

		/// <summary>
		/// SelectedDrivers is copied into a separate collection first, so the drivers are still
		/// known after Execute_RemoveAll. Each one is then added back by DisplayName. Finally the
		/// live update worker runs once, straight away, with null arguments and true.
		/// </summary>
		private void BtnRedrawMap_Click(object sender, RoutedEventArgs e)
		{
            MapBrowserModel? M = Model;
            if (M != null)
            {
                ObservableCollection<Driver> savedSelectedDrivers = new ObservableCollection<Driver>();
                foreach (Driver driver in M.SelectedDrivers)
    			{
					savedSelectedDrivers.Add(driver);
    			}
                M.Execute_RemoveAll();
                foreach (Driver driver in savedSelectedDrivers)
				{
					M.AddSelectedDriver(driver.DisplayName, false);
				}
                M.UpdateLiveMap_Tick_Worker(null, null, true);
            } 
        }
        #endregion      /* Web Events */
        #endregion      /* Web Browser Events */
 
    }
}
