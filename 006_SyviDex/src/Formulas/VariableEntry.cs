/*
 * Holds a variable name paired with a user-entered value, used as one row of
 * FormulaViewModel.Variables; only Value raises PropertyChanged, and setting Name does not notify.
 */
using System.ComponentModel;
using System.Dynamic;
using System.Runtime.CompilerServices;
using CommandViewModel;
using JetBrains.Annotations;
using Ids;
using Protocol.Data;
using XamlViewModel.Wpf;
using AzureRemoteService;

namespace SyviDex.Formulas
{
    #region variables

    public class VariableEntry : INotifyPropertyChanged
    {
        #region dependent properties

        public string Name { get; set; }

        public string Value
        {
            get => _Value;
            set
            {
                _Value = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region runtime data

        private string _Value = null;

        #endregion

        #region normal methods

        public VariableEntry(string name)
        {
            Name = name;
            // Goes through the setter, so every entry starts with an empty string rather than the
            // field's initial null.
            Value = "";
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }

    #endregion
}
