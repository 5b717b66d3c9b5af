/*
 * Pools Dictionary<byte, object> instances; cleaning empties a dictionary and, when recursive,
 * first returns each value to ObjectCache with recursion off, so only one nesting level is pooled.
 */
using System.Collections.Generic;

namespace BinarySerialization.Chache
{
    public class DictionaryByteObjectCache : ObjectCacheBase<Dictionary<byte, object>>
    {
        public static readonly DictionaryByteObjectCache Instance = new DictionaryByteObjectCache();

        protected override void Clean(Dictionary<byte, object> item, bool recursive)
        {
            if (recursive)
            {
                foreach (var kv in item)
                {
                    ObjectCache.Push(kv.Value, false);
                }
            }

            item.Clear();
        }
    }
}
