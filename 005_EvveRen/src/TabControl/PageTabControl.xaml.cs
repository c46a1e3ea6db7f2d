using System;
using System.Collections;
using System.Windows;
using EvveRen.Utils;

namespace EvveRen.TabControl
{
    /// <summary>
    /// The tab host for program pages (PageTabItems). A tab whose AllowClose is true shows a close
    /// button in its header; closing takes the tab out of ItemsSource (or Items), then disposes its
    /// page, when the page is IDisposable, and the tab itself.
    /// </summary>
    public partial class PageTabControl : System.Windows.Controls.TabControl
    {
        public PageTabControl()
        {
            InitializeComponent();
        }

        public void CloseTab(PageTabItem item)
        {
            if (ItemsSource is IList list)
                list.Remove(item);
            else if (ItemsSource == null)
                Items.Remove(item);

            (item.Content as IDisposable)?.Dispose();
            item.Dispose();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (sender is DependencyObject button && button.FindParent<PageTabItem>() is { AllowClose: true } item)
                CloseTab(item);
        }
    }
}
