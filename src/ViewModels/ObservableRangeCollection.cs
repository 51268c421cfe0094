/*
 * An ObservableCollection that adds many items with one notification. Both methods write to the
 * underlying Items list directly, which skips per-item events, and then raise Count, the indexer
 * and a single Reset. CheckReentrancy guards against changes made from inside a CollectionChanged
 * handler.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DraviNia.ViewModels;

public sealed class ObservableRangeCollection<T> : ObservableCollection<T>
{
    public void InsertRange(int index, IEnumerable<T> items)
    {
        CheckReentrancy();
        // Out-of-range indexes are clamped: -3 inserts at the front, and any index past the end
        // appends.
        var insertIndex = Math.Clamp(index, 0, Items.Count);
        foreach (var item in items)
        {
            Items.Insert(insertIndex, item);
            insertIndex++;
        }

        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public void ReplaceAll(IEnumerable<T> items)
    {
        CheckReentrancy();
        Items.Clear();
        foreach (var item in items)
            Items.Add(item);
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
