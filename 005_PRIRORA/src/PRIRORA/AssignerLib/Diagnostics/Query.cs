using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.AssignerLib.Diagnostics
{
    /// <summary>
    /// A search of the assigner's controls or functions: the filters added narrow, in order, what
    /// the results delegate returns.
    /// </summary>
    public class Query<T> : IDisposable
    {
        private readonly List<ResultOutput.Filter<T>> m_filters = new List<ResultOutput.Filter<T>>();
        private ResultOutput.GetResults<T> m_getResults;

        public Query(ResultOutput.GetResults<T> getResults)
        {
            m_getResults = getResults;
        }

        /// <summary>Number of filters added.</summary>
        public int NumFilters => m_filters.Count;

        public void AddFilter(ResultOutput.Filter<T> filter)
        {
            m_filters.Add(filter);
        }

        /// <summary>
        /// Without filters the results delegate gets null, meaning everything.
        /// </summary>
        public T[] Run()
        {
            return m_filters.Count > 0 ? m_getResults(ApplyFilters) : m_getResults(null);
        }

        private IEnumerable<T> ApplyFilters(IEnumerable<T> input)
        {
            return m_filters.Aggregate(input, (current, filter) => filter(current));
        }

        public void Dispose()
        {
            m_filters.Clear();
            m_getResults = null;
        }
    }
}
