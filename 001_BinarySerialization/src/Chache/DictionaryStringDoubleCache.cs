/*
 * Pools Dictionary<string, double> instances and empties each one before storing it; the values
 * are numbers, so there are no nested containers to return to a pool.
 */
using System.Collections.Generic;

namespace BinarySerialization.Chache
{
    public class DictionaryStringDoubleCache : ObjectCacheBase<Dictionary<string, double>>
    {
        public static readonly DictionaryStringDoubleCache Instance = new DictionaryStringDoubleCache();

        protected override void Clean(Dictionary<string, double> item, bool recursive)
        {
            item.Clear();
        }
    }
}
