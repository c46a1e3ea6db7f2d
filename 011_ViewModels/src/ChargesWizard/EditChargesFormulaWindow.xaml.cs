/*
 * Code-behind for a modal window that edits a charge formula through an
 * EditChargesFormulaWindowModel data context. ShowEditChargesFormulaWindow loads any non-empty
 * formula into the model and shows the dialog. It returns the model's built formula after Save, or
 * an empty string after Cancel, which also resets NewFormula to CurrentFormula. Test calls the
 * model's TestFormula.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ViewModels.ChargesWizard
{
   public partial class EditChargesFormulaWindow
   {
      #region access
      public string ShowEditChargesFormulaWindow(string currentFormula) {
         if(DataContext is EditChargesFormulaWindowModel vm) {
            if (currentFormula is not null && currentFormula.Length>0) {
               vm.CurrentFormula = currentFormula;
               vm.LoadFormula(currentFormula);
            }

            ShowDialog();
            if (!Cancelled) {
               currentFormula = vm.BuildFormula();
            } else {
               currentFormula = string.Empty;
            }
         }

         // Without the expected data context no dialog is shown and the input comes back
         // unchanged.
         return currentFormula;

      }

      /// <summary>
      /// Marks the typed text handled, and so rejected, when its last character is neither a digit
      /// nor a period.
      /// </summary>
      public void EnsureDecimal(object sender, TextCompositionEventArgs e) {
         string last = e.Text.Substring(e.Text.Length-1);
         if(!Char.IsDigit(e.Text,e.Text.Length-1)&&!last.Equals(".")) {
            e.Handled = true;
         }
      }
      #endregion

      #region constructor
      public EditChargesFormulaWindow(Window owner) {
         InitializeComponent();
         Owner = owner;
      }
      #endregion

      #region event consumer
      private void BtnSave_Click(object sender, RoutedEventArgs e) {
         Close();
      }

      private void BtnCancel_Click(object sender, RoutedEventArgs e) {
         Cancelled = true;
         if (DataContext is EditChargesFormulaWindowModel vm) vm.NewFormula = vm.CurrentFormula;
         Close();
      }

      private bool Cancelled;

      private void BtnTest_Click(object sender, RoutedEventArgs e) {
         if(this.DataContext is EditChargesFormulaWindowModel vm) {
            vm.TestFormula();
         }
      }
      #endregion
   }
}
