/*
 * Builds WPF objects from XAML text. The typed helpers wrap a fragment in a root element of the
 * named type, which declares the presentation, x and system namespaces, and then parse it with
 * XamlReader.Parse.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace EvveRen.Utils
{


	public static class Xaml
	{
		public static object XamlToObject(this string xaml)
		{
			return XamlReader.Parse(xaml);
		}

		public static ItemsPanelTemplate XamlToItemsPanelTemplate(this string xaml)
		{
			// For example, "<Button/>" passed to XamlToBorder becomes a Border whose child is that
			// Button. Invalid markup makes Parse throw rather than return null.
			return ToXaml("ItemsPanelTemplate", xaml).XamlToObject() as ItemsPanelTemplate;
		}

		public static GridView XamlToGridView(this string xaml)
		{
			return ToXaml("GridView", xaml).XamlToObject() as GridView;
		}

		public static ListView XamlToListView(this string xaml)
		{
			return ToXaml("ListView", xaml).XamlToObject() as ListView;
		}

		public static Border XamlToBorder(this string xaml)
		{
			return ToXaml("Border", xaml).XamlToObject() as Border;
		}

		public static ToolBar XamlToToolBar(this string xaml)
		{
			return ToXaml("ToolBar", xaml).XamlToObject() as ToolBar;
		}

		public static ToolBarTray XamlToToolBarTray(this string xaml)
		{
			return ToXaml("ToolBarTray", xaml).XamlToObject() as ToolBarTray;
		}

		private static string ToXaml(string objectType, string xaml)
		{
			return $@"<{objectType} xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
									xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
									xmlns:system='clr-namespace:System;assembly=mscorlib'>
							{xaml}
					</{objectType}>";
		}
	}
}
