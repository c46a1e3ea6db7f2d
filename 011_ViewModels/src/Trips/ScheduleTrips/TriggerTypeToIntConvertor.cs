/*
 * Maps Schedule.TRIGGER_TYPE values to their int value and back, for bindings that need a number.
 */
namespace ViewModels.Trips.ScheduleTrips;

using Protocol.Data;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

public class TriggerTypeToIntConvertor : IValueConverter
{
    public object Convert(
        object value,
        Type targetType, object parameter,
        CultureInfo culture)
    {
        // Null or any non-enum value becomes 0.
        return ( value is Schedule.TRIGGER_TYPE v ) ? ( int )v : 0;
    }

    public object ConvertBack(
        object value,
        Type targetType, object parameter,
        CultureInfo culture)
    {
        // Non-int input yields NotSelected; an int is cast through byte, so 257 wraps to 1.
        return ( value is int v ) ? ( Schedule.TRIGGER_TYPE )( byte )v : Schedule.TRIGGER_TYPE.NotSelected;
    }
}
