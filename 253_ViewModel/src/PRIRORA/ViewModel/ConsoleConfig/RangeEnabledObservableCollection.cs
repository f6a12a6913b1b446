/*
 * An observable collection that can take many items at once and raise a single Reset notification
 * instead of one Add event per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    public class RangeEnabledObservableCollection<T> : ObservableCollection<T>
    {
        public RangeEnabledObservableCollection() : base()
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();

            foreach (var item in items)
            {
                // Writing to the inner Items list bypasses the per-item notifications that Add
                // would raise.
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // Reset makes bound views re-read the whole list. It is raised even when items was
            // empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ClearAndAddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            // Clearing Items raises nothing, so the one Reset from AddRange covers both the clear
            // and the adds.
            Items.Clear();
            AddRange(items);
        }

    }
}
