// Stand-in for the Telerik chart controls, which can't be had here; it draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// A list that tells the chart owning it of every item added or removed, Clear included.
    /// </summary>
    public class ChartCollection<T> : Collection<T>
    {
        private readonly Action<T> added;
        private readonly Action<T> removed;

        internal ChartCollection(Action<T> added, Action<T> removed)
        {
            this.added = added;
            this.removed = removed;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            added(item);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            removed(item);
        }

        protected override void ClearItems()
        {
            List<T> items = new List<T>(this);
            base.ClearItems();
            foreach (T item in items)
            {
                removed(item);
            }
        }
    }
}
