/*
 * Keeps up to 26 strings in most-recently-used order, each stored under a single lowercase letter
 * key. _Order lists the keys with the most recent first, and _Items maps each key to its string;
 * Push, Pop and both Remove methods update the two together. Strings are matched without regard to
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.Install
{
    //========================================================================
    public class MostRecentlyUsedList
    {
        /// <summary>
        /// The first element is the key of the most recent item.
        /// </summary>
        List<char> _Order;
        Dictionary<char, string> _Items;
        public MostRecentlyUsedList()
        {
            _Order = new List<char>();
            _Items = new Dictionary<char, string>();
        }
        public MostRecentlyUsedList(IEnumerable<char> Order, Dictionary<char, string> Items)
        {
            _Order = Order.ToList();
            // Items whose key is not in Order are dropped, so _Items holds no key that _Order
            // lacks.
            _Items = Items.Where(kvp => Order.Contains(kvp.Key))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        internal void Push(string item)
        {
            if (string.IsNullOrEmpty(item))
                return;

            // A case-insensitive match only moves the existing key to the front; the stored
            // spelling is kept.
            var existent = _Items.Where(kvp => kvp.Value.Equals(item, StringComparison.OrdinalIgnoreCase));
            if (existent.Any())
            {
                MoveToFront(existent.First());
                return;
            }

            // Picks the first letter from a to z not yet in use; for example, with b and a in use,
            // c is chosen. When all 26 are taken, the least recent key (the last in _Order) is
            // evicted and its letter is reused.
            char? key = "abcdefghijklmnopqrstuvwxyz".Where(c => !_Order.Contains(c)).Select(c => (char?)c).FirstOrDefault();
            if (key == null)
            {
                key = _Order.Last();
                _Items.Remove(key.Value);
                _Order.Remove(key.Value);
            }

            _Order.Insert(0, key.Value);
            _Items.Add(key.Value, item);

        }

        internal string Pop()
        {
            // Removes and returns the most recent item, or returns null when the list is empty.
            if (_Order.Count > 0)
            {
                char key = _Order[0];
                var item = _Items[key];
                _Items.Remove(key);
                _Order.Remove(key);
                return item;
            }
            else
            {
                return null;
            }
        }

        internal int Count { get { return _Order.Count; } }
        internal IEnumerable<char> Order { get { return _Order; } }
        internal IEnumerable<KeyValuePair<char, string>> Items { get { return _Items; } }

        void MoveToFront(KeyValuePair<char, string> keyValuePair)
        {
            char key = keyValuePair.Key;
            _Order.Remove(key);
            _Order.Insert(0, key);
        }

        internal void Remove(string item)
        {
            // Only the first match is removed. Push never adds a second case-insensitively equal
            // string.
            var items = _Items.Where(kvp => kvp.Value.Equals(item, StringComparison.OrdinalIgnoreCase)).ToList();
            if (items.Any())
            {
                _Items.Remove(items.First().Key);
                _Order.Remove(items.First().Key);
            }
        }
        internal void RemoveWithPrefix(string prefix)
        {
            // ToList copies the matches first, so removing entries does not change _Items while it
            // is being enumerated.
            foreach (var kvp in _Items.Where(kvp => kvp.Value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                _Items.Remove(kvp.Key);
                _Order.Remove(kvp.Key);
            }
        }
    }
}
