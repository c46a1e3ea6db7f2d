// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit), written from its callers in this project: the
// up-down inputs for whole numbers and decimals, each stepping its Value by Increment.
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A whole number input; the buttons and arrow keys add or take away Increment (1 when unset).
    /// </summary>
    public class IntegerUpDown : UpDownBase<int>
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(int?), typeof(IntegerUpDown), new PropertyMetadata(1));

        public int? Increment
        {
            get => (int?)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        protected override int Step(int? value, int direction) =>
            value.HasValue ? value.Value + direction * (Increment ?? 1) : Minimum ?? 0;

        protected override bool TryParse(string text, out int value) =>
            int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);

        protected override string Format(int value) => value.ToString(CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// A decimal input; the buttons and arrow keys add or take away Increment (1 when unset).
    /// </summary>
    public class DecimalUpDown : UpDownBase<decimal>
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(decimal?), typeof(DecimalUpDown), new PropertyMetadata(1M));

        public decimal? Increment
        {
            get => (decimal?)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        protected override decimal Step(decimal? value, int direction) =>
            value.HasValue ? value.Value + direction * (Increment ?? 1M) : Minimum ?? 0M;

        protected override bool TryParse(string text, out decimal value) =>
            decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value);

        protected override string Format(decimal value) => value.ToString(CultureInfo.CurrentCulture);
    }
}
