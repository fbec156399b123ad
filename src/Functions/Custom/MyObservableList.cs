/*
 * List<T> that raises ItemAdded after Add and ItemRemoved only after a successful Remove; both
 * hide rather than override, so calls through a List<T> reference raise nothing.
 */
using System;
using System.Collections.Generic;

namespace SybeFen.Functions.Custom
{
    public class MyObservableList<T> : List<T>
    {
        public event Action<T> ItemAdded;
        public event Action<T> ItemRemoved;

        public new void Add(T item)
        {
            base.Add(item);
            ItemAdded?.Invoke(item);
        }

        public new bool Remove(T item)
        {
            var removed = base.Remove(item);
            if (removed)
            {
                ItemRemoved?.Invoke(item);
            }
            return removed;
        }
    }
}
