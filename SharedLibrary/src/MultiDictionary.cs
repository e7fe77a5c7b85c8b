/*
 * Maps each key, in sorted order, to a list of values, creating a key's list on first use and
 * dropping it when emptied.
 */
using System.Collections.Generic;

namespace SharedLibrary
{
    public class MultiDictionary<T> : MultiDictionary<string, T> { }

    public class MultiDictionary<K, T> : SortedDictionary<K, List<T>>
    {
        public MultiDictionary()
        {
        }

        protected List<T> GetKeyList(K key)
        {
            if (!ContainsKey(key))
                this[key] = new List<T>();

            return this[key];
        }
        
        public void Add(K key, T value)
        {
            GetKeyList(key).Add(value);
        }

        /// <summary>
        /// The values are copied into this key's own list, so Merge leaves the other dictionary's
        /// lists separate.
        /// </summary>
        public void Append(K key, List<T> values)
        {
            GetKeyList(key).AddRange(values);
        }

        public void Merge(MultiDictionary<K, T> other)
        {
            foreach (var pair in other)
                Append(pair.Key, pair.Value);
        }

        public void Remove(K key, T value)
        {
            // Removes the first equal value; a missing key throws KeyNotFoundException.
            this[key].Remove(value);
            if (this[key].Count == 0)
                Remove(key);
        }
    }
}
