using System.Windows;

namespace ViewModels.Dialogues {
	/// <summary>
	/// Interaction logic for Error.xaml
	/// </summary>
	public partial class Error : Window {
		public Error() {
			this.InitializeComponent();
		}

		/// <summary>
		/// Close rather than DialogResult, so this works whether or not the window was shown
		/// modally.
		/// </summary>
		void Button_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}
	}
}
