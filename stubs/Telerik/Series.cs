// Stand-in for the Telerik chart controls, which can't be had here; it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// A series of items; CategoryBinding and ValueBinding name the item properties that give each
    /// point's horizontal and vertical values.
    /// </summary>
    public abstract class CartesianSeries
    {
        private IEnumerable itemsSource;
        // Least and greatest value per property name, kept until the items change: the axes ask
        // for them on every pointer conversion.
        private readonly Dictionary<string, IComparable[]> extremes = new Dictionary<string, IComparable[]>();

        public string CategoryBinding { get; set; }
        public string ValueBinding { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged oldItems)
                {
                    oldItems.CollectionChanged -= Items_CollectionChanged;
                }
                itemsSource = value;
                extremes.Clear();
                if (value is INotifyCollectionChanged newItems)
                {
                    newItems.CollectionChanged += Items_CollectionChanged;
                }
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            extremes.Clear();
        }

        /// <summary>
        /// The least and greatest values of the named item property, or null when there are no
        /// items.
        /// </summary>
        internal IComparable[] Extremes(string member)
        {
            if (itemsSource == null || member == null)
            {
                return null;
            }
            IComparable[] found;
            if (!extremes.TryGetValue(member, out found))
            {
                foreach (object item in itemsSource)
                {
                    IComparable value = (IComparable)item.GetType().GetProperty(member).GetValue(item);
                    if (found == null)
                    {
                        found = new IComparable[] { value, value };
                    }
                    else if (value.CompareTo(found[0]) < 0)
                    {
                        found[0] = value;
                    }
                    else if (value.CompareTo(found[1]) > 0)
                    {
                        found[1] = value;
                    }
                }
                extremes[member] = found;
            }
            return found;
        }
    }

    public class AreaSeries : CartesianSeries
    {
    }

    public class LineSeries : CartesianSeries
    {
    }
}
