using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvraVex
{
    /// <summary>
    /// The hamburger menu: a borderless window under the title-bar icon listing the HamburgerItems.
    /// A click on the icon shows or hides it; picking an item hides it and raises the item's Click.
    /// </summary>
    public class HamburgerWindow : Window
    {
        private readonly PelrimexContentPresenter Presenter;

        public ListBox ListBox { get; } = new ListBox
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness()
        };

        public HamburgerWindow(Window owner, PelrimexContentPresenter presenter)
        {
            Owner = owner;
            Presenter = presenter;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.Height;
            Content = ListBox;

            presenter.Ico.MouseLeftButtonUp += (_, e) =>
            {
                e.Handled = true;
                presenter.DoHamburger();
            };

            ListBox.SelectionChanged += (_, _) =>
            {
                if (ListBox.SelectedItem is HamburgerItem item)
                {
                    Hide();
                    ListBox.SelectedIndex = -1;
                    item.DoClick();
                }
            };
        }

        public void DoHamburgerClick()
        {
            if (IsVisible)
            {
                Hide();
                return;
            }

            // Screen position of the icon's lower-left corner, in device-independent units.
            var icon = Presenter.Ico;
            var point = icon.PointToScreen(new Point(0, icon.ActualHeight));
            if (PresentationSource.FromVisual(icon)?.CompositionTarget is { } target)
                point = target.TransformFromDevice.Transform(point);

            Left = point.X;
            Top = point.Y;
            Show();
            Activate();
        }
    }
}
