/*
 * Extends BindingList so that each removal announces itself through Deleting while the item is
 * still at its index, and inserts reject items the list already contains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MoneyWentWhere.DataModel
{
    public class BindingListEx<T> : BindingList<T>
    {
        public BindingListEx()
        {
        }

        public BindingListEx(IList<T> list) : base(list)
        {
        }

        public event EventHandler<ListEventArgs> Deleting;

        // Remove item -- event should be before Removal occurs.
        protected override void RemoveItem(int index)
        {
            // Runs before removal so handlers can read the item at Index; a handler that throws
            // stops the item from being removed.
            if (Deleting != null)
            {
                Deleting(this, new ListEventArgs(index));
            }
            base.RemoveItem(index);
        }

        protected override void InsertItem(int index, T item)
        {
            if (Contains(item))
            {
                throw new InvalidOperationException("Item already present: " + item);
            }
            base.InsertItem(index, item);
        }
    }

    public class ListEventArgs : EventArgs
    {
        public readonly int Index;

        public ListEventArgs(int index)
        {
            Index = index;
        }
    }
}
