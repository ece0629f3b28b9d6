using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A list of elements. An owning collection sets each element's owner link and index, refuses
    /// elements that another collection already owns, and reports every change to its control.
    /// A plain collection (created with ownsElements false) leaves the elements untouched.
    /// </summary>
    public class BetterListViewElementCollection<T> : BetterListViewElementCollectionBase, IList<T>, ICollection
        where T : BetterListViewElementBase
    {
        private readonly List<T> list = new List<T>();
        private readonly bool ownsElements;
        private bool isInternalChange;

        /// <summary>
        /// Creates a collection.
        /// </summary>
        /// <param name="ownsElements">Whether the collection owns the elements it holds.</param>
        public BetterListViewElementCollection(bool ownsElements)
        {
            this.ownsElements = ownsElements;
        }

        /// <summary>
        /// Creates a plain collection holding the given elements.
        /// </summary>
        public BetterListViewElementCollection(IEnumerable<T> elements)
            : this(false)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            list.AddRange(elements);
        }

        /// <summary>
        /// Number of elements.
        /// </summary>
        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// Whether the current change is made by the control itself (for example from a bound
        /// data source) rather than by user code.
        /// </summary>
        internal bool IsInternalChange
        {
            get
            {
                return isInternalChange;
            }
        }

        /// <summary>
        /// Gets or replaces the element at the given index.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return list[index];
            }
            set
            {
                if (index < 0 || index >= list.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                CheckNewElement(value);
                T oldElement = list[index];
                if (object.ReferenceEquals(oldElement, value))
                {
                    return;
                }
                list[index] = value;
                if (ownsElements)
                {
                    oldElement.SetOwner(null, -1);
                    value.SetOwner(this, index);
                }
                Dictionary<BetterListViewElementBase, int> elements = new Dictionary<BetterListViewElementBase, int>();
                elements.Add(oldElement, index);
                elements.Add(value, index);
                OnCollectionChanged(new BetterListViewElementCollectionChangeInfo(BetterListViewElementCollectionChangeType.Set, elements));
            }
        }

        /// <summary>
        /// Adds an element at the end.
        /// </summary>
        public void Add(T element)
        {
            Insert(list.Count, element);
        }

        /// <summary>
        /// Adds several elements at the end, as one change.
        /// </summary>
        public void AddRange(IEnumerable<T> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            List<T> newElements = new List<T>(elements);
            HashSet<T> distinctElements = new HashSet<T>();
            foreach (T element in newElements)
            {
                CheckNewElement(element);
                if (ownsElements && !distinctElements.Add(element))
                {
                    throw new ArgumentException("The same element is given more than once.", "elements");
                }
            }
            if (newElements.Count == 0)
            {
                return;
            }
            int startIndex = list.Count;
            list.AddRange(newElements);
            Dictionary<BetterListViewElementBase, int> changed = new Dictionary<BetterListViewElementBase, int>();
            for (int index = startIndex; index < list.Count; index++)
            {
                if (ownsElements)
                {
                    list[index].SetOwner(this, index);
                }
                changed.Add(list[index], index);
            }
            OnCollectionChanged(new BetterListViewElementCollectionChangeInfo(BetterListViewElementCollectionChangeType.Add, changed));
        }

        /// <summary>
        /// Inserts an element at the given index.
        /// </summary>
        public void Insert(int index, T element)
        {
            if (index < 0 || index > list.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            CheckNewElement(element);
            list.Insert(index, element);
            UpdateIndices(index);
            Dictionary<BetterListViewElementBase, int> changed = new Dictionary<BetterListViewElementBase, int>();
            changed.Add(element, index);
            OnCollectionChanged(new BetterListViewElementCollectionChangeInfo(BetterListViewElementCollectionChangeType.Add, changed));
        }

        /// <summary>
        /// Removes the element; gives false when the collection does not hold it.
        /// </summary>
        public bool Remove(T element)
        {
            int index = IndexOf(element);
            if (index == -1)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Removes the element at the given index.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= list.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            T element = list[index];
            list.RemoveAt(index);
            if (ownsElements)
            {
                element.SetOwner(null, -1);
            }
            UpdateIndices(index);
            Dictionary<BetterListViewElementBase, int> changed = new Dictionary<BetterListViewElementBase, int>();
            changed.Add(element, index);
            OnCollectionChanged(new BetterListViewElementCollectionChangeInfo(BetterListViewElementCollectionChangeType.Remove, changed));
        }

        /// <summary>
        /// Removes every element, as one change.
        /// </summary>
        public void Clear()
        {
            if (list.Count == 0)
            {
                return;
            }
            Dictionary<BetterListViewElementBase, int> changed = new Dictionary<BetterListViewElementBase, int>();
            for (int index = 0; index < list.Count; index++)
            {
                if (ownsElements)
                {
                    list[index].SetOwner(null, -1);
                }
                changed.Add(list[index], index);
            }
            list.Clear();
            OnCollectionChanged(new BetterListViewElementCollectionChangeInfo(BetterListViewElementCollectionChangeType.Remove, changed));
        }

        /// <summary>
        /// Whether the collection holds the element.
        /// </summary>
        public bool Contains(T element)
        {
            return IndexOf(element) != -1;
        }

        /// <summary>
        /// Index of the element in this collection, or -1.
        /// </summary>
        public int IndexOf(T element)
        {
            if (element == null)
            {
                return -1;
            }
            if (ownsElements)
            {
                return object.ReferenceEquals(element.OwnerCollection, this) ? element.Index : -1;
            }
            return list.IndexOf(element);
        }

        /// <summary>
        /// Sorts the elements with the comparer; elements that compare equal keep their order.
        /// The change lists the moved elements with their old index.
        /// </summary>
        public void Sort(IComparer<T> comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }
            if (list.Count < 2)
            {
                return;
            }
            List<T> oldOrder = new List<T>(list);
            Dictionary<T, int> oldIndices = new Dictionary<T, int>();
            for (int index = 0; index < oldOrder.Count; index++)
            {
                oldIndices[oldOrder[index]] = index;
            }
            list.Sort(delegate(T first, T second)
            {
                int result = comparer.Compare(first, second);
                return result != 0 ? result : oldIndices[first].CompareTo(oldIndices[second]);
            });
            Dictionary<BetterListViewElementBase, int> moved = new Dictionary<BetterListViewElementBase, int>();
            for (int index = 0; index < list.Count; index++)
            {
                if (!object.ReferenceEquals(list[index], oldOrder[index]))
                {
                    moved.Add(list[index], oldIndices[list[index]]);
                }
            }
            if (moved.Count == 0)
            {
                return;
            }
            UpdateIndices(0);
            OnCollectionChanged(new BetterListViewElementCollectionChangeInfo(BetterListViewElementCollectionChangeType.Sort, moved));
        }

        /// <summary>
        /// Marks the following changes as made by the control itself.
        /// </summary>
        internal void BeginSetInternal()
        {
            isInternalChange = true;
        }

        /// <summary>
        /// Ends the changes made by the control itself.
        /// </summary>
        internal void EndSetInternal()
        {
            isInternalChange = false;
        }

        /// <summary>
        /// Copies the elements to an array.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Enumerates the elements in order.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Gives the number of elements, and with verbose each element on its own line.
        /// </summary>
        public string ToString(bool verbose)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0} (Count = {1})", GetType().Name, list.Count);
            if (verbose)
            {
                foreach (T element in list)
                {
                    builder.AppendLine();
                    builder.AppendFormat("  [{0}] {1}", element.Index, element);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reports a change to the owning control.
        /// </summary>
        internal virtual void OnCollectionChanged(BetterListViewElementCollectionChangeInfo changeInfo)
        {
            if (!ownsElements)
            {
                return;
            }
            BetterListViewBase control = OwnerControl;
            if (control != null)
            {
                control.OnCollectionChanged(this, changeInfo);
            }
        }

        /// <summary>
        /// Checks an element about to enter the collection.
        /// </summary>
        internal virtual void CheckNewElement(T element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (ownsElements && element.OwnerCollection != null)
            {
                throw new ArgumentException("The element already belongs to a collection; remove it from there first.", "element");
            }
        }

        private void UpdateIndices(int startIndex)
        {
            if (!ownsElements)
            {
                return;
            }
            for (int index = startIndex; index < list.Count; index++)
            {
                list[index].SetOwner(this, index);
            }
        }

        bool ICollection<T>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return false;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return this;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)list).CopyTo(array, index);
        }
    }
}
