/*
 * Code-behind for a WPF page that edits charges on one tab and charge overrides on another,
 * handing every change to the ChargesWizardModel that the XAML supplies as DataContext. The
 * constructor gives the model a reference to this page and then asks it to load charges, service
 * levels and package types. The list handlers turn a list box position or an item's text into a
 * Charge from Model.Charges, make it the model's selection, then call a model operation. Edit and
 * New unlock the editor controls and a successful Update or Cancel locks them again. Key and
 * text-input filters restrict what can be typed into the id and amount boxes, and message text
 * comes from application string resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Protocol.Data;
using Utils.Windows;

namespace ViewModels.ChargesWizard
{
	/// <summary>
	/// Interaction logic for ChargesWizard.xaml
	/// </summary>
	public partial class ChargesWizard : Page
	{
		/// <summary>
		/// Captured once in the constructor from DataContext; some handlers use it and others
		/// re-read DataContext with an `as` check, which skips the work when the context is not a
		/// ChargesWizardModel.
		/// </summary>
		private readonly ChargesWizardModel Model;

		public ChargesWizard()
		{
			InitializeComponent();
			// The model instance comes from the XAML, so this cast only works after
			// InitializeComponent has run, and it throws if DataContext is of another type.
			Model = (ChargesWizardModel)DataContext;
			// Runs before the loads so the model already holds this page if it needs to reach it
			// while loading, for example through the public SetChargeEnabledState or
			// UncheckPackageService.
			Model.SetView( this );
			Model.GetCharges();
			Model.GetServiceLevels();
			Model.GetPackageTypes();
		}


		/// <summary>
		/// Saves everything through the model, unlike the per-tab save buttons further down.
		/// </summary>
		private void SaveAll( object sender, RoutedEventArgs e )
		{
			Model.SaveAll();
		}

		/// <summary>
		/// The check accepts any text that int.TryParse accepts, so "7" passes while "." and "a"
		/// fail.
		/// </summary>
		private bool ValidateStringAsNumber( string text )
		{
			int i;

			return int.TryParse( text, out i );
		}

		/// <summary>
		/// Looks the key up in application resources and casts the result to string, so a resource
		/// that is not a string throws here.
		/// </summary>
		public string FindStringResource( string name ) { return (string)Application.Current.TryFindResource( name ); }


		/// <summary>
		/// Walks the visual tree depth-first and yields each descendant of type T, a parent before
		/// its own children; a null root yields nothing.
		/// </summary>
		private IEnumerable<T> FindVisualChildren<T>( DependencyObject depObj ) where T : DependencyObject
		{
			if( depObj != null )
			{
				for( int i = 0; i < VisualTreeHelper.GetChildrenCount( depObj ); i++ )
				{
					DependencyObject child = VisualTreeHelper.GetChild( depObj, i );

					if( child != null && child is T children )
					{
						yield return children;
					}

					foreach( T childOfChild in FindVisualChildren<T>( child ) )
					{
						yield return childOfChild;
					}
				}
			}
		}

		#region Charges Tab

		private void BtnChargeEdit_Click( object sender, RoutedEventArgs e )
		{
			// The selected position is only meaningful against the non-override charges. The next
			// steps filter Model.Charges the same way, which assumes LbCharges lists exactly those
			// charges in that order.
			int index = LbCharges.SelectedIndex;
			if( index > -1 )
			{
				SetChargeEnabledState( true );
				List<Charge> Charges = Model.Charges.Where( C => C.IsOverride == false ).ToList();
				// Picks the charge by position, so a list box entry at position 2 maps to the
				// third non-override charge in Model.Charges.
				Model.SelectedCharge = Charges[index];
				Model.EditCharge();
			}
		}

		private void BtnChargeNew_Click( object sender, RoutedEventArgs e )
		{
			// Unlocks the editor before the model prepares a blank charge, the same order Edit
			// uses.
			SetChargeEnabledState( true );
			Model.NewCharge();
		}

		private void BtnChargeDelete_Click( object sender, RoutedEventArgs e )
		{
			int index = LbCharges.SelectedIndex;
			if( index > -1 )
			{
				List<Charge> Charges = Model.Charges.Where( C => C.IsOverride == false ).ToList();
				Model.SelectedCharge = Charges[index];

				string text = FindStringResource( "ChargesWizardChargesTabDeleteChargeTitle" );
				string message = FindStringResource( "ChargesWizardChargesTabDeleteChargeMessage" );
				message += "\n" + FindStringResource( "ChargesWizardChargesTabDeleteChargeMessage2" );

				// "@1" in the resource text is swapped for the selected charge's id before the
				// dialog is shown.
				message = message.Replace( "@1", Model.SelectedCharge.ChargeId );

				MessageBoxResult ret = MessageBox.Show( message, text, MessageBoxButton.YesNo, MessageBoxImage.Question );
				if( ret == MessageBoxResult.Yes )
				{
					// Deletion happens only on Yes; No leaves the selection set on the model but
					// changes nothing else.
					Model.DeleteCharge();
				}
			}
		}

		private void BtnChargeUp_Click( object sender, RoutedEventArgs e )
		{
			int index = LbCharges.SelectedIndex;
			if( index > -1 )
			{
				List<Charge> Charges = Model.Charges.Where( C => C.IsOverride == false ).ToList();
				Model.SelectedCharge = Charges[index];
				Model.MoveUp();
			}
		}

		private void BtnChargeDown_Click( object sender, RoutedEventArgs e )
		{
			int index = LbCharges.SelectedIndex;
			if( index > -1 )
			{
				List<Charge> Charges = Model.Charges.Where( C => C.IsOverride == false ).ToList();
				Model.SelectedCharge = Charges[index];
				Model.MoveDown();
			}
		}

		private void LbCharges_MouseDoubleClick( object sender, MouseButtonEventArgs e )
		{
			// Passes null sender and args, which BtnChargeEdit_Click never reads, so a
			// double-click acts exactly like the Edit button.
			BtnChargeEdit_Click( null, null );
		}

		private void BtnChargeUpdate_Click( object sender, RoutedEventArgs e )
		{
			// On success the editor is locked again; on failure it stays open so the user can
			// correct the fields.
			var (isError, errorText) = ValidateCharge();
			if( isError == false )
			{
				Model.UpdateCharge();
				SetChargeEnabledState( false );
			}
			else
			{
				string text = FindStringResource( "ChargesWizardChargesTabErrorsTitle" );
				string message = FindStringResource( "ChargesWizardChargesTabErrorsMessage" );

				// Each error goes on its own tab-indented line under the heading text; if both
				// fields are blank, two lines are listed.
				foreach( string line in errorText )
				{
					message += "\n\t" + line;
				}

				MessageBox.Show( message, text, MessageBoxButton.OK, MessageBoxImage.Error );
			}
		}

		private (bool isError, List<string> errorText) ValidateCharge()
		{
			// This start value is always overwritten below, so the result depends only on how many
			// errors were collected.
			bool isError = true;
			List<string> errorText = new List<string>();

			ChargesWizardModel model = DataContext as ChargesWizardModel;
			// Without a ChargesWizardModel context no checks run, the error list stays empty and
			// the charge counts as valid.
			if( model != null )
			{
				// Check to make sure they entered a charge ID
				if( Strings.IsNullOrWhiteSpace( model.SelectedChargeId ) )
				{
					errorText.Add( FindStringResource( "ChargesWizardChargesTabErrorMissingChargeId" ) );
				}

				// Check to make sure they entered a display text label
				if( Strings.IsNullOrWhiteSpace( model.SelectedChargeDisplayLabel ) )
				{
					errorText.Add( FindStringResource( "ChargesWizardChargesTabErrorMissingChargeLabel" ) );
				}
			}

			isError = errorText.Count > 0;

			return (isError, errorText);
		}

		private void BtnChargeCancel_Click( object sender, RoutedEventArgs e )
		{
			// Cancel only locks the editor when the context is a ChargesWizardModel, matching the
			// other DataContext-checked handlers.
			ChargesWizardModel model = DataContext as ChargesWizardModel;
			if( model != null )
			{
				model.CancelEditCharge();
				SetChargeEnabledState( false );
			}
		}

		private void BtnChargeSave_Click( object sender, RoutedEventArgs e )
		{
			ChargesWizardModel model = DataContext as ChargesWizardModel;
			if( model != null )
			{
				// Saves the charges tab only, while overrides have their own save button.
				model.SaveCharges();
			}
		}

		/// <summary>
		/// Locks or unlocks every charge editor control together. TbFormula is set disabled here in
		/// either case and only RbChargeFormula_Checked turns it on.
		/// </summary>
		public void SetChargeEnabledState( bool enabled )
		{
			RbChargeDefault.IsEnabled = enabled;
			RbChargeFormula.IsEnabled = enabled;
			CbPredefinedCharges.IsEnabled = enabled;
			TbChargeId.IsEnabled = enabled;
			TbDisplayLabel.IsEnabled = enabled;
			CbChargeType.IsEnabled = enabled;
			CbDisplayOptions.IsEnabled = enabled;
			TbDefault.IsEnabled = enabled;
			TbFormula.IsEnabled = false;
			TbMinimum.IsEnabled = enabled;
			TbMaximum.IsEnabled = enabled;
		}

		private void TbChargeId_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			// Setting Handled in the preview stage stops the key before the text box receives it,
			// so that character is never typed.
			if( !IsAlphanumeric( e.Key ) && e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Tab && ( e.Key < Key.End || e.Key > Key.Down ) )
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Only letter keys and the top-row digit keys pass, besides the editing and moving keys
		/// (Backspace, Delete, Tab, Home, End and the arrows) that the preview handler lets
		/// through; numpad digits and Shift are swallowed.
		/// </summary>
		private bool IsAlphanumeric( Key key ) { return ( key >= Key.A && key <= Key.Z ) || ( key >= Key.D0 && key <= Key.D9 ); }

		private void TbChargeId_TextChanged( object sender, TextChangedEventArgs e )
		{
			TextBox text = (TextBox)sender;
			int selectionStart = text.SelectionStart;
			// Remembers the caret position before the text is replaced and puts it back
			// afterwards, because assigning Text moves the caret.
			text.Text = System.Text.RegularExpressions.Regex.Replace( text.Text, @"0-9a-zA-Z", "" );
			text.SelectionStart = selectionStart;
		}

		private void TbDefault_PreviewTextInput( object sender, TextCompositionEventArgs e )
		{
			// "." is let through on its own because int.TryParse rejects it, and digits pass the
			// check. Each piece of input is tested alone, so the box's whole text is never parsed
			// here.
			if( e.Text == "." )
			{
				e.Handled = false;
			}
			else if( !ValidateStringAsNumber( e.Text ) )
			{
				e.Handled = true;
			}
		}

		private void LbCharges_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			ChargesWizardModel model = DataContext as ChargesWizardModel;
			if( model != null )
			{
				try
				{
					// Items are expected to be strings of the form "[ID] ...". For "[FUEL] Fuel
					// surcharge", splitting on ']' gives "[FUEL", and removing '[' and trimming
					// leaves "FUEL".
					string item = (string)LbCharges.SelectedItem;
					if( Strings.IsNotNullOrWhiteSpace( item ) )
					{
						string[] parts = item.Split( ']' );

						string id = parts[0].Replace( "[", "" ).Trim();

						// Searches all of Model.Charges, overrides included, and takes the first
						// charge with that id; when nothing matches, nothing is loaded.
						Charge charge = model.Charges.Where( C => C.ChargeId == id ).FirstOrDefault();
						if( charge != null )
						{
							model.LoadCharge( charge, false );
						}
					}
				}
				catch( Exception ex )
				{
					// A non-string SelectedItem makes the cast throw; the exception is only logged
					// and the displayed charge stays as it was.
					Logging.WriteLogLine( $"DEBUG {ex.ToString()}" );
				}
			}
		}

		#region Radio Buttons
		public void RbChargeDefault_Checked( object sender, RoutedEventArgs e )
		{
			ChargesWizardModel model = DataContext as ChargesWizardModel;

			// The null checks cover a Checked event that fires while InitializeComponent is still
			// running, before later named controls are assigned. Gating on model.IsEnabled limits
			// the change to editing mode.
			if( model != null && model.IsEnabled )
			{
				if( TbDefault != null )
				{
					TbDefault.IsEnabled = true;
				}
				if( RbChargeFormula != null )
				{
					// Clears the other radio button by hand and records the choice in the two
					// model flags, so only one of default or formula counts as selected.
					RbChargeFormula.IsChecked = false;
				}
				if( TbFormula != null )
				{
					TbFormula.IsEnabled = false;
				}
				model.IsDefaultSelected = true;
				model.IsFormulaSelected = false;
			}
		}

		public void RbChargeFormula_Checked( object sender, RoutedEventArgs e )
		{
			ChargesWizardModel model = DataContext as ChargesWizardModel;

			// Mirror of RbChargeDefault_Checked with the roles reversed: the formula box is
			// unlocked and the default box locked.
			if( model != null && model.IsEnabled )
			{
				if( TbFormula != null )
				{
					TbFormula.IsEnabled = true;
				}
				if( RbChargeDefault != null )
				{
					RbChargeDefault.IsChecked = false;
				}
				if( TbDefault != null )
				{
					TbDefault.IsEnabled = false;
				}
				model.IsDefaultSelected = false;
				model.IsFormulaSelected = true;
			}
		}

		#endregion

		private void BtnEditChargeFormula_Click( object sender, RoutedEventArgs e )
		{
			ChargesWizardModel model = DataContext as ChargesWizardModel;
			if( model != null )
			{
				// The dialog opens on the current formula. An empty result is treated as no
				// change, so the formula and its tooltip keep their old values.
				string newFormula = new EditChargesFormulaWindow( Application.Current.MainWindow ).ShowEditChargesFormulaWindow( model.SelectedFormula );
				if( newFormula != string.Empty )
				{
					Logging.WriteLogLine( $"New formula: {newFormula}" );
					model.SelectedFormula = newFormula;
					// The tooltip shows the whole formula, which may be too long to read in the
					// box itself.
					TbFormula.ToolTip = newFormula;
				}
			}
		}
		#endregion


		#region Override Tab

		private void SetOverrideEnabledState( bool enabled )
		{
			CbOverrideCharge.IsEnabled = enabled;
			// The charge combo selection is cleared on both enable and disable, so every edit or
			// new override starts from no selected charge.
			CbOverrideCharge.SelectedIndex = -1;
			TbOverrideDefault.IsEnabled = enabled;
			RbSelectOverridePackage.IsEnabled = enabled;
			RbSelectOverrideService.IsEnabled = enabled;
			// Only disabling clears all four radio buttons, so the next edit starts with none of
			// them chosen.
			if( enabled == false )
			{
				RbOverrideDefault.IsChecked = false;
				RbOverrideFormula.IsChecked = false;
				RbSelectOverridePackage.IsChecked = false;
				RbSelectOverrideService.IsChecked = false;
			}
		}

		private void BtnOverridesEdit_Click( object sender, RoutedEventArgs e )
		{
			ChargesWizardModel model = DataContext as ChargesWizardModel;
			if( model != null )
			{
				// Same position-to-charge mapping as the charges tab, but over override charges,
				// so LbOverrides must list those charges in Model.Charges order.
				List<Charge> Charges = model.Charges.Where( C => C.IsOverride == true ).ToList();
				int index = LbOverrides.SelectedIndex;
				if( index > -1 )
				{
					// Runs before OverridesEdit, so the combo reset in SetOverrideEnabledState
					// happens before the model fills in the edit and not after it.
					SetOverrideEnabledState( true );
					model.SelectedOverrideChargeObject = Charges[index];
					model.OverridesEdit();
				}
			}
		}

		private void BtnOverridesNew_Click( object sender, RoutedEventArgs e )
		{
			ChargesWizardModel model = DataContext as ChargesWizardModel;
			if( model != null )
			{
				SetOverrideEnabledState( true );
				model.OverridesNewOverride();
			}
		}

		private void BtnOverridesDelete_Click( object sender, RoutedEventArgs e )
		{
			ChargesWizardModel model = DataContext as ChargesWizardModel;
			if( model != null )
			{
				int index = LbOverrides.SelectedIndex;
				if( index > -1 )
				{
					List<Charge> Charges = model.Charges.Where( C => C.IsOverride == true ).ToList();
					model.SelectedOverrideChargeObject = Charges[index];

					string text = FindStringResource( "ChargesWizardOverridesTabDeleteOverrideTitle" );
					string message = FindStringResource( "ChargesWizardOverridesTabDeleteOverrideMessage" );
					message += "\n" + FindStringResource( "ChargesWizardOverridesTabDeleteOverrideMessage2" );

					// "@1" becomes the selected override's charge id, as in the charge delete
					// prompt.
					message = message.Replace( "@1", model.SelectedOverrideChargeObject.ChargeId );

					MessageBoxResult ret = MessageBox.Show( message, text, MessageBoxButton.YesNo, MessageBoxImage.Question );
					if( ret == MessageBoxResult.Yes )
					{
						model.DeleteOverride();
					}
				}
			}
		}

		private void BtnOverridesUp_Click( object sender, RoutedEventArgs e ) { }

		private void BtnOverridesDown_Click( object sender, RoutedEventArgs e ) { }

		private void LbOverrides_MouseDoubleClick( object sender, MouseButtonEventArgs e )
		{
			// Passes null sender and args, which the edit handler does not read, so a double-click
			// acts like the Edit button.
			BtnOverridesEdit_Click( null, null );
		}

		private void BtnOverridesSave_Click( object sender, RoutedEventArgs e )
		{
			Model.SaveOverrides();
		}

		private void BtnOverridesUpdate_Click( object sender, RoutedEventArgs e )
		{
			// An override needs a charge id plus either a package type or a service level; a null
			// from an unselected combo counts as none.
			if( Model.SelectedOverrideChargeId.IsNotNullOrEmpty()
			&& ( Model.SelectedOverridePackage.IsNotNullOrEmpty()
			|| Model.SelectedOverrideService.IsNotNullOrEmpty() ) )
			{
				// The override is committed to the model first and only then are the editor
				// controls locked.
				Model.UpdateOverrideChargeObject();
				SetOverrideEnabledState( false );
			}
			else
			{
				string text = FindStringResource( "ChargesWizardOverridesTabErrorsTitle" );
				string message = FindStringResource( "ChargesWizardOverridesTabErrorsMessage" );

				MessageBox.Show( message, text, MessageBoxButton.OK, MessageBoxImage.Error );
			}
		}

		private void BtnOverridesCancel_Click( object sender, RoutedEventArgs e )
		{
			Model.CancelEditOverride();
			// Clearing the list selection raises LbOverrides_SelectionChanged with a null item,
			// which loads nothing.
			LbOverrides.SelectedIndex = -1;
			SetOverrideEnabledState( false );
		}

		/// <summary>
		/// Same filter as TbDefault: "." and input that int.TryParse accepts get through, anything
		/// else is dropped.
		/// </summary>
		private void TbOverrideDefault_PreviewTextInput( object sender, TextCompositionEventArgs e )
		{
			if( e.Text == "." )
			{
				e.Handled = false;
			}
			else if( !ValidateStringAsNumber( e.Text ) )
			{
				e.Handled = true;
			}
		}

		private void RbSelectOverridePackage_Checked( object sender, RoutedEventArgs e )
		{
			// Unlocks the package combo and marks package as the override's target in the model.
			Model.IsPackageComboEnabled = true;
			Model.IsSelectPackageChecked = true;
		}

		private void RbSelectOverridePackage_Unchecked( object sender, RoutedEventArgs e )
		{
			// Sets IsChecked itself so UncheckPackageService, which calls this with null
			// arguments, really clears the radio button; when the event fires on its own, the
			// button is already unchecked.
			RbSelectOverridePackage.IsChecked = false;
			Model.IsPackageComboEnabled = false;
			Model.IsSelectPackageChecked = false;
		}

		private void RbSelectOverrideService_Checked( object sender, RoutedEventArgs e )
		{
			Model.IsServiceComboEnabled = true;
			// Choosing a service clears the package flag, so IsSelectPackageChecked tells which of
			// the two targets is in use.
			Model.IsSelectPackageChecked = false;
		}

		private void RbSelectOverrideService_Unchecked( object sender, RoutedEventArgs e )
		{
			RbSelectOverrideService.IsChecked = false;
			Model.IsServiceComboEnabled = false;
		}

		/// <summary>
		/// Public so code holding this page can clear both target choices and lock both combos in
		/// one call.
		/// </summary>
		public void UncheckPackageService()
		{
			RbSelectOverridePackage_Unchecked( null, null );
			RbSelectOverrideService_Unchecked( null, null );
		}

		private void RbOverrideDefault_Checked( object sender, RoutedEventArgs e )
		{
			// Checks Model for null because this field is assigned only after InitializeComponent,
			// when a Checked event may already have fired. Acts only while override editing is
			// enabled.
			if( Model != null && Model.IsOverrideEnabled )
			{
				if( TbOverrideDefault != null )
				{
					TbOverrideDefault.IsEnabled = true;
				}
				if( RbOverrideFormula != null )
				{
					RbOverrideFormula.IsChecked = false;
				}
				if( TbOverrideFormula != null )
				{
					TbOverrideFormula.IsEnabled = false;
				}
				Model.IsOverrideDefaultSelected = true;
				Model.IsOverrideFormulaSelected = false;
			}
		}

		private void RbOverrideFormula_Checked( object sender, RoutedEventArgs e )
		{
			// Counterpart of RbOverrideDefault_Checked: the formula box is unlocked, the default
			// box locked and the model flags swapped.
			if( Model != null && Model.IsOverrideEnabled )
			{
				if( TbOverrideFormula != null )
				{
					TbOverrideFormula.IsEnabled = true;
				}
				if( TbOverrideDefault != null )
				{
					TbOverrideDefault.IsEnabled = false;
				}
				if( RbOverrideDefault != null )
				{
					RbOverrideDefault.IsChecked = false;
				}
				Model.IsOverrideDefaultSelected = false;
				Model.IsOverrideFormulaSelected = true;
			}
		}

		private void BtnEditOverrideFormula_Click( object sender, RoutedEventArgs e )
		{
			// Same dialog flow as the charge formula: an empty result keeps Model.OverrideFormula
			// and its tooltip unchanged.
			string newFormula = new EditChargesFormulaWindow( Application.Current.MainWindow ).ShowEditChargesFormulaWindow( Model.OverrideFormula );
			if( newFormula != string.Empty )
			{
				Logging.WriteLogLine( $"New formula: {newFormula}" );
				Model.OverrideFormula = newFormula;
				TbOverrideFormula.ToolTip = newFormula;
			}
		}

		private void LbOverrides_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			ChargesWizardModel model = DataContext as ChargesWizardModel;
			if( model != null )
			{
				try
				{
					string item = (string)LbOverrides.SelectedItem;
					if( Strings.IsNotNullOrWhiteSpace( item ) )
					{
						// Override items are expected as "(ID) ...". For "(FUEL) Rush", splitting
						// on ')' and removing '(' gives "FUEL".
						string[] parts = item.Split( ')' );

						string id = parts[0].Replace( "(", "" ).Trim();

						Charge charge = model.Charges.Where( C => C.ChargeId == id ).FirstOrDefault();
						if( charge != null )
						{
							// A row picked from the list is shown read-only. The model's editing
							// flags are cleared and the editor controls are locked directly, so
							// viewing an override never starts an edit.
							model.SelectedOverrideChargeObject = charge;
							model.LoadOverride( false );
							model.IsOverrideEnabled = false;
							model.IsEditingOverride = false;
							CbOverrideCharge.IsEnabled = false;
							CbOverridePackage.IsEnabled = false;
							CbOverrideService.IsEnabled = false;
							TbOverrideDefault.IsEnabled = false;
							TbOverrideFormula.IsEnabled = false;
						}
					}
				}
				catch( Exception ex )
				{
					// Cast and lookup failures are only logged, as on the charges tab.
					Logging.WriteLogLine( $"DEBUG {ex.ToString()}" );
				}
			}
		}

		#endregion
	}
}
