/*
 * Pools List<string> instances; strings are not pooled, so cleaning only empties the list and
 * trims its capacity to at most 100.
 */
using System.Collections.Generic;

namespace BinarySerialization.Chache
{
    public class ListStringCache : ObjectCacheBase<List<string>>
    {
        public static readonly ListStringCache Instance = new ListStringCache();

        protected override void Clean(List<string> item, bool recursive)
        {
            item.Clear();
            if (item.Capacity > 100)
            {
                item.Capacity = 100;
            }
        }
    }
}
