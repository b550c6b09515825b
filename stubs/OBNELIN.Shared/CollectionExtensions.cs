// Stand-in for the marking host's shared library: the collection helper the program calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace OBNELIN.Shared
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
