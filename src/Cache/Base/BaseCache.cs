using System;
using System.Collections.Generic;
using Enyim.Caching;

namespace Obravel.Cache.Base
{
    /// <summary>
    /// A table kept in each process's memory. Memcached holds under "CacheVersion_" + Key the
    /// version that should be served; while it announces a newer one, the table answers nothing.
    /// </summary>
    public abstract class BaseCache<TKey, TValue>
    {
        private Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();
        private int _version;

        protected abstract byte Key { get; }

        public bool TryUpdate(IDictionary<TKey, TValue> dictionary, int newVersion, out int count)
        {
            var isNewer = newVersion > _version;

            if (isNewer)
            {
                _dictionary = new Dictionary<TKey, TValue>(dictionary);
                _version = newVersion;
            }

            count = _dictionary.Count;
            return isNewer;
        }

        public bool TryGet(TKey key, out TValue value, IMemcachedClient cacheClient)
        {
            var announcedVersion = cacheClient.Get("CacheVersion_" + Key);

            if (announcedVersion != null && Convert.ToInt32(announcedVersion) > _version)
            {
                value = default(TValue);
                return false;
            }

            return _dictionary.TryGetValue(key, out value);
        }

        public bool ContainsKey(TKey key, IMemcachedClient cacheClient)
        {
            TValue value;
            return TryGet(key, out value, cacheClient);
        }
    }
}
