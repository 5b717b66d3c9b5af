/*
 * Pools List<object> instances and, when recursive, returns their elements one level deep to
 * ObjectCache.
 */
using System.Collections.Generic;

namespace BinarySerialization.Chache
{
    public class ListObjectCache : ObjectCacheBase<List<object>>
    {
        public static readonly ListObjectCache Instance = new ListObjectCache();

        protected override void Clean(List<object> item, bool recursive)
        {
            if (recursive)
            {
                foreach (var i in item)
                {
                    ObjectCache.Push(i, false);
                }
            }

            item.Clear();
            // Clear keeps the backing array, so a list that grew to 1000 slots has its capacity
            // cut to 100 before being pooled.
            if (item.Capacity > 100)
            {
                item.Capacity = 100;
            }
        }
    }
}
