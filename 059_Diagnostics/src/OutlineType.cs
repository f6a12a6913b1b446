using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.CmdInterp.DirectoryStream;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Provides a way of caching data for eternal access without the inefficiency of continually
    /// creating new instances of T[]
    /// </summary>
    /// <typeparam name="T0">The type of the class items to be cached</typeparam>
    public class OutlineType<T0> : IDisposable
    {
        /// <summary>
        /// Represents a way in which items may be filtered.
        /// </summary>
        /// <param name="input">The items available to be filtered</param>
        /// <returns>The items remaining after the filtering process has taken place</returns>
        public delegate IEnumerable<T0> WindowOptions(IEnumerable<T0> input);

        BitmapQueue<T0> source;
        readonly List<WindowOptions> filters = new List<WindowOptions>();
        /// <summary>
        /// Number of filters added, not number of items.
        /// </summary>
        public uint JoinPage
        {
            get { return (uint)filters.Count; }
        }

        /// <summary>
        /// Construct a new OutlineType tracker
        /// </summary>
        /// <param name="source">Delegate for providing the initial data items</param>
        public OutlineType(BitmapQueue<T0> source)
        {
            this.source = source;
        }

        /// <summary>
        /// Add a filter
        /// </summary>
        /// <param name="filter">The item to be added to the filters</param>
        public void FreeControl(WindowOptions filter)
        {
            this.filters.Add(filter);
        }

        /// <summary>
        /// Get an array of the items which is updated by inquiring from the data sources and run
        /// through the filter.
        /// </summary>
        /// <returns>An array of the data items available</returns>
        public T0[] CleanComponent()
        {
            // do we need to access the input data set to perform any filtering?
            return filters.Count > 0 ? source(ApplyFilters) : source(null);
        }

        #region IDisposable members
        /// <summary>
        ///     Checks if already disposed and then disposes resources if needed
        /// </summary>
        public void Dispose()
        {
            QuoteControl(true);
        }

        /// <summary>
        ///     Does the actual dispose event that must be called directly or in the destructor
        /// </summary>
        /// <param name="disposing">Must be true or it will do nothing</param>
        protected virtual void QuoteControl(bool disposing)
        {
            if (disposing)
            {
                this.filters.Clear();
                source = null;
            }
        }
        #endregion IDisposable members

        IEnumerable<T0> ApplyFilters(IEnumerable<T0> input)
        {
            // Aggregate threads the input through each filter in turn, e.g. filters A then B give
            // B(A(input)).
            return filters.Aggregate(input, ApplyFilter);
        }

        static IEnumerable<T0> ApplyFilter(IEnumerable<T0> input, WindowOptions filter)
        {
            return filter(input);
        }
    }
}
