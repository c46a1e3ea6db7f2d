/*
 * Wraps a printer record with a Selected flag that notifies bound views on each set, and sets that
 * flag at construction by comparing the printer's name with the given current printer name;
 * PrinterList is a plain list of these wrappers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EvraVex.SelectPrinterWindow
{
    public class SelectedPrinter : PrinterInfo, INotifyPropertyChanged
    {
        bool _Selected;
        public bool Selected
        {
            get => _Selected; set
            {
                _Selected = value;
                // CallerMemberName fills in "Selected"; the event is raised even when the value
                // did not change.
                OnPropertyChanged();
            }
        }
        public SelectedPrinter Self => this;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal SelectedPrinter() { }
        internal SelectedPrinter(PrinterInfo p, string currentPrinter) : base(p)
        {
            Selected = p.Name == currentPrinter;
        }
    }

    class PrinterList : System.Collections.Generic.List<SelectedPrinter>
    {
    }
}
