/*
 * Binding converters that turn booleans and trip statuses into brushes or display text. Status
 * values can come in as raw integers, as protocol STATUS or as DisplayTrip.STATUS. The integer and
 * display forms are cast to the protocol enum by their underlying number before a brush or string
 * is chosen. Brushes taken from resources are looked up lazily and cached in static fields shared
 * by all instances. None of the converters supports ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Protocol.Data;

using ViewModels.Trips.Boards.Common;

using XamlViewModel.Wpf;

namespace ViewModels.Convertors
{
    public class BoolToDangerousGoodsConvertor : IValueConverter
    {
        private static SolidColorBrush NormalColor;
        private static SolidColorBrush DangerousColor;
        /// <summary>
        /// Set before the lookups run, so the brushes are fetched at most once per process even if
        /// a lookup returns null.
        /// </summary>
        private static bool HaveColours;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!HaveColours)
            {
                HaveColours = true;
                // Fixed colours stand in for the resource dictionary inside the designer.
                if( ViewModelBase.IsInDesignMode)
                {
                    NormalColor = new SolidColorBrush(System.Windows.Media.Colors.SteelBlue);
                    DangerousColor = new SolidColorBrush(System.Windows.Media.Colors.Maroon);
                }
                else
                {
                    NormalColor = Globals.Dictionary.AsSolidColorBrush("IdsBackgroundBrush");
                    DangerousColor = Globals.Dictionary.AsSolidColorBrush("DangerousGoodsColourBrush");
                }
            }

            if (value is bool isDangerousGoods)
                return isDangerousGoods ? DangerousColor : NormalColor;
            // A non-bool value gets a fresh red brush on each call, which is never cached.
            return new SolidColorBrush(System.Windows.Media.Colors.Red);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }

    public class BoolToGreenRedConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // False, null and non-bool values all give OrangeRed.
            return (value is bool isTrue && isTrue) ? Brushes.Green : Brushes.OrangeRed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }

    public class StatusToStringConvertor : IValueConverter
    {
        /// <summary>
        /// The int case is tested first. The int is narrowed through sbyte, which keeps only the
        /// low byte: 44 stays 44, while 300 becomes 44 and 255 becomes -1. Unmatched types fall
        /// back to the text for STATUS.UNKNOWN.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (
              value is int intValue ? ((Trips.Boards.Common.DisplayTrip.STATUS)(sbyte)intValue).AsString()
            : value is STATUS protocolStatus ? protocolStatus.AsString()
            : value is Trips.Boards.Common.DisplayTrip.STATUS displayTripStatus ? displayTripStatus.AsString()
            : STATUS.UNKNOWN.AsString()
        );

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }


    /// Returns The STATUS [int] as a string.
    public class IntStatusToStringConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both int and uint go through sbyte narrowing, and a DisplayTrip.STATUS is mapped by
            // its numeric value.
            STATUS? status = value switch {
                int    rawIntState => (STATUS)(sbyte)rawIntState,
                uint   rawIntState => (STATUS)(sbyte)rawIntState,
                ViewModels.Trips.Boards.Common.DisplayTrip.STATUS displayState => (STATUS)displayState,
                STATUS protocolState => protocolState,
                _ => (STATUS?)null
            };
            // An unmatched type returns the literal "UNKNOWN" rather than an enum's AsString text.
            return status.HasValue ? status.Value.AsString() : "UNKNOWN";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }

    /// Returns the brush used for coloring Rows based on item status.
    public class StatusToSolidBrushConvertor : IValueConverter
    {
        private static SolidColorBrush _Delivered;
        /// <summary>
        /// Cached on first read; while the resource lookup returns null, each read looks it up
        /// again.
        /// </summary>
        public static SolidColorBrush Delivered => _Delivered 
            ?? (_Delivered = Globals.FindSolidColorBrush.Invoke("TripDeliveredRowBrush"));

        private static SolidColorBrush _PickedUp;
        public static SolidColorBrush PickedUp => _PickedUp
            ?? (_PickedUp = Globals.FindSolidColorBrush.Invoke("TripPickedUpRowBrush"));

        private static SolidColorBrush _Dispatched;
        public static SolidColorBrush Dispatched => _Dispatched
            ?? (_Dispatched = Globals.FindSolidColorBrush.Invoke("TripDispatchedRowBrush"));

        private static SolidColorBrush _Undeliverable;
        public static SolidColorBrush Undeliverable => _Undeliverable
            ?? (_Undeliverable = Globals.FindSolidColorBrush.Invoke("TripUndeliverableRowBrush"));

        private static SolidColorBrush _Default;
        public static SolidColorBrush Default => _Default
            ?? (_Default = new SolidColorBrush(System.Windows.SystemColors.WindowColor));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            STATUS status;
            switch (value)
            {
                case STATUS stateValue: {
                    status = stateValue;
                    break;
                }
                case ViewModels.Trips.Boards.Common.DisplayTrip.STATUS displayStateValue: {
                    // These three display statuses share the undeliverable brush and are handled
                    // before the numeric conversion, so they never reach the protocol switch.
                    switch (displayStateValue) {
                        case ViewModels.Trips.Boards.Common.DisplayTrip.STATUS.UNDELIVERABLE:
                        case ViewModels.Trips.Boards.Common.DisplayTrip.STATUS.RETURNED:
                        case ViewModels.Trips.Boards.Common.DisplayTrip.STATUS.VERIFIED:
                            return Undeliverable;
                    }
                    // Every other display status is reinterpreted as the protocol STATUS with the
                    // same number.
                    status = (STATUS)displayStateValue;
                    break;
                }
                default:
                    // Values of any other type, including null, get a new red brush on each call.
                    return new SolidColorBrush(System.Windows.Media.Colors.Red);
            }

            switch (status)
            {
                case STATUS.DISPATCHED: return Dispatched;
                case STATUS.PICKED_UP: return PickedUp;
                case STATUS.DELIVERED: return Delivered;
            }
            // Protocol statuses other than dispatched, picked up and delivered use the system
            // window colour.
            return Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
