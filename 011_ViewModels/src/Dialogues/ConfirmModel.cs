/*
 * View model holding the prompt text that the confirmation dialog shows.
 */
using XamlViewModel.Wpf;

namespace ViewModels.Dialogues {
	public class ConfirmModel : ViewModelBase {
		public string Text {
			get => this.Get(() => this.Text, "Default Text");
			set => this.Set(() => this.Text, value);
		}
	}
}
