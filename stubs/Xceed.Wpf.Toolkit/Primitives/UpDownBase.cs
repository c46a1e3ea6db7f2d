// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit), written from its callers in this project: the
// common part of its up-down inputs (a nullable Value kept at or above Minimum, stepped by buttons and the
// arrow keys, shown as text and raising ValueChanged).
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// Value follows the typed text while it parses (an empty box is null); leaving the box shows the kept
    /// value again, so text below Minimum or unreadable text is replaced by the kept value.
    /// </summary>
    public abstract class UpDownBase<T> : InputBase where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).OnValueChanged((T?)e.OldValue, (T?)e.NewValue), CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(T?), typeof(UpDownBase<T>),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        // Set while Value is being taken from the text, so the text being typed is not rewritten.
        bool ReadingText;

        protected UpDownBase()
        {
            var up = new RepeatButton { Content = "\u25B4", Focusable = false, Padding = new Thickness(3, 0, 3, 0) };
            var down = new RepeatButton { Content = "\u25BE", Focusable = false, Padding = new Thickness(3, 0, 3, 0) };
            up.Click += (_, _) => Value = Step(Value, 1);
            down.Click += (_, _) => Value = Step(Value, -1);
            var buttons = new UniformGrid { Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            AddRight(buttons);
            TextBox.LostFocus += (_, _) => Text = Format(Value);
        }

        public T? Value
        {
            get => (T?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public T? Minimum
        {
            get => (T?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        /// <summary>
        /// The value one step up (direction 1) or down (direction -1) from the given one; from null it starts at
        /// a value of the subclass's choosing.
        /// </summary>
        protected abstract T Step(T? value, int direction);

        protected abstract bool TryParse(string text, out T value);

        protected abstract string Format(T value);

        string Format(T? value) => value.HasValue ? Format(value.Value) : string.Empty;

        static object CoerceValue(DependencyObject d, object baseValue)
        {
            var box = (UpDownBase<T>)d;
            if (!(baseValue is T value))
                return baseValue;
            if (box.Minimum is T min && value.CompareTo(min) < 0)
                return min;
            return value;
        }

        void OnValueChanged(T? oldValue, T? newValue)
        {
            if (!ReadingText)
                Text = Format(newValue);
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        protected override void OnTextChanged(string text)
        {
            T? value;
            if (string.IsNullOrWhiteSpace(text))
                value = null;
            else if (TryParse(text.Trim(), out T parsed))
                value = parsed;
            else
                return;
            ReadingText = true;
            try
            {
                Value = value;
            }
            finally
            {
                ReadingText = false;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled || !IsEnabled || (e.Key != Key.Up && e.Key != Key.Down))
                return;
            Value = Step(Value, e.Key == Key.Up ? 1 : -1);
            e.Handled = true;
        }
    }
}
