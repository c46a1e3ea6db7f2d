/*
 * Fetches brushes from the application's resources through Dispatcher.Invoke, so callers on any
 * thread wait for the UI thread to do the lookup. The read-only brush is cached after the first
 * lookup; the row brushes are read on every call.
 */
using System.Windows;
using System.Windows.Media;

namespace EvraVex.Utils
{
    public static class Colours
    {
        private static SolidColorBrush _ReadOnly;

        public static (Brush Odd, Brush Even) GetComboBoxBrushes()
        {
            Brush Odd = null;
            Brush Even = null;

            Application Current = Application.Current;
            Current.Dispatcher.Invoke(() =>
            {
                Odd = (Brush)Current.Resources["ComboBoxOddRowColourBrush"];
                Even = (Brush)Current.Resources["ComboBoxEvenRowColourBrush"];
            });
            return (Even, Odd);
        }

        public static SolidColorBrush GetReadonlyBrush()
        {
            // A missing resource leaves the cache null, so the lookup repeats on the next call.
            if (_ReadOnly == null)
            {
                Application Current = Application.Current;
                Current.Dispatcher.Invoke(() =>
                {
                    _ReadOnly = (SolidColorBrush)Current.Resources["ReadOnlyBrush"];
                });
            }
            return _ReadOnly;
        }
    }
}
