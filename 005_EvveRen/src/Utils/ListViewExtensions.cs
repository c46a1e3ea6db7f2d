using System;
using System.Windows;
using System.Windows.Controls;

namespace EvveRen.Utils
{
	public static class ListViewExtensions
	{
		/// <summary>
		/// Scrolls the list so that the item's row sits in the middle of the visible part, as far
		/// as the list allows. With item scrolling (the default) offsets count rows; otherwise they
		/// are device-independent units.
		/// </summary>
		public static void ScrollToCenterOfView(this ListView listView, object item)
		{
			listView.ScrollIntoView(item);
			listView.UpdateLayout();
			if (listView.ItemContainerGenerator.ContainerFromItem(item) is not FrameworkElement container || listView.FindChild<ScrollViewer>() is not { } scrollViewer)
				return;

			double centre;
			if (scrollViewer.CanContentScroll)
				centre = listView.ItemContainerGenerator.IndexFromContainer(container) + 0.5;
			else
				centre = container.TransformToAncestor(scrollViewer).Transform(new Point(0, container.ActualHeight / 2)).Y + scrollViewer.VerticalOffset;

			scrollViewer.ScrollToVerticalOffset(Math.Max(0, centre - scrollViewer.ViewportHeight / 2));
		}
	}
}
