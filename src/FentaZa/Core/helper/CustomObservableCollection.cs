/*
 * Observable collection that can tell bound views that one item changed, without replacing it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace FentaZa.Core.helper
{
    public class CustomObservableCollection<T> : ObservableCollection<T>
    {
        public CustomObservableCollection() : base()
        {

        }

        public CustomObservableCollection(IEnumerable<T> items) : this()
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Raises Replace with the item as both old and new at its current index, so views redraw
        /// that row while the contents stay the same.
        /// </summary>
        public void ReportItemChange(T item)
        {
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, IndexOf(item));

            OnCollectionChanged(args);
        }
    }
}
