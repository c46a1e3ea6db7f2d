/*
 * View model holding the message text for the information dialog.
 */
using XamlViewModel.Wpf;

namespace ViewModels.Dialogues {
	public class InformModel : ViewModelBase {
		public string Text {
			get => this.Get(() => this.Text, "Default Text");
			set => this.Set(() => this.Text, value);
		}
	}
}
