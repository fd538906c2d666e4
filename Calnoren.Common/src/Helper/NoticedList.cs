/*
 * Wraps List<T> so that adding, inserting, replacing, removing and clearing items also invoke two
 * optional callbacks: one gets only the kind of change, the other also gets the affected items.
 * The members are hidden with new rather than overridden, so the callbacks fire only when the list
 * is used through a NoticedList<T> reference; calls made through List<T>, IList<T> or other
 * interfaces reach the base list without notice. Each mutator changes the base list first and then
 * invokes OnItemChanged before OnItemChangedWithItemInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Calnoren.Common.Helper
{
    public class NoticedList<T> : List<T> where T : class
    {
        #region Action
        public Action<NotifyCollectionChangedAction> OnItemChanged;

        public Action<NotifyCollectionChangedAction, List<T>> OnItemChangedWithItemInfo;
        #endregion Action

        #region 继承方法
        public new T this[int index]
        {
            // Out-of-range reads return null instead of throwing, so callers cannot tell a missing
            // slot from a stored null.
            get
            {
                if (index >= 0 && index < this.Count)
                {
                    return base[index];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Because T is a reference type, != compares references, so assigning the same
                // instance again raises nothing; an out-of-range index throws from base[index]
                // before any callback.
                if (base[index] != value)
                {
                    base[index] = value;
                    OnItemChanged?.Invoke(NotifyCollectionChangedAction.Replace);
                    OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Replace, new List<T>() { value });
                }
            }
        }

        public new void Add(T item)
        {
            base.Add(item);
            OnItemChanged?.Invoke(NotifyCollectionChangedAction.Add);
            OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Add, new List<T>() { item });
        }

        public new void AddRange(IEnumerable<T> collection)
        {
            base.AddRange(collection);
            OnItemChanged?.Invoke(NotifyCollectionChangedAction.Add);
            // The collection is enumerated twice, once by AddRange and once by ToList, so a lazily
            // produced sequence is evaluated again for the callback.
            OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Add, collection.ToList());
        }

        public new void Clear()
        {
            base.Clear();
            OnItemChanged?.Invoke(NotifyCollectionChangedAction.Reset);
            OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Reset, this);
        }

        public new void Insert(int index, T item)
        {
            base.Insert(index, item);
            OnItemChanged?.Invoke(NotifyCollectionChangedAction.Add);
            OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Add, new List<T>() { item });
        }

        public new void InsertRange(int index, IEnumerable<T> collection)
        {
            base.InsertRange(index, collection);
            OnItemChanged?.Invoke(NotifyCollectionChangedAction.Add);
            OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Add, collection.ToList());
        }

        public new bool Remove(T item)
        {
            var r = base.Remove(item);
            // Callbacks fire only when an item was actually found and removed.
            if (r)
            {
                OnItemChanged?.Invoke(NotifyCollectionChangedAction.Remove);
                OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Remove, new List<T>() { item });
            }

            return r;
        }

        public new int RemoveAll(Predicate<T> match)
        {
            // Matches are captured before removal since they are gone afterwards, so match runs
            // twice per element; with items a, b, c and a match for b and c, the callback gets [b,
            // c] and 2 is returned.
            var list = this.Where(u => match(u)).ToList();
                
            var r = base.RemoveAll(match);
            if (r > 0)
            {
                OnItemChanged?.Invoke(NotifyCollectionChangedAction.Remove);
                OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Remove, list);
            }

            return r;
        }

        public new void RemoveAt(int index)
        {
            // Uses the null-returning indexer, so an invalid index yields null here and the
            // exception comes from base.RemoveAt, before any callback.
            var item = this[index];
            base.RemoveAt(index);
            OnItemChanged?.Invoke(NotifyCollectionChangedAction.Remove);
            OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Remove, new List<T>() { item });
        }

        public new void RemoveRange(int index, int count)
        {
            // Items are copied before removal so the callback can report them; Skip and Take clamp
            // silently, but base.RemoveRange throws for a range outside the list.
            var items = this.Skip(index).Take(count).ToList();
            base.RemoveRange(index, count);
            OnItemChanged?.Invoke(NotifyCollectionChangedAction.Remove);
            OnItemChangedWithItemInfo?.Invoke(NotifyCollectionChangedAction.Remove, items);
        }
        #endregion 继承方法
    }
}
