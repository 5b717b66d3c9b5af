/*
 * Keeps up to MaxItems reusable instances of T on a stack, with a HashSet mirroring its contents
 * so the same instance cannot be stored twice. Pop hands out the most recently stored item, or a
 * new one from New when empty; Push cleans an item through the Clean hook, inside the lock, and
 * stores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BinarySerialization.Chache
{
    /// <summary>
    /// Базовый кеш для цикла
    /// </summary>
    public class ObjectCacheBase<T> where T : new()
    {
        private readonly HashSet<T> _set = new HashSet<T>();
        private readonly Stack<T> _cache = new Stack<T>();
        private int _maxItems = 128;

        public int MaxItems { get { return _maxItems; } set { _maxItems = value; } }
        /// <summary>
        /// Взять из кеша
        /// </summary>
        public T Pop()
        {
            lock (_cache)
            {
                if (_cache.Count > 0)
                {
                    var result = _cache.Pop();
                    _set.Remove(result);
                    return result;
                }
            }

            return New();
        }

        /// <summary>
        /// Получить в кеш
        /// </summary>
        public bool Push(T item, bool recursive)
        {
            lock (_cache)
            {
                if (_set.Contains(item))
                {
                    // An instance already in the pool is rejected with false; the HashSet uses the
                    // type's equality, which for the pooled List and Dictionary types is reference
                    // identity.
                    return false;
                }

                // When the pool is full the item is neither cleaned nor stored, yet Push still
                // returns true.
                if (_cache.Count < MaxItems)
                {
                    Clean(item, recursive);
                    _cache.Push(item);
                    _set.Add(item);
                }

                return true;
            }
        }

        protected virtual T New()
        {
            return new T();
        }

        protected virtual void Clean(T item, bool recursive)
        {

        }
    }
}
