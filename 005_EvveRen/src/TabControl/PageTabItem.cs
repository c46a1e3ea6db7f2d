using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;

namespace EvveRen.TabControl
{
    /// <summary>
    /// One tab of a PageTabControl, showing a Page. A Page may only be the child of a Window or a
    /// Frame, so the tab hosts it in a Frame and Content is the page itself; the tab's DataContext
    /// follows the page's. Dispose takes the page out of the frame; Content still returns it
    /// afterwards.
    /// </summary>
    public class PageTabItem : TabItem, IDisposable
    {
        private readonly Frame Frame = new Frame
        {
            NavigationUIVisibility = NavigationUIVisibility.Hidden,
            JournalOwnership = JournalOwnership.OwnsJournal
        };

        private Page _Content;

        public bool AllowClose { get; set; } = true;

        public new Page Content
        {
            get => _Content;
            set
            {
                _Content = value;
                Frame.Content = value;
                SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = value });
            }
        }

        public PageTabItem()
        {
            base.Content = Frame;
        }

        public void Dispose()
        {
            Frame.Content = null;
            base.Content = null;
        }
    }
}
