/*
 * Compares the boxed values that the descriptor reads from both items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Compares two items by one property, nulls first, for SortableBindingList.
    /// </summary>
    public class PropertyComparer<T> : IComparer<T>
    {
        private readonly PropertyDescriptor _property;
        private readonly ListSortDirection _direction;

        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public int Compare(T x, T y)
        {
            // Comparer<object>.Default uses the first value's IComparable and throws
            // ArgumentException when neither value implements it.
            int result = Comparer<object>.Default.Compare(_property.GetValue(x), _property.GetValue(y));
            // Descending flips the sign: comparing 3 with 5 gives a negative result, negated to
            // positive, so 5 sorts first.
            return _direction == ListSortDirection.Descending ? -result : result;
        }
    }
}
