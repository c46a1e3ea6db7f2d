using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ViewModels._Ids {
	public class IdsCreateWizard : Page, IComponentConnector {
        private bool _contentLoaded;

        public IdsCreateWizard() => InitializeComponent();

        [System.Diagnostics.DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded)
                return;
            _contentLoaded = true;

            Application.LoadComponent(this, new System.Uri("/ViewModels;component/_ids/idscreatewizard.xaml", System.UriKind.Relative));
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target) => _contentLoaded = true;
    }
}
