/*
 * View model for the error dialog with a Title and a Text. Title is filled at construction from
 * the Globals dictionary entry keyed "Error".
 */
using Utils;

using XamlViewModel.Wpf;

namespace ViewModels.Dialogues {
	public class ErrorModel : ViewModelBase {
		public string Title {
			get => this.Get(() => this.Title, "Default Text");
			set => this.Set(() => this.Title, value);
		}

		public string Text {
			get => this.Get(() => this.Text, "Default Text");
			set => this.Set(() => this.Text, value);
		}

		public ErrorModel() {
			this.Title = Globals.Dictionary.AsString("Error");
		}
	}
}
