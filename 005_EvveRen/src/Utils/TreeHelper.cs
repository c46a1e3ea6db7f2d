using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvveRen.Utils;

public static class TreeHelper {
	/// <summary>
	/// Test is a UIElement is a child of specified parent  
	/// </summary>
	/// <param name="child"></param>
	/// <param name="parent"></param>
	/// <returns></returns>
	public static bool IsChildOf(this UIElement child, UIElement parent) {
		// Walks the whole visual tree under the parent, so cost grows with tree size.
		List<UIElement> children = parent.FindChildren<UIElement>();
		foreach (UIElement e in children) {
			if (e == child) return true;
		}
		return false;
	}

	/// <summary>
	/// Remove an element from its parent  
	/// </summary>
	/// <param name="element"></param>
	public static void RemoveParent(this UIElement element) {
		// remove element from its current parent  
		var parent = VisualTreeHelper.GetParent(element);
		// Only the listed parent kinds are handled; with any other parent the element stays
		// attached.
		switch (parent) {
			case Panel panel:
				panel.Children.Remove(element);
				break;
			case Decorator decorator when Equals(decorator.Child, element):
				decorator.Child = null;
				break;
			case ContentPresenter presenter when Equals(presenter.Content, element):
				presenter.Content = null;
				break;
			case ContentControl control when Equals(control.Content, element):
				control.Content = null;
				break;
		}
	}

	/// <summary>
	/// Add an element to the specified dependancy object  
	/// </summary>
	/// <param name="element"></param>
	/// <param name="newParent"></param>
	public static void AddParent(this UIElement element, DependencyObject newParent) {
		if (newParent == null)
			return;

		// add element to new parent  
		switch (newParent) {
			// A panel that already holds the element is left unchanged; otherwise the element is
			// detached first, since a visual can have only one parent.
			case Panel panel:
				var children = panel.Children;
				if (!children.Contains(element)) {
					element.RemoveParent();
					children.Add(element);
				}
				break;
			// Unlike the panel case, these set the element without detaching it from its current
			// parent.
			case Decorator decorator:
				decorator.Child = element;
				break;
			case ContentPresenter presenter:
				presenter.Content = element;
				break;
			case ContentControl control:
				control.Content = element;
				break;
		}
	}

	/// <summary>
	/// Find the first dependancy object of type T.  
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="parent"></param>
	/// <returns></returns>
	public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject {
		if (parent == null) return null;

		int ChildCount = VisualTreeHelper.GetChildrenCount(parent);
		for (int i = 0; i < ChildCount; i++) {
			DependencyObject Child = VisualTreeHelper.GetChild(parent, i);
			// Depth-first: a match found deeper in an earlier child is returned before later
			// siblings.
			if (Child is not T foundChild)
				foundChild = Child.FindChild<T>();

			if (foundChild != null)
				return foundChild;
		}
		return null;
	}

	/// <summary>
	/// Find a dependancy object of type T by name and return it.  
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="parent"></param>
	/// <param name="name"></param>
	/// <returns></returns>
	public static T FindChild<T>(this DependencyObject parent, string name) where T : DependencyObject {
		if (parent == null) return null;

		int ChildCount = VisualTreeHelper.GetChildrenCount(parent);
		for (int i = 0; i < ChildCount; i++) {
			DependencyObject Child = VisualTreeHelper.GetChild(parent, i);
			if (Child is T foundChild && foundChild is FrameworkElement element && element.Name == name)
				return foundChild;

			// A child of type T with the wrong name does not end that branch; its own descendants are
			// searched.
			T foundDescendant = Child.FindChild<T>(name);
			if (foundDescendant != null)
				return foundDescendant;
		}
		return null;
	}

	/// <summary>
	/// Find all dependancy objects of type T  
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="depObj"></param>
	/// <returns></returns>
	public static List<T> FindChildren<T>(this DependencyObject depObj) where T : DependencyObject {
		List<T> list = new List<T>();
		if (depObj != null) {
			int count = VisualTreeHelper.GetChildrenCount(depObj);
			for (int i = 0; i < count; i++) {
				DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
				if (child is T foundChild)
					list.Add(foundChild);

				// Results are in depth-first order, each parent before its descendants.
				list.AddRange(child.FindChildren<T>());
			}
		}
		return list;
	}

	/// <summary>
	/// Find all dependancy objects of type T by Name
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="depObj"></param>
	/// <param name="name"></param>
	/// <returns></returns>
	public static List<T> FindChildren<T>(this DependencyObject depObj, string name) where T : DependencyObject {
		List<T> list = new List<T>();
		List<T> childs = depObj.FindChildren<T>();
		foreach (T child in childs) {
			if (child is FrameworkElement element && element.Name == name) list.Add(child);
		}
		return list;
	}

	/// <summary>
	/// Finds an type of object of type T when given the child element
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="child"></param>
	/// <returns></returns>
	public static T FindParent<T>(this DependencyObject child) where T : DependencyObject {
		if (child == null) return null;

		// Starts from the parent, so the child itself is never returned even when it is of type T.
		while (true) {
			DependencyObject parent = VisualTreeHelper.GetParent(child);
			switch (parent) {
				case null: return null;
				case T foundParent: return foundParent;
				default: child = parent; break;
			}
		}
	}

	/// <summary>
	/// Finds the specified child's parent element
	/// </summary>
	/// <param name="depObj"></param>
	/// <param name="childToFind"></param>
	/// <returns></returns>
	public static DependencyObject FindParentOfChild(this DependencyObject depObj, DependencyObject childToFind) {
		List<DependencyObject> childs = depObj.FindChildren<DependencyObject>();
		if (childs != null)
			return childs.Where(child => child.Equals(childToFind)).Select(child => FindParent<DependencyObject>(child)).FirstOrDefault();

		return null;
	}
}
