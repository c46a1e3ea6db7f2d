/*
 * Modal message window whose single button sets DialogResult to true, which closes it. ShowDialog
 * discards the base nullable result.
 */
using System.Windows;

namespace ViewModels.Dialogues {
	/// <summary>
	/// Interaction logic for Inform.xaml
	/// </summary>
	public partial class Inform : Window {
		public new void ShowDialog() => base.ShowDialog();

		public Inform() {
			this.InitializeComponent();
		}

		void Button_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = true;
		}
	}
}
