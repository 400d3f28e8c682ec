// Stand-in for the framework's caching base (Fenlalio.CommonLibrary.Caching): a thread-safe store
// that fills a missing entry through AddInternal, and the helper that composes versioned keys.
using System.Collections.Concurrent;
using System.Linq;

namespace Fenlalio.CommonLibrary.Caching
{
    public abstract class Cache<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, TValue> items = new ConcurrentDictionary<TKey, TValue>();

        protected abstract TValue AddInternal(TKey key);

        /// <summary>
        /// Returns the stored value; on a miss, returns what AddInternal gives, and stores it unless
        /// it is null.
        /// </summary>
        public virtual TValue Get(TKey key)
        {
            TValue value;
            if (!items.TryGetValue(key, out value))
            {
                value = AddInternal(key);
                if (value != null)
                {
                    items[key] = value;
                }
            }
            return value;
        }

        public void Add(TKey key, TValue value) => items[key] = value;

        public void Remove(TKey key) => items.TryRemove(key, out _);

        public bool ContainsKey(TKey key) => items.ContainsKey(key);

        public virtual ConcurrentDictionary<TKey, TValue> GetAll() => items;

        public virtual void WarmUp()
        {
        }

        public virtual void ClearCache() => items.Clear();

        public virtual ConcurrentDictionary<string, string> GetFullInfo() =>
            new ConcurrentDictionary<string, string>(items.ToDictionary(o => o.Key.ToString(), o => o.Value?.ToString()));

        public virtual void RemoveSingleEntry(TKey key) => Remove(key);
    }

    /// <summary>Composes and splits keys of the form "code|version|norm".</summary>
    public static class CacheKeyHelper
    {
        private const char Separator = '|';

        public static string GetKey(string code, string version, string norm) => string.Join(Separator, code, version, norm);

        public static bool IsComposedKey(string key) => key.Contains(Separator);

        public static void GetKeyPart(string key, out string code, out string version, out string norm)
        {
            string[] parts = key.Split(Separator);
            code = parts[0];
            version = parts.ElementAtOrDefault(1);
            norm = parts.ElementAtOrDefault(2);
        }
    }
}
