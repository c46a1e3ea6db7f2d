using System.Linq;
using System.Windows.Controls;

namespace ViewModels._Ids.Backup {
	/// <summary>
	/// Interaction logic for BackupRestore.xaml
	/// </summary>
	public partial class BackupRestore : Page {
		public BackupRestore() {
			InitializeComponent();
		}

		/// <summary>
		/// A list box's selection cannot be bound, so it is handed to the model here.
		/// </summary>
		private void BackupList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (DataContext is BackupRestoreModel Model)
				Model.SelectedBackups = BackupList.SelectedItems.Cast<string>().ToList();
		}
	}
}
