// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit), written from its callers in this project: the
// MessageBox.Show forms they use, and the up-down and date/time inputs (IntegerUpDown, DecimalUpDown,
// DateTimePicker, TimePicker) built from plain WPF parts. The XAML namespace below maps both CLR namespaces.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Primitives")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Shows a message with a caption, buttons and an icon and returns the button the user pressed.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button) =>
            System.Windows.MessageBox.Show(messageText, caption, button);

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            System.Windows.MessageBox.Show(messageText, caption, button, icon);
    }
}
