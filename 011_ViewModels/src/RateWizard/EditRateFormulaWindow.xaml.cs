using System.Windows;

namespace ViewModels.RateWizard
{
	/// <summary>
	/// Interaction logic for EditRateFormulaWindow.xaml
	/// </summary>
	public partial class EditRateFormulaWindow : Window
	{
		private bool Saved;

		public EditRateFormulaWindow(Window owner)
		{
			InitializeComponent();
			Owner = owner;
		}

		/// <summary>
		/// Returns the formula built in the window on Save, or an empty string when the window is
		/// cancelled or closed.
		/// </summary>
		public string ShowEditRateFormulaWindow(string currentFormula)
		{
			string Result = string.Empty;
			if (DataContext is EditRateFormulaWindowModel Model)
			{
				if (!string.IsNullOrEmpty(currentFormula))
				{
					Model.CurrentFormula = currentFormula;
					Model.LoadFormula();
				}

				ShowDialog();
				if (Saved)
				{
					Model.BuildFormula();
					Result = Model.NewFormula;
				}
			}
			return Result;
		}

		private void BtnSave_Click(object sender, RoutedEventArgs e)
		{
			Saved = true;
			Close();
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void BtnTest_Click(object sender, RoutedEventArgs e)
		{
			if (DataContext is EditRateFormulaWindowModel Model)
			{
				Model.BuildFormula();
				TbTestResult.Text = Model.EvaluateFormula(Model.NewFormula, Model.TestPieces, Model.TestWeight, Model.TestMileage, Model.IsResultValueChecked).ToString("0.00");
			}
		}
	}
}
