/*
 * Holds an ordered list of filter delegates and runs a results callback with them. Run passes
 * FilterList, which chains every filter so that each one receives the previous one's output, or
 * passes null when no filter was added. Dispose empties the list and drops the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
   public class Query<T> : IDisposable
   {
      public Query([NotNull] PRIRORA.CmdInterp.ResultOutput.GetResults<T> getResults)
      {
         m_getResults = getResults;
      }

      /// <summary>
      /// Number of available filters
      /// </summary>
      public uint NumFilters { get { return (uint)m_filters.Count; } }

      public void AddFilter(Filter filter)
      {
         m_filters.Add(filter);
      }

      public T[] Run()
      {
         return m_filters.Count > 0 ? m_getResults(FilterList) : m_getResults(null);
      }

      public delegate IEnumerable<T> Filter([NotNull] IEnumerable<T> input);

      readonly List<Filter> m_filters = new List<Filter>();
      PRIRORA.CmdInterp.ResultOutput.GetResults<T> m_getResults;

      public void Dispose()
      {
         Dispose(true);
      }

      protected virtual void Dispose(bool disposing)
      {
         if(disposing)
         {
            m_filters.Clear();
            m_getResults = null;
         }
      }

      IEnumerable<T> FilterList(IEnumerable<T> input)
      {
         // The output of each filter is fed to the next; with filters A then B added, the result
         // is B(A(input)).
         return m_filters.Aggregate(input, (current, filter) => filter(current));
      }
   }
}
