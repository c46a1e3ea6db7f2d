using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EvraVex
{
    /// <summary>
    /// A tab for one page of the presenter; selecting it shows the page in the presenter's frame.
    /// </summary>
    public class TabbarItem : TabItem
    {
        private readonly PelrimexContentPresenter Presenter;

        public Page Page { get; }

        public TabbarItem(PelrimexContentPresenter presenter, Page page)
        {
            Presenter = presenter;
            Page = page;
            Header = page.Title;
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            Presenter.Show(this, null);
        }
    }

    /// <summary>
    /// The tab strip for one page set. Item 0 is the informational 'Display Scaling' pseudo-tab:
    /// its int Tag keeps the hover highlight off it, it cannot be selected, and a click on it opens
    /// the presenter's context menu with the scaling slider. Items 1.. are the pages' TabbarItems.
    /// </summary>
    internal class TabMenu
    {
        public List<TabItem> Menu { get; } = new List<TabItem>();

        public TabMenu(PelrimexContentPresenter presenter, List<Page> pages)
        {
            var scaling = new TabItem { Header = "Display Scaling", Tag = 0 };
            scaling.PreviewMouseLeftButtonDown += (_, e) =>
            {
                e.Handled = true;
                if (presenter.ContextMenu != null)
                    presenter.ContextMenu.IsOpen = true;
            };
            Menu.Add(scaling);

            if (pages != null)
            {
                foreach (var page in pages)
                    Menu.Add(new TabbarItem(presenter, page));
            }
        }
    }
}
