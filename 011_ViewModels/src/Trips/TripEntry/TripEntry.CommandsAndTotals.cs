/*
 * Handles the trip entry page's surcharge display, item totals, default-flag checkboxes, keyboard
 * commands and section jumping. Item totals are summed from the named text boxes and up/down
 * controls in gridTripItems, stored on the model and echoed into the Row_Totals text boxes.
 * RecalculateTripItemTotalsEvent delays that work by 100 ms, so a burst of edits causes one pass.
 * Keyboard command handlers mostly forward to button click handlers with null arguments. Section
 * jumps set Model.CurrentSection before moving focus, so the supertab command steps on from the
 * section recorded there. Handlers that read DataContext do nothing when it is not a
 * TripEntryModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using XamlViewModel.Wpf;
using Protocol.Data;
using Utils.Windows;
using Utils;
using Xceed.Wpf.Toolkit;

namespace ViewModels.Trips.TripEntry {
	public partial class TripEntry : Page, IDisposable {

		/// <summary>
		/// Shows a surcharge label only when some row's charges include a charge whose ChargeId
		/// occurs inside the label's Name. Every label is collapsed first, so all labels stay
		/// hidden when no row has charges. Rows whose list is null or empty are skipped and change
		/// nothing.
		/// </summary>
		void UpdateVisibleSurcharges() {
			if (Model != null) {
				foreach (Label Label in SurchargeLabels) {
					Label.Visibility = Visibility.Collapsed;
				}

				foreach (Label Lbl in SurchargeLabels) { 
					foreach (int RowNumber in Model.DictRowSurcharge.Keys) {
						if (Model.DictRowSurcharge[RowNumber]?.Count > 0) {
							// The match is a case-sensitive substring test, so ChargeId FUEL
							// matches any label whose Name contains FUEL anywhere.
							Charge CurrentCharge = Model.DictRowSurcharge[RowNumber].Where(C => Lbl.Name.Contains(C.ChargeId)).FirstOrDefault();
							Lbl.Visibility = CurrentCharge != null ? Visibility.Visible : Visibility.Collapsed;
						}
					}
				}
				
			}
		}

		/// <summary>
		/// Lists each distinct surcharge Label across all rows, one per line in first-seen order,
		/// and shows the list in a ViewSurcharges window. Nothing happens when surcharges are
		/// disabled.
		/// </summary>
		private void BtnViewSurcharges_Click(object sender, RoutedEventArgs e) {
			if (Model.AreSurchargesEnabled) {
				StringBuilder SB = new StringBuilder();
				List<string> DescriptionsAdded = new List<string>();
				foreach (int RowNumber in Model.DictRowSurcharge.Keys) {
					if (Model.DictRowSurcharge[RowNumber]?.Count > 0) {
						foreach (Charge CurrentCharge in Model.DictRowSurcharge[RowNumber]) {
							// Duplicates are dropped by exact, case-sensitive label text, so the
							// same label attached to three rows appears once. Null charges are
							// skipped.
							if ((CurrentCharge != null) && !DescriptionsAdded.Contains(CurrentCharge.Label)) {
								SB.AppendLine(CurrentCharge.Label);
								DescriptionsAdded.Add(CurrentCharge.Label);
							}
						}
					}
				}

				// With no charges on any row the dialog still opens, and it is given an empty
				// string.
				ViewSurcharges Surcharges = new ViewSurcharges(Globals.Windows.MainWindow);
				Surcharges.ShowViewSurcharges(SB.ToString());
			}
		}


		/// <summary>
		/// Marks the page disposed even if the model's cleanup throws. Any exception from
		/// OnDispose, including the one raised when Model is null, is discarded by the empty catch.
		/// </summary>
		public void Dispose() {
			try {
				Model.OnDispose();
			} catch {
			} finally {
				Disposed = true;
			}
		}

		/// <summary>
		/// Debounces the totals recalculation. Each call stops and restarts one shared 100 ms
		/// one-shot timer, so edits arriving less than 100 ms apart produce a single
		/// RecalculateTripItemTotals(false) pass, run 100 ms after the last edit.
		/// </summary>
		void RecalculateTripItemTotalsEvent() {
			bool Stopping = true;

			if (RecalculateTimer == null) {
				// Created lazily on the first call and kept in RecalculateTimer. With AutoReset
				// false it fires once per Start.
				RecalculateTimer = new System.Timers.Timer(100) { AutoReset = false };
				RecalculateTimer.Elapsed += (_, _) => {
					if (!Stopping) {
						// With no SynchronizingObject set, System.Timers.Timer raises Elapsed on a
						// thread-pool thread. The recalculation reads and writes WPF controls, so
						// it is marshalled to the dispatcher. Passing false means rate boxes are
						// summed rather than reset.
						ViewModelBase.Dispatcher.Invoke(() => { RecalculateTripItemTotals(false); });
					}
				};
			}

			// Stopping first discards any pending countdown, so Start begins a full 100 ms again.
			RecalculateTimer.Stop();
			Stopping = false;
			RecalculateTimer.Start();
		}


		/// <summary>
		/// Sums weight, pieces, original and rate over the item controls in gridTripItems. It reads
		/// the direct children and also the controls one level down inside StackPanels. Weight,
		/// pieces and original are then stored on the model, and all four are written into the
		/// Row_Totals text boxes. With suppressRate true no rate is summed and every rate box is
		/// reset to zero, so the rate total is zero.
		/// </summary>
		public void RecalculateTripItemTotals(bool suppressRate = false) {
			decimal Weight = 0;
			int Pieces = 0;
			decimal Original = 0;
			decimal Rate = 0;

			// Loop through all controls in the edit grid
			foreach (Object rNext in gridTripItems.Children) {
				if (rNext is StackPanel rStackPanel) {
					// Loop through all the up/down text boxes in this rows stack panel
					foreach (Object rNextTextBox in rStackPanel.Children) {
						if (rNextTextBox is TextBox TripTextBox) {
							// Skip the totals row, it is a shortcut to reading the value
							if (!TripTextBox.Name.Contains("Row_Totals")) {
								// The field kind comes from the lower-cased control Name, tested
								// in the order weight, pieces, original, rate. The first match
								// wins, so a name containing both weight and rate is summed as
								// weight.
								if (TripTextBox.Name.ToLower().Contains("weight")) {
									if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
										// Text that is not a number counts as 0 rather than
										// aborting the whole recalculation.
										decimal.TryParse(TripTextBox.Text.Trim(), out decimal Value);
										Weight += Value;
									}
								} else if (TripTextBox.Name.ToLower().Contains("pieces")) {
									if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
										decimal.TryParse(TripTextBox.Text.Trim(), out decimal Parsed);
										// decimal.ToInt32 truncates toward zero, so a pieces box
										// holding 2.9 adds 2. Values outside the int range throw
										// OverflowException.
										int Value = decimal.ToInt32(Parsed);
										Pieces += Value;
									}
								} else if (TripTextBox.Name.ToLower().Contains("original")) {
									if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
										decimal.TryParse(TripTextBox.Text.Trim(), out decimal Value);
										Original += Value;
									}
								} else if (TripTextBox.Name.ToLower().Contains("rate")) {
									if (TripTextBox.Text.IsNotNullOrWhiteSpace() && !suppressRate) {
										// Only the first character is checked. Text such as $12.50
										// starts with a non-digit, which is dropped to leave
										// 12.50, while 12.50 is parsed as it stands. Parsing uses
										// the current culture's default number style, so a
										// remaining group separator is accepted (1,234.00 gives
										// 1234). Any other text adds 0.
										bool FirstCharacterIsNumeric = int.TryParse(TripTextBox.Text.Substring(0, 1), out _);
										string StringToParse = TripTextBox.Text;
										if (!FirstCharacterIsNumeric) {
											StringToParse = TripTextBox.Text.Substring(1); // Strip off leading currency character
										}
										decimal.TryParse(StringToParse, out decimal Value);
										Rate += Value;
									} else {
										// Reset to zero for blanks

										// A blank rate, or any rate when suppressRate is true,
										// adds nothing to the running rate and rewrites that box as
										// zero in currency format. With suppressRate every rate
										// box is cleared this way.
										TripTextBox.Text = 0m.ToString("C");
									}
								}
							}
						} else if (rNextTextBox is IntegerUpDown rIUpDown) {
							// Inside a row panel, IntegerUpDown controls feed pieces or weight and
							// DecimalUpDown controls feed weight only. An empty Value adds
							// nothing.
							if (rIUpDown.Name.ToLower().Contains("pieces")) {
								if (rIUpDown.Value.HasValue) Pieces += rIUpDown.Value.Value;
							} else if (rIUpDown.Name.ToLower().Contains("weight")) {
								if (rIUpDown.Value.HasValue) Weight += (decimal)rIUpDown.Value.Value;
							}
						} else if (rNextTextBox is DecimalUpDown rDUpDown) {
							if (rDUpDown.Name.ToLower().Contains("weight")) {
								if (rDUpDown.Value.HasValue) Weight += rDUpDown.Value.Value;
							}
						}
					}
				} else if (rNext is TextBox TripTextBox) {
					// Skip the totals row, it is a shortcut to reading the value
					if (!TripTextBox.Name.Contains("Row_Totals")) {
						// Text boxes placed directly in the grid follow the same name rules and
						// parsing as those inside row panels.
						if (TripTextBox.Name.ToLower().Contains("weight")) {
							if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
								decimal.TryParse(TripTextBox.Text.Trim(), out decimal Value);
								Weight += Value;
							}
						} else if (TripTextBox.Name.ToLower().Contains("pieces")) {
							if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
								decimal.TryParse(TripTextBox.Text.Trim(), out decimal Parsed);
								int Value = decimal.ToInt32(Parsed);
								Pieces += Value;
							}
						} else if (TripTextBox.Name.ToLower().Contains("original")) {
							if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
								decimal.TryParse(TripTextBox.Text.Trim(), out decimal Value);
								Original += Value;
							}
						} else if (TripTextBox.Name.ToLower().Contains("rate")) {
							if (TripTextBox.Text.IsNotNullOrWhiteSpace() && !suppressRate) {
								bool FirstCharacterIsNumeric = int.TryParse(TripTextBox.Text.Substring(0, 1), out _);
								string StringToParse = TripTextBox.Text;
								if (!FirstCharacterIsNumeric) {
									StringToParse = TripTextBox.Text.Substring(1); // Strip off leading currency character
								}
								decimal.TryParse(StringToParse, out decimal Value);
								Rate += Value;
							} else {
								// Reset to zero for blanks

								TripTextBox.Text = 0m.ToString("C");
							}
						}
					}
				} else if (rNext is IntegerUpDown rIUpDown) {
					// Directly in the grid, an IntegerUpDown counts only as pieces and a
					// DecimalUpDown only as weight. An IntegerUpDown named for weight adds nothing
					// here, unlike inside a row panel.
					if (rIUpDown.Name.ToLower().Contains("pieces")) {
						if (rIUpDown.Value.HasValue) Pieces += rIUpDown.Value.Value;
					}
				} else if (rNext is DecimalUpDown rDUpDown) {
					if (rDUpDown.Name.ToLower().Contains("weight")) {
						if (rDUpDown.Value.HasValue) Weight += rDUpDown.Value.Value;
					}


				}
			}

			// Weight, pieces and original go to the model before the totals row is written. The
			// rate-based model totals change only inside the Row_Totals_TotalRate case below.
			Model.TotalWeight = Weight;
			Model.TotalPieces = Pieces;
			Model.TotalOriginal = Original;

			// Only TextBoxes that are direct children of gridTripItems are searched, so a totals
			// box inside a StackPanel is never updated. Dispatcher.Invoke runs the block
			// synchronously, and runs it inline when the caller is already on the UI thread.
			Dispatcher.Invoke(new Action(() => {
				// Loop back through setting totals into the total row
				foreach (Object rNext in gridTripItems.Children) {
					if (rNext is TextBox TripTextBox) {
						switch (TripTextBox.Name) {
							case "Row_Totals_TotalWeight":       TripTextBox.Text = Weight.ToString  ();       break;
							case "Row_Totals_TotalPieces":       TripTextBox.Text = Pieces.ToString  ();       break;
							case "Row_Totals_TotalOriginal":     TripTextBox.Text = Original.ToString();       break;
							case "Row_Totals_TotalRate":         TripTextBox.Text = Rate.ToString    ("C"); 
								// TotalPayroll is assigned twice and ends as Rate plus
								// TotalCharges. Example: Rate 40, TotalCharges 10, TotalTaxes 6.50
								// and TotalFuelSurcharges 3 give TotalDeliveryCharges 40,
								// TotalPayroll and TotalBeforeTax 50, and TotalTotal 59.50.
								// Without a Row_Totals_TotalRate box none of these are updated.
								Model.TotalDeliveryCharges = Model.TotalPayroll
								                       = Rate;
								Model.TotalPayroll = Model.TotalBeforeTax = Rate + Model.TotalCharges;
								Model.TotalTotal           = Model.TotalBeforeTax + Model.TotalTaxes
								                           + Model.TotalFuelSurcharges;
								break;
						}
					}
				}
			}));
		}



		/// <summary>
		/// Variant that scans only the direct children of gridTripItems and leaves blank rate boxes
		/// unchanged. It reads the model from DataContext and writes nothing at all, not even the
		/// totals row, when that is not a TripEntryModel.
		/// </summary>
		public void RecalculateTripItemTotals_V1() {
			decimal Weight = 0;
			int Pieces = 0;
			decimal Original = 0;
			decimal Rate = 0;

			// Loop through all controls in the edit grid
			foreach (Object rNext in gridTripItems.Children) {
				if (rNext is TextBox TripTextBox) {
					// Skip the totals row, it is a shortcut to reading the value
					if (!TripTextBox.Name.Contains("Row_Totals")) {
						if (TripTextBox.Name.ToLower().Contains("weight")) {
							if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
								// decimal.Parse throws FormatException for non-numeric weight,
								// pieces or original text, which ends the method before any total
								// is stored. Only rates use TryParse here.
								decimal Value = decimal.Parse(TripTextBox.Text.Trim());
								Weight += Value;
							}
						} else if (TripTextBox.Name.ToLower().Contains("pieces")) {
							if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
								int Value = decimal.ToInt32(decimal.Parse(TripTextBox.Text.Trim()));
								Pieces += Value;
							}
						} else if (TripTextBox.Name.ToLower().Contains("original")) {
							if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
								decimal Value = decimal.Parse(TripTextBox.Text.Trim());
								Original += Value;
							}
						} else if (TripTextBox.Name.ToLower().Contains("rate")) {
							if (TripTextBox.Text.IsNotNullOrWhiteSpace()) {
								bool FirstCharacterIsNumeric = int.TryParse(TripTextBox.Text.Substring(0, 1), out _);
								string StringToParse = TripTextBox.Text;
								if (!FirstCharacterIsNumeric) {
									StringToParse = TripTextBox.Text.Substring(1); // Strip off leading currency character
								}
								decimal.TryParse(StringToParse, out decimal Value);
								Rate += Value;
							}
						}
					}
				} else if (rNext is IntegerUpDown rIUpDown) {
					if (rIUpDown.Name.ToLower().Contains("pieces")) {
						if (rIUpDown.Value.HasValue) Pieces += rIUpDown.Value.Value;
					}
				} else if (rNext is DecimalUpDown rDUpDown) {
					if (rDUpDown.Name.ToLower().Contains("weight")) {
						if (rDUpDown.Value.HasValue) Weight += rDUpDown.Value.Value;
					}
				}
			}

			object o = this.DataContext;
			// This local Model hides the page's Model member for the rest of the method, including
			// the lambda below.
			TripEntryModel Model = o as TripEntryModel;
			if (Model != null) {
				Model.TotalWeight = Weight;
				Model.TotalPieces = Pieces;
				Model.TotalOriginal = Original;

				Dispatcher.Invoke(new Action(() => {
					// Loop back through setting totals into the total row
					foreach (Object rNext in gridTripItems.Children) {
						if (rNext is TextBox TripTextBox) {
							switch (TripTextBox.Name) {
								case "Row_Totals_TotalWeight":      TripTextBox.Text = Weight.ToString();   break;
								case "Row_Totals_TotalPieces":      TripTextBox.Text = Pieces.ToString();   break;
								case "Row_Totals_TotalOriginal":    TripTextBox.Text = Original.ToString(); break;
								case "Row_Totals_TotalRate":        TripTextBox.Text = 
									Rate.ToString("C");
									// Here delivery charges, the before-tax total and the grand
									// total all equal the rate sum, with no charges, taxes or fuel
									// surcharges added. TotalPayroll is not touched.
									Model.TotalDeliveryCharges = Model.TotalBeforeTax =
									Model.TotalTotal = Rate;  
									break;
							}
						}
					}
				}));
			}
		}

		/// <summary>
		/// Asks for confirmation before clearing the checked defaults when at least one of the
		/// eight default flags is true, and otherwise shows an error box saying that none are
		/// checked. Each flag is compared with == true, so only a flag that is exactly true counts
		/// as checked.
		/// </summary>
		void BtnRemoveCheckedDefaults_Click(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) {
				if (      (Model.IsPickupAddressDefaultChecked == true)
						||(Model.IsDeliveryAddressDefaultChecked == true)
						||(Model.IsPackageTypeDefaultChecked == true)
						||(Model.IsWeightDefaultChecked == true)
						||(Model.IsPiecesDefaultChecked == true)
						||(Model.IsServiceLevelDefaultChecked == true)
						||(Model.IsReadyTimeDefaultChecked == true)
						||(Model.IsDueByTimeDefaultChecked == true)
					) {
					// Ok to Proceed

					string ClearCheckedDefaultsTitle			= FindStringResource("TripEntryClearCheckedDefaultsTitle");
					string ClearCheckedDefaults					= FindStringResource("TripEntryClearCheckedDefaults");
					string ClearCheckedDefaults2				= FindStringResource("TripEntryClearCheckedDefaults2");
					// The two resource strings are joined with a newline to form a two-line
					// prompt. The model changes only when the user picks Yes.
					string ClearCheckedDefaultsCombined			= ClearCheckedDefaults + "\n" + ClearCheckedDefaults2;

					// Ok we do have something to proceed with so let's confirm with the user
					MessageBoxResult Result = Xceed.Wpf.Toolkit.MessageBox.Show(ClearCheckedDefaultsCombined, ClearCheckedDefaultsTitle,
					                                                                                            MessageBoxButton.YesNo, MessageBoxImage.Question);
					if (Result == MessageBoxResult.Yes) {
						Model.RemoveCheckedDefaults();
					}
				} else {
					// Not OK to proceed, nothing to remove

					string ClearCheckedDefaultsTitle		= FindStringResource("TripEntryClearCheckedDefaultsTitle");
					string ClearCheckedDefaultsNoneChecked	= FindStringResource("TripEntryClearCheckedDefaultsNoneChecked");

					Xceed.Wpf.Toolkit.MessageBox.Show(ClearCheckedDefaultsNoneChecked, ClearCheckedDefaultsTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// These Checked and Unchecked handlers mirror each default checkbox into its model flag,
		/// which is what BtnRemoveCheckedDefaults_Click tests. They do nothing when DataContext is
		/// not a TripEntryModel.
		/// </summary>
		void CbPickupAddressDefault_Checked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsPickupAddressDefaultChecked = true;
		}
		void CbPickupAddressDefault_Unchecked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsPickupAddressDefaultChecked = false;
		}

		void CbDeliveryAddressDefault_Checked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsDeliveryAddressDefaultChecked = true;
		}
		void CbDeliveryAddressDefault_Unchecked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsDeliveryAddressDefaultChecked = false;
		}

		void CbServiceLevelDefault_Checked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsServiceLevelDefaultChecked = true;
		}
		void CbServiceLevelDefault_Unchecked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsServiceLevelDefaultChecked = false;
		}
		void CbPackageTypeDefault_Checked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsPackageTypeDefaultChecked = true;
		}
		void CbPackageTypeDefault_Unchecked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsPackageTypeDefaultChecked = false;
		}
		void CbWeightDefault_Checked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsWeightDefaultChecked = true;
		}
		void CbWeightDefault_Unchecked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsWeightDefaultChecked = false;
		}
		void CbPiecesDefault_Checked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsPiecesDefaultChecked = true;
		}
		void CbPiecesDefault_Unchecked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsPiecesDefaultChecked = false;
		}

		/// <summary>
		/// Ready time and due-by time follow the same pattern, writing IsReadyTimeDefaultChecked
		/// and IsDueByTimeDefaultChecked.
		/// </summary>
		private void CbReadyTime_Unchecked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsReadyTimeDefaultChecked = false;
		}

		private void CbReadyTime_Checked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsReadyTimeDefaultChecked = true;
		}

		private void CbDueByTimeDefault_Unchecked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsDueByTimeDefaultChecked = false;
		}

		private void CbDueByTimeDefault_Checked(object sender, RoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) Model.IsDueByTimeDefaultChecked = true;
		}

		/// <summary>
		/// Keyboard command handlers reuse the button click handlers and pass null for sender and
		/// event args, so those handlers must not read either argument.
		/// </summary>
		private void NewTripCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnNew_Click(null, null);
		}

		private void UpdateTripCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnSave_Click(null, null);
		}

		private void CaclulateTripCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnCalculate_Click(null, null);
		}

		private void FindAccountCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnFindCustomer_Click(null, null);
		}

		private void CloneTripCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnClone_Click(null, null);
		}

		private void FindTripCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnFindTrip_Click(null, null);
		}

		private void ClearTripCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnClear_Click(null, null);
		}

		private void LoadCalculatorCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnLoadCalculator_Click(null, null);
		}

		private void ScheduleTripCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnSchedule_Click(null, null);
		}

		private void AuditTripCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnProduceAudit_Click(null, null);
		}

		/// <summary>
		/// Swapping addresses goes straight to the model rather than through a click handler.
		/// </summary>
		private void SwapAddressesCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) {
				Model.Execute_SwapAddresses();
			}
		}

		private void ShowWaybillCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			BtnProduceWaybill_Click(null, null);
		}

		/// <summary>
		/// The clone-return and clone-pickup commands run only while IsShowCloneReturn or
		/// IsShowClonePickup, respectively, is true.
		/// </summary>
		private void CloneReturnCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) {
				if (Model.IsShowCloneReturn) BtnCloneReturn_Click(null, null);
			}
		}

		private void ClonePickupCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) {
				if (Model.IsShowClonePickup) BtnClonePickup_Click(null, null);
			}
		}

		private void SuperTabCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) {
				// Steps to the next section by adding 1 to the enum value, and wraps to BILLING
				// once REFERENCE, or any later value, is current. Adding 1 lands on the next
				// declared section only when the SECTIONS values are consecutive. Dropdowns open
				// on arrival because DoJump's showDropdown defaults to true.
				if (Model.CurrentSection < TripEntryModel.SECTIONS.REFERENCE) {
					// Do standard supertab across all sections
					DoJump(Model.CurrentSection + 1);
				} else {
					// Start back from beginning
					DoJump(TripEntryModel.SECTIONS.BILLING);
				}
			}
		}

		// First section
		private void JumpBillingCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			// Direct jumps to the billing, pickup, delivery, package and services sections pass
			// false, so their combo boxes get focus without opening; the supertab path opens them.
			DoJump(TripEntryModel.SECTIONS.BILLING, false);
		}

		private void JumpPickupCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			DoJump(TripEntryModel.SECTIONS.PICKUP, false);
		}

		private void JumpDeliveryCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			DoJump(TripEntryModel.SECTIONS.DELIVERY, false);
		}

		private void JumpPackageCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			DoJump(TripEntryModel.SECTIONS.PACKAGE, false);
		}

		private void JumpChargesCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			// For the charges, notes, weight and reference sections the showDropdown default has
			// no effect, because those cases in DoJump do not pass it on.
			DoJump(TripEntryModel.SECTIONS.CHARGES);
		}

		private void JumpPickupNotesCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			DoJump(TripEntryModel.SECTIONS.PICKUP_NOTES);
		}
		private void JumpDeliveryNotesCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			DoJump(TripEntryModel.SECTIONS.DELIVERY_NOTES);
		}

		private void JumpWeightCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			DoJump(TripEntryModel.SECTIONS.WEIGHT);
		}

		private void JumpServicesCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			DoJump(TripEntryModel.SECTIONS.SERVICES, false);
		}

		// Last Section
		private void JumpReferenceCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
			DoJump(TripEntryModel.SECTIONS.REFERENCE);
		}

		/// <summary>
		/// Records the section on the model first, so the supertab sequence continues from it even
		/// when no target control is found. It then focuses that section's control. The services
		/// combo and the charge controls are only focused; the other targets also flash yellow.
		/// </summary>
		void DoJump(TripEntryModel.SECTIONS section, bool showDropdown = true) {
			TripEntryModel Model = this.DataContext as TripEntryModel;
			if (Model != null) {
				// Change section in model
				Model.CurrentSection = section;

				switch (section) {
					// First section
					case TripEntryModel.SECTIONS.BILLING: DrawAttention(cbAccount, showDropdown, true); break;
					case TripEntryModel.SECTIONS.PICKUP: DrawAttention(cbPickupAddresses, showDropdown, true); break;
					case TripEntryModel.SECTIONS.DELIVERY: DrawAttention(cbDeliveryAddresses, showDropdown, true); break;
					case TripEntryModel.SECTIONS.PACKAGE:
						// Looks for the ComboBox Row_1_PackageType inside the StackPanel named
						// SpDefaultPackageType among gridTripItems' direct children. If either is
						// missing, only the section change takes effect.
						bool Found = false;
						foreach (Object rNext in gridTripItems.Children) {
							Found = false;
							if (rNext is StackPanel stackPanel) {
								if (stackPanel.Name == "SpDefaultPackageType") { 
									foreach (Object rNextControl2 in stackPanel.Children) {
										if (rNextControl2 is ComboBox rComboBox) {
											if (rComboBox.Name == "Row_1_PackageType") {
												DrawAttention(rComboBox, showDropdown, true);
												Found = true;
												break;
											}
										}
									}

									if (Found) {
										break; // Break out of for loop, we found the control
									}
								}
							}
						}
						break;
					case TripEntryModel.SECTIONS.CHARGES: 
						// Charges are tried in GlobalDataModel.Charges order. The first charge
						// with a CheckBox or TextBox in a GridCharges StackPanel whose Name
						// contains its ChargeId gets focus, so focus lands on the earliest charge
						// in the list that has a control. A null or empty charge list leaves focus
						// where it was.
						List<Charge> Charges = Model.GlobalDataModel.Charges;
						if (Charges != null) {
							if (Charges.Count > 0) {
								foreach (Charge rNextCharge in Model.GlobalDataModel.Charges) {
									string CheckBoxNamePart = rNextCharge.ChargeId;
									bool Found2 = false;
									foreach (Object rNext in GridCharges.Children) {
										if (rNext is StackPanel stackPanel) {
											foreach (Object rNextItem in stackPanel.Children) {
												// See if it is a checkbox
												if (rNextItem is CheckBox rCheck) {
													if (rCheck.Name.Contains(CheckBoxNamePart)) {
														DrawAttention(rCheck);
														Found2 = true;
														break;
													}
												} else if (rNextItem is TextBox rTextBox) {
													if (rTextBox.Name.Contains(CheckBoxNamePart)) {
														DrawAttention(rTextBox);
														Found2 = true;
														break;
													}
												}

												// Found2 is checked at each loop level, so one match
												// ends the panel, grid and charge loops in turn.
												if (Found2) {
													break; // Break out of inner for loop, we found the control
												}
											}
										}

										if (Found2) {
											break; // Break out of outer for loop, we found the control
										}
									}

									if (Found2) {
										break;    // Break out of outer foreach loop, we found the control 
									}
								}
							}
						}
						break;

					case TripEntryModel.SECTIONS.PICKUP_NOTES: DrawAttention(tbPickupNotes, false, true); break;

					case TripEntryModel.SECTIONS.WEIGHT: 
						// Same search as for the package type, here for Row_1_Weight inside
						// SpDefaultWeight, which may be a DecimalUpDown or an IntegerUpDown.
						Found = false;
						foreach (Object rNext in gridTripItems.Children) {
							Found = false;
							if (rNext is StackPanel stackPanel) {
								if (stackPanel.Name == "SpDefaultWeight") { 
									foreach (Object rNextControl in stackPanel.Children) {
										// See if it is a up down box
										if (rNextControl is DecimalUpDown Upper) {
											if (Upper.Name == "Row_1_Weight") {
												DrawAttention(Upper, false, true);
												Found = true;
												break;
											}
										} else {
											if (rNextControl is IntegerUpDown Lower) {
												if (Lower.Name == "Row_1_Weight") {
													DrawAttention(Lower, false, true);
													Found = true;
													break;
												}
											}
										}
									}

									if (Found) {
										break; // Break out of for loop, we found the control
									}
								}
							}
						}
						break;

					case TripEntryModel.SECTIONS.SERVICES: DrawAttention(cbServiceLevel, showDropdown, false); break;

					case TripEntryModel.SECTIONS.DELIVERY_NOTES: DrawAttention(tbDeliveryNotes, false, true); break;

					// Last section
					case TripEntryModel.SECTIONS.REFERENCE: DrawAttention(tbReference, false, true); break;

					default:
						// Reached only by a SECTIONS value with no case above. The section has
						// still been recorded on the model.
						Logging.WriteLogLine("ERROR Can't match jump section: " + section.ToString());
						break;
				}
			}
		}

		/// <summary>
		/// Focuses the control and sets a ComboBox's dropdown to dropDownCombo, so false closes an
		/// open list. It can also turn the background yellow for 500 ms. A one-shot DispatcherTimer
		/// on the UI thread then puts back the brush that was read when the flash started.
		/// </summary>
		static void DrawAttention(Control control, bool dropDownCombo = false, bool flashBackground = false) {
			Brush Old;
			DispatcherTimer Dt;
			control.Focus();
			if (control is ComboBox comboBox) {
				comboBox.IsDropDownOpen = dropDownCombo;
				comboBox.Focus();
			}
			if (flashBackground) {
				Old = control.Background;
				control.Background = Brushes.Yellow;
				Dt = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
				Dt.Tick += (a, b) => {
					control.Background = Old;
					// Stopping inside the first Tick makes the timer fire once. The lambda's
					// captures keep the control and the old brush reachable until then.
					Dt.Stop();
				};
				Dt.Start();
			}
		}
	}
}
