using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Utils
{
	public static class Widgets
	{
		/// <summary>
		/// The visual children of a parent, in tree order; with recursive set, their children too.
		/// </summary>
		public static IEnumerable<Visual> GetChildren(Visual parent, bool recursive)
		{
			int Count = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < Count; i++)
			{
				if (VisualTreeHelper.GetChild(parent, i) is Visual Child)
				{
					yield return Child;
					if (recursive)
					{
						foreach (Visual GrandChild in GetChildren(Child, true))
							yield return GrandChild;
					}
				}
			}
		}
	}
}
