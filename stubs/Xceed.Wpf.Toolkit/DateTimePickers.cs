// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit), written from its callers in this project: the
// date-and-time input with its calendar drop-down, and the time-of-day input.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A date and time shown in the short date and time pattern; the buttons and arrow keys move it by a day,
    /// and the drop-down button opens a calendar that sets the date and keeps the time.
    /// </summary>
    public class DateTimePicker : UpDownBase<DateTime>
    {
        readonly ToggleButton DropDownButton = new ToggleButton { Content = "\u25BE", Focusable = false, Padding = new Thickness(3, 0, 3, 0) };

        public DateTimePicker()
        {
            var calendar = new System.Windows.Controls.Calendar();
            var popup = new Popup { Child = calendar, PlacementTarget = this, StaysOpen = false };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(ToggleButton.IsChecked)) { Source = DropDownButton, Mode = BindingMode.TwoWay });
            popup.Opened += (_, _) => calendar.SelectedDate = calendar.DisplayDate = (Value ?? DateTime.Today).Date;
            calendar.SelectedDatesChanged += (_, _) =>
            {
                if (!popup.IsOpen || !(calendar.SelectedDate is DateTime date))
                    return;
                Value = date.Date + (Value?.TimeOfDay ?? TimeSpan.Zero);
                popup.IsOpen = false;
            };
            AddRight(DropDownButton);
            Panel.Children.Insert(0, popup);
        }

        public bool ShowDropDownButton
        {
            get => DropDownButton.Visibility == Visibility.Visible;
            set => DropDownButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override DateTime Step(DateTime? value, int direction) => (value ?? DateTime.Today).AddDays(direction);

        protected override bool TryParse(string text, out DateTime value) =>
            DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);

        protected override string Format(DateTime value) => value.ToString("g", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// A time of day shown in the short time pattern; the buttons and arrow keys move it by an hour, and typed
    /// text changes the time and keeps the date.
    /// </summary>
    public class TimePicker : UpDownBase<DateTime>
    {
        protected override DateTime Step(DateTime? value, int direction) => (value ?? DateTime.Today).AddHours(direction);

        protected override bool TryParse(string text, out DateTime value)
        {
            bool parsed = DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out value);
            if (parsed)
                value = (Value ?? DateTime.Today).Date + value.TimeOfDay;
            return parsed;
        }

        protected override string Format(DateTime value) => value.ToString("t", CultureInfo.CurrentCulture);
    }
}
