/*
 * A user control that exposes DataType and a two-way Formula as dependency properties and mirrors
 * them into the FormulaViewModel set as DataContext of its Root element. Outside changes flow from
 * the property callbacks into the model. Expression edits flow back through the model's
 * OnFormulaChange into Formula. InFormulaChange marks that return trip so the callback does not
 * write the same text back into the model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SyviDex.Formulas
{
    /// <summary>
    ///     Interaction logic for Formulas.xaml
    /// </summary>
    public partial class Formulas : UserControl
    {
        public static readonly DependencyProperty DataTypeProperty = DependencyProperty.Register("DataType",
            typeof(DATA_TYPE), typeof(Formulas),
            new FrameworkPropertyMetadata(DATA_TYPE.UNSET, DataTypePropertyChangedCallback));
        public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register("Formula",
            typeof(string), typeof(Formulas),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                FormulaPropertyChangedCallback));

        #region runtime data

        private readonly FormulaViewModel Model;
        /// <summary>
        /// True only while OnFormulaChange is writing Formula, so FormulaPropertyChangedCallback
        /// can tell a change coming from the model from one made by a binding.
        /// </summary>
        private bool InFormulaChange;

        #endregion

        #region normal methods

        public Formulas()
        {
            InitializeComponent();
            // Root exists only after InitializeComponent, so the model can be read only after that
            // call.
            Model = (FormulaViewModel) Root.DataContext;
            Model.OnFormulaChange = delegate(string expression)
            {
                InFormulaChange = true;
                try
                {
                    Formula = expression;
                }
                finally
                {
                    // Reset in finally so a throwing binding update cannot leave the control
                    // ignoring every later outside change.
                    InFormulaChange = false;
                }
            };
        }

        #endregion

        #region dependent properties

        [Category("Options")]
        public DATA_TYPE DataType
        {
            get => (DATA_TYPE) GetValue(DataTypeProperty);
            set => SetValue(DataTypeProperty, value);
        }

        private static void DataTypePropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is Formulas Formulas && e.NewValue is DATA_TYPE value) Formulas.Model.DataType = value;
        }

        [Category("Options")]
        public string Formula
        {
            get => (string) GetValue(FormulaProperty);
            set => SetValue(FormulaProperty, value);
        }

        private static void FormulaPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // A null Formula fails the string pattern and is not passed to the model.
            if (d is Formulas Formulas && !Formulas.InFormulaChange && e.NewValue is string value)
                Formulas.Model.Expression = value;
        }

        #endregion

        public enum DATA_TYPE
        {
            UNSET,
            SHIFT,
            TRIP
        }
    }
}
