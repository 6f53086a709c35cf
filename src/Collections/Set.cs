using System.Collections.Generic;
using System.Collections;

namespace MigrationLib.Collections
{
    /// <summary>
    /// Implement a simple set class, implemented with a dictionary
    /// </summary>
    /// <typeparam name="TValue">Sets item type</typeparam>
    class Set<TValue>: IEnumerable<TValue>
    {
        ///// Constructor
        internal Set()
        {
        }

        #region Iterator
        /// <summary>
        /// Returns an iterator
        /// </summary>
        /// <returns>An iterator</returns>
        public IEnumerator<TValue> GetEnumerator()
        {
            // The keys are the set's members, so enumeration yields each value once. The order
            // follows the dictionary and is not guaranteed to match insertion order.
            return m_values.Keys.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an iterator
        /// </summary>
        /// <returns>An iterator</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)m_values.Keys).GetEnumerator();
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Checks whether a given value belongs to the set
        /// </summary>
        /// <param name="in_value">Value</param>
        /// <returns>Indicates if the value belongs to the set</returns>
        internal bool Contains(TValue in_value)
        {
            return m_values.ContainsKey(in_value);
        }
        /// <summary>
        /// Adds a value to the set
        /// </summary>
        /// <param name="in_value">Value</param>
        internal void Add(TValue in_value)
        {
            // The indexer is used rather than Dictionary.Add so that adding a value already
            // present is a silent no-op instead of throwing. A null value still throws, because
            // dictionary keys cannot be null.
            m_values[in_value] = in_value;
        }

        /// <summary>
        /// Adds a range of values to the set
        /// </summary>
        /// <param name="in_range">Range of values</param>
        internal void AddRange(IEnumerable<TValue> in_range)
        {
            // Duplicates, both within the range and against existing members, collapse to one
            // entry for the same reason as in Add.
            foreach (TValue e in in_range)
                m_values[e] = e;
        }


        /// <summary>
        /// Removes a value from the set
        /// </summary>
        /// <param name="in_value">Value</param>
        /// <returns>Indicates if the value was removed</returns>
        internal bool Remove(TValue in_value)
        {
            // Returns false rather than throwing when the value is not a member.
            return m_values.Remove(in_value);
        }

        /// <summary>
        /// Returns the set values as an array
        /// </summary>
        /// <returns>An array of the set values</returns>
        internal TValue[] ToArray()
        {
            // Returns a snapshot copy, so the caller may change the set while walking the array.
            return new List<TValue>(m_values.Keys).ToArray();
        }
        #endregion

        #region Private variables

        /// <summary>
        /// Each value is stored as both key and value; only the key is ever read.
        /// </summary>
        private Dictionary<TValue, TValue> m_values = new Dictionary<TValue, TValue>();
        #endregion
    }
}
