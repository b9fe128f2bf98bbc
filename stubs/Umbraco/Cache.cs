// Stand-in for the Umbraco 8 host's caches (Umbraco.Core.Cache): the runtime cache that API
// controllers keep items in, in memory.
using System;
using System.Collections.Concurrent;

namespace Umbraco.Core.Cache
{
    public interface IAppPolicyCache
    {
        object Get(string key, Func<object> factory);
        void Insert(string key, Func<object> factory);
    }

    public class ObjectCacheAppCache : IAppPolicyCache
    {
        /// <summary>
        /// Entries here never expire and take no timeout, whereas Umbraco's ObjectCacheAppCache
        /// keeps them in a MemoryCache with cache policies.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();

        public object Get(string key, Func<object> factory)
            => factory == null ? (items.TryGetValue(key, out var item) ? item : null) : items.GetOrAdd(key, k => factory());

        public void Insert(string key, Func<object> factory) => items[key] = factory();
    }

    public class AppCaches
    {
        public IAppPolicyCache RuntimeCache { get; } = new ObjectCacheAppCache();
    }

    public static class AppCacheExtensions
    {
        public static T GetCacheItem<T>(this IAppPolicyCache cache, string key)
            => cache.Get(key, null) is T item ? item : default(T);

        public static void InsertCacheItem<T>(this IAppPolicyCache cache, string key, Func<T> getCacheItem)
            => cache.Insert(key, () => getCacheItem());
    }
}
