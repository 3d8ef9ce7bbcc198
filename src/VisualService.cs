/*
 * Extension methods on the WPF visual tree. One gives a DPI scale factor, one walks up to the
 * nearest ancestor of a type, and one searches depth-first for the first descendant of a type.
 */
using System;
using System.Windows.Media;
using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    public static class VisualService
    {
        /// <summary>
        /// M11 is the horizontal device scale. At 144 DPI it is 1.5, which gives about 0.667. A
        /// visual not yet connected to a presentation source gets 1.0.
        /// </summary>
        public static double GetDpiFactor(this Visual target)
        {
            PresentationSource source = PresentationSource.FromVisual(target);
            if ((source != null))
                return 1.0/source.CompositionTarget.TransformToDevice.M11;
            return 1.0;
        }

        /// <summary>
        /// The walk starts at the parent, so target itself is never returned even when it is a T.
        /// </summary>
        public static T GetAncestor<T>(this DependencyObject target) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(target);
            if (parent is T)
                return (T) parent;
            if (parent != null)
                return GetAncestor<T>(parent);
            return null;
        }

        /// <summary>
        /// The search is depth-first and pre-order, so a match deep under child 0 wins over a
        /// direct match at child 1.
        /// </summary>
        public static T GetDescendantChild<T>(this DependencyObject target) where T : DependencyObject
        {
            Int32 childNum = VisualTreeHelper.GetChildrenCount(target);
            if (childNum == 0)
                return null;
            for (Int32 i = 0; i < childNum; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(target, i);
                if (child is T)
                    return child as T;
                T foundChild = GetDescendantChild<T>(child);
                if (foundChild != null)
                    return foundChild;
            }
            return null;
        }
    }
}
