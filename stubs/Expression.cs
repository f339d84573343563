// Stand-in for Microsoft.Expression.Drawing.Core (no package served): the AddRange extension.
using System.Collections.Generic;

namespace Microsoft.Expression.Drawing.Core
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items) collection.Add(item);
        }
    }
}
