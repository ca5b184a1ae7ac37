// Stand-in for the Prism package (Prism.Core), which no registry serves: the AddRange extension
// that the view models call on their ObservableCollection properties.
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, in order, so an ObservableCollection reports each addition.
        /// </summary>
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));
            if (items == null) throw new ArgumentNullException(nameof(items));

            foreach (var item in items)
                collection.Add(item);
            return collection;
        }
    }
}
