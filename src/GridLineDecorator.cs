/*
 * Wraps a ListView and, once loaded, puts an adorner on it that paints light-gray lines. There is
 * a horizontal line under each generated, visible row and a vertical line after each GridView
 * column, running from the first to the last visible row. The adorner redraws whenever the list
 * scrolls, resizes or its items change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Draws grid lines over the ListView it wraps: a line under each visible row and one at the
    /// right edge of each column.
    /// </summary>
    public class GridLineDecorator : Decorator
    {
        public GridLineDecorator()
        {
            // The adorner layer can be found only once the decorator is in the visual tree, so the
            // adorner is added on Loaded. A child that is not a ListView gets none.
            Loaded += (s, e) =>
            {
                ListView listView = Child as ListView;
                AdornerLayer layer = listView == null ? null : AdornerLayer.GetAdornerLayer(listView);
                if (layer != null)
                {
                    layer.Add(new GridLineAdorner(listView));
                }
            };
        }

        private class GridLineAdorner : Adorner
        {
            private readonly ListView _listView;
            private readonly Pen _pen = new Pen(Brushes.LightGray, 1);

            public GridLineAdorner(ListView listView) : base(listView)
            {
                _listView = listView;
                // Clicks pass through the lines to the rows beneath.
                IsHitTestVisible = false;
                // Redrawn when the lines move: the list scrolls, changes size or its columns
                // (both change the scroll extent), or its items change.
                _listView.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => InvalidateVisual()));
                _listView.SizeChanged += (s, e) => InvalidateVisual();
                ((System.Collections.Specialized.INotifyCollectionChanged)_listView.Items).CollectionChanged += (s, e) => InvalidateVisual();
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                GridView view = _listView.View as GridView;
                double top = double.NaN;
                double bottom = 0;
                double left = 0;
                foreach (object item in _listView.Items)
                {
                    // Rows the list has not generated, such as virtualized ones off screen, have
                    // no container and are skipped.
                    ListViewItem row = _listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    if (row == null || !row.IsVisible)
                    {
                        continue;
                    }
                    // This is the row's rectangle in the list's coordinates, which are the ones
                    // the adorner draws in.
                    Rect bounds = row.TransformToAncestor(_listView).TransformBounds(new Rect(row.RenderSize));
                    drawingContext.DrawLine(_pen, bounds.BottomLeft, bounds.BottomRight);
                    top = double.IsNaN(top) ? bounds.Top : top;
                    bottom = bounds.Bottom;
                    left = bounds.Left;
                }
                // No visible row, or a view other than GridView, means no column lines.
                if (view == null || double.IsNaN(top))
                {
                    return;
                }
                // Each x is the rows' left edge plus the widths of the columns so far. With widths
                // 100 and 50, the lines fall at left+100 and left+150.
                double x = left;
                foreach (GridViewColumn column in view.Columns)
                {
                    x += column.ActualWidth;
                    drawingContext.DrawLine(_pen, new Point(x, top), new Point(x, bottom));
                }
            }
        }
    }
}
