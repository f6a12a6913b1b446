/*
 * Holds a query delegate and a list of filter delegates; Execute hands the query either null, when
 * no filters were added, or ApplyFilters, which chains every filter in the order added so each
 * receives the previous one's output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
	public class FilterPipeline<T> : IDisposable
	{
		private DriveToken.GroupSite<T> query;

		private readonly List<Filter> filters = new List<Filter>();

		public FilterPipeline( DriveToken.GroupSite<T> query )
		{
			this.query = query;
		}

		public UInt32 FilterCount => (UInt32)filters.Count;

		public void AddFilter( Filter filter )
		{
			filters.Add(filter);
		}

		public T[] Execute()
		{
			if(filters.Count <= 0)
				return query((DriveToken.XmlFileAttribute<T>)null);
			return query(ApplyFilters);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose( Boolean disposing )
		{
			if(!disposing)
				return;
			filters.Clear();
			query = null;
		}

		private IEnumerable<T> ApplyFilters( IEnumerable<T> items )
		{
			// With filters [A, B] the result is B(A(items)).
			return filters.Aggregate(items , (current , filter) => filter(current));
		}

		public delegate IEnumerable<T> Filter( IEnumerable<T> input );
	}
}
