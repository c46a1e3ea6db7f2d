/*
 * Turns a Schedule.TRIGGER_TYPE into its display name from the ScheduleTripsTriggerTypes string
 * array resource, indexed by the enum's numeric value; converting back is not supported.
 */
namespace ViewModels.Trips.ScheduleTrips;

using Protocol.Data;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

public class TriggerTypeToStringConvertor : IValueConverter
{
    public object Convert(
        object value,
        Type targetType, object parameter,
        CultureInfo culture)
    {
        // Looked up on first use, then cached in the static field shared by all instances.
        TriggerTypeNames ??= Globals.FindStringArrayResource("ScheduleTripsTriggerTypes");
        // Non-enum values show as an empty string.
        return ( value is Schedule.TRIGGER_TYPE v ) ? TriggerTypeNames[( int )v] : "";
    }

    public object ConvertBack(
        object value,
        Type targetType, object parameter,
        CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static string[]? TriggerTypeNames;
}
