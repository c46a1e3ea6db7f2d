/*
 * Drives a three-step carrier creation wizard with company, administrator and summary steps. Every
 * change of State reruns WhenStateChanges, which hides all pages and disables all buttons, then
 * shows the page and enables the buttons for that step. Next is enabled only when the current
 * step's fields are non-blank, and this is rechecked as those fields change. Execute asks the
 * server to create the carrier, polls that server process until it stops, and on success signs the
 * user out.
 */
using System.Threading.Tasks;

namespace ViewModels._Ids {
	public class IdsCreateWizardViewModel : XamlViewModel.Wpf.ViewModelBase {
		public enum STATE {
			COMPANY_PAGE,
			ADMIN_PAGE,
			SUMMARY
		}

		public bool ShowBusy {
			get => Get(() => ShowBusy, false);
			set => Set(() => ShowBusy, value);
		}

		public STATE State {
			get => Get(() => State, STATE.COMPANY_PAGE);
			set => Set(() => State, value);
		}

		public bool CompanyPageVisible {
			get => Get(() => CompanyPageVisible, true);
			set => Set(() => CompanyPageVisible, value);
		}

		public bool AdminPageVisible {
			get => Get(() => AdminPageVisible, false);
			set => Set(() => AdminPageVisible, value);
		}

		public bool SummaryPageVisible {
			get => Get(() => SummaryPageVisible, false);
			set => Set(() => SummaryPageVisible, value);
		}

		public bool PreviousButtonEnabled {
			get => Get(() => PreviousButtonEnabled, false);
			set => Set(() => PreviousButtonEnabled, value);
		}

		public bool NextButtonEnabled {
			get => Get(() => NextButtonEnabled, false);
			set => Set(() => NextButtonEnabled, value);
		}

		public bool ExecuteButtonEnabled {
			get => Get(() => ExecuteButtonEnabled, false);
			set => Set(() => ExecuteButtonEnabled, value);
		}

		public string CarrierId {
			get => Get(() => CarrierId, "");
			set => Set(() => CarrierId, value);
		}

		public string AdministratorId {
			get => Get(() => AdministratorId, "");
			set => Set(() => AdministratorId, value);
		}

		public string AdministratorPassword {
			get => Get(() => AdministratorPassword, "");
			set => Set(() => AdministratorPassword, value);
		}

		protected override void OnInitialised() {
			base.OnInitialised();
            State = STATE.COMPANY_PAGE;
            // The carrier id field is prefilled from the current company name.
            CarrierId = Globals.Security.CarrierId;
		}

		/// <summary>
		/// Rechecked whenever any of the three fields changes. State picks which fields count, so
		/// on the summary step Next stays disabled.
		/// </summary>
		[DependsUpon350(nameof(CarrierId))]
		[DependsUpon350(nameof(AdministratorId))]
		[DependsUpon350(nameof(AdministratorPassword))]
		public void EnableNext() => NextButtonEnabled =
			State switch {
				STATE.COMPANY_PAGE => global::Utils.Strings.IsNotNullOrWhiteSpace(CarrierId),
				STATE.ADMIN_PAGE => global::Utils.Strings.IsNotNullOrWhiteSpace(AdministratorId)
									&& global::Utils.Strings.IsNotNullOrWhiteSpace(AdministratorPassword),
				_ => false
			};

		public void EnableExecute() {
		}

		/// <summary>
		/// Steps move by adding or subtracting one from the enum, which relies on the declared
		/// order COMPANY_PAGE, ADMIN_PAGE, SUMMARY. The Next and Previous buttons are enabled only
		/// where a neighbouring step exists.
		/// </summary>
		public void Execute_Next() => State += 1;

		public void Execute_Previous() => State -= 1;

        public void Execute_Execute() {
            ShowBusy = true;
			Task.Run(async () => {
				bool Created = false;
				try {
					long Pid = await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestCreateCarrier(CarrierId, AdministratorId, AdministratorPassword);

					// The first status check comes after a 10-second sleep, and Thread.Sleep holds
					// a pool thread for the whole wait. The loop ends once the server reports the
					// process as no longer running.
					do {
						System.Threading.Thread.Sleep(10000);
					} while (await ((Ids.IdsClient)AzureRemoteService.Azure.Client).RequestIsProcessRunning(Pid));
					Created = true;
				}
				catch (System.Exception ex) {
					// Errors are shown on the UI thread, and Created stays false, so no sign-out
					// follows.
					Dispatcher.Invoke(() => System.Windows.MessageBox.Show(ex.Message));
				}
				finally {
					// Runs on the UI thread in every case, clearing the busy flag and signing out
					// only after a completed creation.
					Dispatcher.Invoke(() => {
						ShowBusy = false;
						if (Created)
							Globals.Login.SignOut();
					});
				}
			});
		}

		[DependsUpon(nameof(State))]
		public void WhenStateChanges() {
			// Everything is reset first, so exactly one page is visible and only the buttons for
			// that step are enabled.
			PreviousButtonEnabled = false;
			NextButtonEnabled = false;
			ExecuteButtonEnabled = false;

			CompanyPageVisible = false;
			AdminPageVisible = false;
			SummaryPageVisible = false;

			switch (State) {
				case STATE.COMPANY_PAGE: {
					CompanyPageVisible = true;
					EnableNext();
					break;
				}
				case STATE.ADMIN_PAGE: {
					AdminPageVisible = true;
					PreviousButtonEnabled = true;
					EnableNext();
					break;
				}
				case STATE.SUMMARY: {
					SummaryPageVisible = true;
					ExecuteButtonEnabled = true;
					PreviousButtonEnabled = true;
					break;
				}
			}
		}
	}
}
