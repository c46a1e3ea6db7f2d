using System.Windows;
using System.Windows.Input;

namespace EvveRen.Input
{
    /// <summary>
    /// Presses a key in code: the element with keyboard focus receives PreviewKeyDown and KeyDown
    /// for it, as for a key typed by the user.
    /// </summary>
    public static class SendKeys
    {
        public static void Send(Key key)
        {
            if (Keyboard.FocusedElement is not UIElement target || PresentationSource.FromVisual(target) is not { } source)
                return;

            var preview = new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, key) { RoutedEvent = Keyboard.PreviewKeyDownEvent };
            target.RaiseEvent(preview);
            if (!preview.Handled)
                target.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, key) { RoutedEvent = Keyboard.KeyDownEvent });
        }
    }
}
