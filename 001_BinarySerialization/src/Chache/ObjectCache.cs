/*
 * Routes pooling by runtime type. The static constructor maps each of five concrete collection
 * types to the Push and Pop of its singleton pool. Callers use Push to return a container and
 * Pop<T> to get one. Types without a pool are ignored on Push and created fresh on Pop. The pools'
 * Clean methods call back into Push with recursion off to return their elements.
 */
using System;
using System.Collections.Generic;

namespace BinarySerialization.Chache
{

    public static class ObjectCache
    {
        static ObjectCache()
        {
            _pushActions[typeof(Dictionary<byte, object>)] = (value, recurcive) => DictionaryByteObjectCache.Instance.Push((Dictionary<byte, object>)value, recurcive);
            _pushActions[typeof(Dictionary<string, object>)] = (value, recurcive) => DictionaryStringObjectCache.Instance.Push((Dictionary<string, object>)value, recurcive);
            _pushActions[typeof(Dictionary<string, double>)] = (value, recurcive) => DictionaryStringDoubleCache.Instance.Push((Dictionary<string, double>)value, recurcive);
            _pushActions[typeof(List<object>)] = (value, recurcive) => ListObjectCache.Instance.Push((List<object>)value, recurcive);
            _pushActions[typeof(List<string>)] = (value, recurcive) => ListStringCache.Instance.Push((List<string>)value, recurcive);

            _popActions[typeof(Dictionary<string, object>)] = () => DictionaryStringObjectCache.Instance.Pop();
            _popActions[typeof(Dictionary<byte, object>)] = () => DictionaryByteObjectCache.Instance.Pop();
            _popActions[typeof(Dictionary<string, double>)] = () => DictionaryStringDoubleCache.Instance.Pop();
            _popActions[typeof(List<object>)] = () => ListObjectCache.Instance.Pop();
            _popActions[typeof(List<string>)] = () => ListStringCache.Instance.Pop();

        }

        private static readonly Dictionary<Type, Action<object, bool>> _pushActions = new Dictionary<Type, Action<object, bool>>();
        private static readonly Dictionary<Type, Func<object>> _popActions = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// Lookup uses the exact runtime type, so a subclass of List&lt;object&gt; or any
        /// unregistered type is silently not pooled; null is ignored.
        /// </summary>
        public static void Push(object value, bool recurcive = true)
        {
            if (value == null)
            {
                return;
            }
            // A recursive Clean calls Push again on the same thread while this lock is held;
            // Monitor locks are reentrant, so that nested call does not block.
            lock (_pushActions)
            {
                Action<object, bool> action;
                if (_pushActions.TryGetValue(value.GetType(), out action))
                {
                    action(value, recurcive);
                }
            }

        }

        /// <summary>
        /// Pooled and freshly created instances both come back empty, so callers must fill them
        /// completely.
        /// </summary>
        public static T Pop<T>() where T : new()
        {
            lock (_popActions)
            {
                Func<object> action;
                if (_popActions.TryGetValue(typeof(T), out action))
                {
                    return (T)action();
                }
            }

            return new T();
        }
    }
}
