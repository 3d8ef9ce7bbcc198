/*
 * Raises an element above its Panel siblings by setting its ZIndex to their highest plus one:
 * siblings at 0 and 3 give 4, no siblings give 1, and a null element or non-Panel parent does
 * nothing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelteRex.DesktopClient.WPF
{
    public static class FrameworkElementExt
    {
        public static void BringToFront(this FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
            var panel = element.Parent as Panel;
            if (panel == null)
            {
                return;
            }
            var maxZ = panel.Children.OfType<UIElement>()
              .Where(x => x != element)
              .Select(x => Panel.GetZIndex(x))
              .DefaultIfEmpty()
              .Max();
            Panel.SetZIndex(element, maxZ + 1);
        }
    }
}
