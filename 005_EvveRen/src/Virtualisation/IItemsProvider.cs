/*
 * Declares a contract over items of type T keyed by K, with asynchronous calls that return lists
 * of items for a count, and synchronous calls that compare, match, filter and convert keys.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvveRen.Virtualisation
{
    public interface IItemsProvider<T, K>
    {
        Task<IList<T>> First(uint count);

        Task<IList<T>> First(K key, uint count);

        Task<IList<T>> Last(uint count);

        Task<IList<T>> Last(K key, uint count);

        /// <summary>
        /// Takes a signed int count, unlike First and Last, which take uint.
        /// </summary>
        Task<IList<T>> FindRange(K key, int count);

        Task<IList<T>> FindMatch(K key, int count);

        int CompareSearchKey(string k1, K k2);

        int Compare(K k1, K k2);

        bool StartsWith(string searchValue, K k2);

        bool Filter(K filter, T value);

        K Key(T item);

        K Key(string searchText);

        bool IsEmpty(K key);

        string AsString(K key);
    }
}
