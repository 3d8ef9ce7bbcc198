/*
 * Adds sorting to BindingList by sorting the backing List in place with a PropertyComparer built
 * from the chosen property and direction. A backing store that is not a List<T> stays unsorted,
 * and the list reports itself unsorted. RemoveSortCore only clears the flag and keeps the current
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SelteRex.DesktopClient.WPF
{
    public class SortableBindingList<T> : BindingList<T>
    {
        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        private bool _isSorted;

        protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            List<T> items = this.Items as List<T>;
            if (items != null)
            {
                PropertyComparer<T> pc = new PropertyComparer<T>(property, direction);
                items.Sort(pc);
                _isSorted = true;
                // A bound view shows the list in its new order.
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
            else
            {
                _isSorted = false;
            }
        }

        protected override bool IsSortedCore
        {
            get { return _isSorted; }
        }

        protected override void RemoveSortCore()
        {
            _isSorted = false;
        }
    }
}
