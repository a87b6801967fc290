/*
 * Fixed-order pool of reusable objects. The first ValidCount items are the live ones; New hands
 * out the next spare item (creating more when every item is live) and CleanUp moves every item
 * whose predicate is false behind the live range, where New can hand it out again. The pooled
 * types only have non-public parameterless constructors, so items are made through reflection.
 * The pool does no locking itself: the collections lock the pool object around every call.
 */
using System;

namespace CYLATO
{
    public sealed class Pool<T> where T : class
    {
        #region Variables
        readonly Predicate<T> isValid;
        T[] items;
        int validCount;
        #endregion

        #region Properties
        /// <summary>
        /// Number of live items, stored at indices 0 to ValidCount - 1.
        /// </summary>
        public int ValidCount
        {
            get { return validCount; }
        }

        /// <summary>
        /// Gets the live item at index (0 to ValidCount - 1).
        /// </summary>
        public T this[int index]
        {
            get
            {
                return items[index];
            }
        }
        #endregion

        #region Function
        public Pool(int initialCount, Predicate<T> isValid)
        {
            this.isValid = isValid;
            items = new T[Math.Max(initialCount, 1)];
            for (int i = 0; i < items.Length; i++)
                items[i] = CreateItem();
        }

        /// <summary>
        /// Returns a spare item and counts it as live; the caller resets it before use. When every
        /// item is live the pool doubles in size.
        /// </summary>
        public T New()
        {
            if (validCount == items.Length)
            {
                int oldLength = items.Length;
                Array.Resize(ref items, oldLength * 2);
                for (int i = oldLength; i < items.Length; i++)
                    items[i] = CreateItem();
            }
            return items[validCount++];
        }

        /// <summary>
        /// Moves every live item whose predicate is false out of the live range; each one is swapped
        /// with the last live item, so the order of the live items may change.
        /// </summary>
        public void CleanUp()
        {
            int i = 0;
            while (i < validCount)
            {
                T item = items[i];
                if (isValid(item))
                {
                    i++;
                    continue;
                }
                // The item stays in the array, just past the live range, to be handed out again.
                validCount--;
                items[i] = items[validCount];
                items[validCount] = item;
            }
        }

        static T CreateItem()
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
        #endregion
    }
}
