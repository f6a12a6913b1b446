/*
 * Holds a set of PartitionResolverPaneSite items that refuses duplicates: Add throws
 * InvalidOperationException when an equal item is already present, and Contains tests membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace RehearseMode
{
	internal sealed class PartitionSet
	{
		private readonly HashSet<PartitionResolverPaneSite> items = new HashSet<PartitionResolverPaneSite>();

		public PartitionSet()
		{
		}

		public bool Contains(PartitionResolverPaneSite item) { return items.Contains(item); }

		public void Add(PartitionResolverPaneSite item)
		{
			if (items.Contains(item))
				throw new InvalidOperationException(string.Format("{0} has already been added", item));
			items.Add(item);
		}
	}
}
