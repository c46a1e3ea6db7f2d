/*
 * Backs a formula editor that holds an expression, a data type and a list of named variables, and
 * evaluates the expression on the server through the shared Azure client. A DataType change maps
 * the enum to the server's type string in Type. It then fetches that type's variable names into
 * Variables, which the user fills in. Execute_Test later sends Type, the variable values and the
 * expression together, and shows the returned value and errors. Expression changes go out through
 * OnFormulaChange so the hosting control can update its bound Formula.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using CommandViewModel;
using Ids;
using Protocol.Data;
using Utils;
using XamlViewModel.Wpf;
using AzureRemoteService;
namespace SyviDex.Formulas
{
    using System.Linq;

    #region view model

    public class FormulaViewModel : ViewModelBase
    {
        #region normal properties

        public string TestResult
        {
            get => Get(() => TestResult, "");
            set => Set(() => TestResult, value);
        }

        public string Errors
        {
            get => Get(() => Errors, "");
            set => Set(() => Errors, value);
        }

        public string Expression
        {
            get => Get(() => Expression, "");
            set => Set(() => Expression, value);
        }

        public Formulas.DATA_TYPE DataType
        {
            get => Get(() => DataType, Formulas.DATA_TYPE.UNSET);
            set => Set(() => DataType, value);
        }

        #endregion

        #region dependent properties

        public ObservableCollection<VariableEntry> Variables
        {
            get => Get(() => Variables, new ObservableCollection<VariableEntry>());
            set => Set(() => Variables, value);
        }

        #endregion

        #region normal properties

        public ICommand Test => Commands["Test"];

        #endregion

        #region runtime data

        /// <summary>
        /// Server-side type name chosen by WhenDataTypeChanges and sent by Execute_Test; it stays
        /// empty for UNSET, so a test run before a data type is chosen sends an empty DataType.
        /// </summary>
        private string Type = "";
        /// <summary>
        /// Set by the hosting control; while it is null, expression changes are not passed on.
        /// </summary>
        public Action<string> OnFormulaChange;

        #endregion

        #region command executors

        public async void Execute_Test()
        {
            if (!IsInDesignMode)
            {
                // Variable names become dictionary keys, so two entries with the same name make
                // ToDictionary throw before any request is sent.
                FormulaResult Result = await ((IdsClient) Azure.Client).RequestEvaluateFormula(new EvaluateFormula
                {
                    DataType = Type,
                    Variables = Variables.Select(V => V).ToDictionary(entry => entry.Name, entry => entry.Value),
                    Expression = Expression
                });
                // Formatted with the invariant culture so the shown value does not vary with the
                // user's locale settings.
                TestResult = Result.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                StringBuilder Errs = new StringBuilder();
                // Each error is trimmed and ended with CRLF, and the final Trim drops the last
                // CRLF: errors " a " and "b" give "a\r\nb".
                foreach (string E in Result.ErrorList) Errs.Append(E.Trim() + "\r\n");
                Errors = Errs.ToString().Trim();
            }
        }

        #endregion

        #region dependent property handlers

        [DependsUpon250(nameof(Expression))]
        public void WhenExpressionChanges()
        {
            // The callback runs on the UI thread because the hosting control sets a dependency
            // property inside it.
            Dispatcher.Invoke(() =>
            {
                OnFormulaChange?.Invoke(Expression);
            });
        }

        [DependsUpon(nameof(DataType))]
        public async void WhenDataTypeChanges()
        {
            switch (DataType)
            {
                case Formulas.DATA_TYPE.SHIFT:
                    Type = "SHIFT";
                    break;
                case Formulas.DATA_TYPE.TRIP:
                    Type = "TRIP";
                        break;
                default:
                    Type = "";
                    break;
            }

            if (!IsInDesignMode)
            {
                // For UNSET no request is made, and the previous Variables list is left as it is.
                if (Type.IsNotNullOrWhiteSpace())
                {
                    FormulaVariables Vars = await ((IdsClient) Azure.Client).RequestGetFormulaVariables(Type);
                    // Each returned name becomes a new entry with an empty value, and the whole
                    // collection is replaced, so values typed for the previous type are dropped.
                    Variables = new ObservableCollection<VariableEntry>(Vars.Select(V => new VariableEntry(V)));
                }
            }
        }

        #endregion
    }

    #endregion
}
