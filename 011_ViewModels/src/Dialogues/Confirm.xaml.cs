/*
 * Modal yes/no prompt owned by a given window, or by the application's main window. The text is
 * stored by the constructor, copied into the ConfirmModel data context on load, and each button
 * closes the dialog with true or false.
 */
using Utils;
using Utils.Windows;
using XamlViewModel.Wpf;

using System.Windows;

namespace ViewModels.Dialogues {
	/// <summary>
	/// Interaction logic for Confirm.xaml
	/// </summary>
	public partial class Confirm : Window {
		readonly string Text;

		/// <summary>
		/// Closing the window without either button gives a null result, which this maps to false.
		/// </summary>
		public new bool ShowDialog() => base.ShowDialog() ?? false;

		public Confirm(Window owner, string text) {
			this.Text = text;
			this.Owner = owner;
			this.InitializeComponent();
		}

		public Confirm(string text) : this(Application.Current.MainWindow, text) {
		}

		void Window_Loaded(object sender, RoutedEventArgs e) {
			var ViewModel = this.DataContext as ConfirmModel;
			if(ViewModel != null) ViewModel.Text = this.Text;
		}

		void Button_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = true;
		}

		void Button_Click_1(object sender, RoutedEventArgs e) {
			this.DialogResult = false;
		}
	}
}
