using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    /// <summary>
    /// A list that may be changed while other threads enumerate it: enumeration runs over a copy.
    /// </summary>
    public class ThreadSafeList<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly object _lock = new object();

        public void Add(T item)
        {
            lock (_lock) _items.Add(item);
        }

        public bool Remove(T item)
        {
            lock (_lock) return _items.Remove(item);
        }

        /// <summary>
        /// Replaces the whole content in one step.
        /// </summary>
        public void Reset(IEnumerable<T> items)
        {
            var newItems = items.ToList();
            lock (_lock)
            {
                _items.Clear();
                _items.AddRange(newItems);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_lock) return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
