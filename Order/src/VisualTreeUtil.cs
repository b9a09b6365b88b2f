/*
 * Goes one step up the WPF visual tree, giving null for a null child.
 */
using System.Windows;
using System.Windows.Media;

namespace Order
{
    /// <summary>Visual-tree helper.</summary>
    public static class VisualTreeUtil
    {
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            return child == null ? null : VisualTreeHelper.GetParent(child);
        }
    }
}
