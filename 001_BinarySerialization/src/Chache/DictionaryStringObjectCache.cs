/*
 * Pools Dictionary<string, object> instances, emptying each one before it is stored.
 */
using System.Collections.Generic;

namespace BinarySerialization.Chache
{
    public class DictionaryStringObjectCache : ObjectCacheBase<Dictionary<string, object>>
    {
        public static readonly DictionaryStringObjectCache Instance = new DictionaryStringObjectCache();

        protected override void Clean(Dictionary<string, object> item, bool recursive)
        {
            if (recursive)
            {
                foreach (var kv in item)
                {
                    // Values are returned with recursion off, so a dictionary or list held as a
                    // value is pooled, but its own contents are only cleared and not pooled.
                    ObjectCache.Push(kv.Value, false);
                }
            }

            item.Clear();
        }
        
    }
}
