using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data;
using Utils;

namespace ViewModels._Ids.Backup {
	/// <summary>
	/// Lists the server's backups and backs up, restores (or test-restores) and deletes them. A
	/// backup or restore runs as a server process; the screen stays busy until it has finished.
	/// </summary>
	public class BackupRestoreModel : XamlViewModel.Wpf.ViewModelBase {
		public ObservableCollection<string> Backups {
			get => Get(() => Backups, new ObservableCollection<string>());
			set => Set(() => Backups, value);
		}

		public IList<string> SelectedBackups {
			get => Get(() => SelectedBackups, new List<string>() as IList<string>);
			set => Set(() => SelectedBackups, value);
		}

		public string BackupName {
			get => Get(() => BackupName, "");
			set => Set(() => BackupName, value);
		}

		/// <summary>
		/// A test restore is the default, as in the protocol.
		/// </summary>
		public bool IsTestRestore {
			get => Get(() => IsTestRestore, true);
			set => Set(() => IsTestRestore, value);
		}

		public bool ShowBusy {
			get => Get(() => ShowBusy, false);
			set => Set(() => ShowBusy, value);
		}

		public bool EnableBackup {
			get => Get(() => EnableBackup, false);
			set => Set(() => EnableBackup, value);
		}

		public bool EnableRestore {
			get => Get(() => EnableRestore, false);
			set => Set(() => EnableRestore, value);
		}

		public bool EnableDelete {
			get => Get(() => EnableDelete, false);
			set => Set(() => EnableDelete, value);
		}

		protected override void OnInitialised() {
			base.OnInitialised();
			if (!IsInDesignMode)
				Execute_Refresh();
		}

		[DependsUpon(nameof(BackupName))]
		[DependsUpon(nameof(SelectedBackups))]
		[DependsUpon(nameof(ShowBusy))]
		public void WhenSelectionChanges() {
			EnableBackup = !ShowBusy && BackupName.IsNotNullOrWhiteSpace();
			// A restore takes exactly one backup; delete takes any number.
			EnableRestore = !ShowBusy && SelectedBackups.Count == 1;
			EnableDelete = !ShowBusy && SelectedBackups.Count > 0;
		}

		public async void Execute_Refresh() {
			BackupList List = await Azure.Client.RequestBackupList();
			Backups = new ObservableCollection<string>((List ?? new BackupList()).OrderBy(B => B));
			SelectedBackups = new List<string>();
		}

		public async void Execute_Backup() {
			await Run(new Protocol.Data.BackupRestore { IsRestore = false, Name = BackupName.Trim() });
			BackupName = "";
		}

		public async void Execute_Restore() {
			if (SelectedBackups.Count == 1 && Globals.Dialogues.Confirm.Show("BackupRestoreConfirmRestore"))
				await Run(new Protocol.Data.BackupRestore { IsRestore = true, Name = SelectedBackups[0], IsTestRestore = IsTestRestore });
		}

		public async void Execute_Delete() {
			if (SelectedBackups.Count > 0 && Globals.Dialogues.Confirm.Show("BackupRestoreConfirmDelete")) {
				BackupList List = new BackupList();
				List.AddRange(SelectedBackups);
				await Azure.Client.RequestDeleteBackups(List);
				Execute_Refresh();
			}
		}

		/// <summary>
		/// Starts the server process and polls it every 10 seconds until it stops running.
		/// </summary>
		private async Task Run(Protocol.Data.BackupRestore request) {
			ShowBusy = true;
			try {
				long Pid = await Azure.Client.RequestBackupRestore(request);
				while (await Azure.Client.RequestIsProcessRunning(Pid))
					await Task.Delay(10000);
			}
			finally {
				ShowBusy = false;
			}
			Execute_Refresh();
		}
	}
}
