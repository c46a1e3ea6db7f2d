using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvraVex.Utils
{
    public static class TreeHelper
    {
        // Removes the element from its visual parent.  
        // It can be used like this:  
        //       dep.RemoveParent() 

        public static void RemoveParent(this UIElement element)
        {
            // Only the visual parent is examined. Parents other than the four types below are left
            // unchanged.
            DependencyObject Parent = VisualTreeHelper.GetParent(element) as DependencyObject;
            if (Parent != null)
            {
                // Handle the case where the parent is a Panel  
                if (Parent is Panel)
                {
                    (Parent as Panel).Children.Remove(element);
                    // Handle case where the Parent is a Decorator  
                }
                else if (Parent is Decorator)
                {
                    // A Decorator, ContentPresenter or ContentControl is cleared only when the
                    // element is its direct Child or Content. A templated visual parent holding
                    // other content is left alone.
                    if (object.Equals((Parent as Decorator).Child, element))
                        (Parent as Decorator).Child = null;
                }

                // Handle case where Parent is ContentPresenter  
                else if (Parent is ContentPresenter)
                {
                    if (object.Equals((Parent as ContentPresenter).Content, element))
                        (Parent as ContentPresenter).Content = null;
                }

                // Handle case where Parent is ContentControl  
                else if (Parent is ContentControl)
                {
                    if (object.Equals((Parent as ContentControl).Content, element))
                        (Parent as ContentControl).Content = null;
                }
            }
        }

        // In the AddParent method we test each different parent type we can  
        // We try panel, decorator, contentpresenter, and contentcontrol.  
        //       element.AddParent( anotherDependencyObject ) 

        public static void AddParent(this UIElement element, DependencyObject newParent)
        {
            // A null newParent does nothing. Only the Panel branch detaches the element first,
            // since an element may have one parent; for the other three types the element must
            // already be free.
            if (newParent != null)
            {
                if (newParent is Panel)
                {
                    var children = (newParent as Panel).Children;
                    // If the element is already in this panel, nothing happens, so a repeated call
                    // does not move it to the end.
                    if (!children.Contains(element))
                    {
                        element.RemoveParent();
                        children.Add(element);
                    }
                } else if (newParent is Decorator)
                    (newParent as Decorator).Child = element;                
                else if (newParent is ContentPresenter)
                    (newParent as ContentPresenter).Content = element;                
                else if (newParent is ContentControl)
                    (newParent as ContentControl).Content = element;                
            }
        }

        // This method will find the first child that matches our type.  
        // Simply recursive.  
        //      var foundChild = dep.FindChild<ChildType>() 

        public static T FindChild<T>(this DependencyObject depObj) where T : DependencyObject
        {
            // This is a depth-first, pre-order search. It returns the first match along the first
            // branches, which is not necessarily the shallowest one, and a null root gives null.
            if (depObj != null)
            {
                int count = VisualTreeHelper.GetChildrenCount(depObj);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T)
                        return child as T;
                    else
                    {
                        // This T search could be pushed further down the
                        // child's DependencyObject tree.  
                        T? tt = FindChild<T>(child);
                        if (tt != null)
                            return tt;
                    }
                }
            }
            return null;
        }

        // Here is an alternative to the FindChild that finds all childen of a DependencyObject  
        //      var listOfChildObjects = dep.FindChildren<YourChildType>() 

        public static List<T> FindChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            var ret = new List<T>();
            if (depObj != null)
            {
                // Matches nested inside other matches are included too, in pre-order.
                var count = VisualTreeHelper.GetChildrenCount(depObj);
                for (var i = 0; i < count; ++i)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T tempObject)
                        ret.Add(tempObject);
                    ret.AddRange(FindChildren<T>(child));
                }
            }
            return ret;
        }

        // Finds a parent of a given item on the visual tree.  
        //       var p = dep.FindParent<SearchParentType>() 

        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            //We're at the root of the tree this failed to find our parent.  
            if (child == null)
                return null;

            //get parent item  
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we are at the root this is as far as we can go ... return null.  
            if (parentObject == null)
                return null;

            //Found the type of T return it as a T.  
            if (parentObject is T parent)
                return parent;

            //if we've not found the parent, move up the tree along its ancestors  
            return FindParent<T>(parentObject);
        }

        // Find the parent of a provided DependencyObject  
        //      var parentFound = dep.FindParentOfChild( childOdObject ) 

        public static DependencyObject FindParentOfChild(this DependencyObject depObj, DependencyObject childToFind)
        {
            // depObj will be the place you want to start searching for Child's parent.  
            // You would call the method like this.  
            //       var obj = foo.FindParentOfChild(myChildObject);   //from a method in your UIElement  
            //       var obj = this.FindParentOfChild(myChildObject);  //from a method in your UIElement  

            var parents = depObj.FindChildren<DependencyObject>();
            // Walks the whole subtree of depObj to find childToFind and returns that child's
            // immediate visual parent. The result is null when the child is absent or depObj is
            // null.
            return parents != null ? 
                parents.Where(Child => object.Equals(Child, childToFind)).Select(Child => Child.FindParent<DependencyObject>()).FirstOrDefault() 
                : null;
        }
    }
}
