using System;
using System.Collections;
using System.Collections.Generic;

namespace DRARAVAN.Collections
{
    /// <summary>
    /// A list that tells derived classes about every change through overridable hooks:
    /// OnValidate before an item is added, OnInsert/OnRemove once the change is made, and OnClear
    /// before the list is emptied.
    /// </summary>
    public class NotifyList<T> : IEnumerable<T>
    {
        private List<T> _items = new List<T>();

        public int Count { get { return _items.Count; } }

        public T this[int index] { get { return _items[index]; } }

        public void Add(T item)
        {
            Insert(_items.Count, item);
        }

        public void Insert(int index, T item)
        {
            OnValidate(item);
            _items.Insert(index, item);
            OnInsert(index, item);
        }

        public bool Remove(T item)
        {
            int index = _items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = _items[index];
            _items.RemoveAt(index);
            OnRemove(index, item);
        }

        public void Clear()
        {
            OnClear();
            _items.Clear();
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        protected virtual void OnClear()
        {
        }

        protected virtual void OnValidate(T value)
        {
        }

        protected virtual void OnInsert(int index, T value)
        {
        }

        protected virtual void OnRemove(int index, T value)
        {
        }

        /// <summary>
        /// The hook for an item being replaced; the list has no setter, so nothing calls it.
        /// </summary>
        protected virtual void OnSet(int index, T oldValue, T newValue)
        {
        }
    }
}
