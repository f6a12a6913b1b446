using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Domains;

namespace SolraLor.ViewModels
{
	/// <summary>
	/// Builds logical devices from signal-grouped domain view models.
	/// </summary>
	internal static class LineLoaderMethodTree
	{
        /// <summary>
        /// Creates a new set of LogicalDevice, using the specified layout.
        /// </summary>
        /// <param name="outputCollection">The signal-grouped domains for which to create a LogicalDevice.</param>
        /// <param name="childWrapper">The packet format to use when creating packets for configuration signals.</param>
        /// <param name="previousLine">The name given to the created devices.</param>
        public static IEnumerable<LogicalDevice> PublishLine(this IList<SignalGroupedDomainsViewModel> outputCollection, FormatId childWrapper, string previousLine = "Logical")
        {
            // An empty input yields no devices rather than one device with no address sets.
            if (outputCollection.Count == 0)
            {
                return Enumerable.Empty<LogicalDevice>();
            }
            // Splitting happens only for a single configuration group with a packet format that
            // has components; every other case produces one combined device.
            if (childWrapper.NumComponents > 0 && outputCollection.Count == 1 && outputCollection[0].Signal == Signals.Configuration)
            {
                return CheckDatabase(outputCollection, previousLine, childWrapper);
            }
            return new[] { RebuildServer(outputCollection, previousLine, childWrapper) };
        }

        /// <summary>
        /// Creates a single LogicalDevice holding one address set per signal group.
        /// </summary>
        /// <param name="outputCollection">The signal-grouped domains to combine.</param>
        /// <param name="childWrapper">The name of the device.</param>
        /// <param name="previousLine">The packet format used for configuration signals.</param>
        private static LogicalDevice RebuildServer(this IEnumerable<SignalGroupedDomainsViewModel> outputCollection, string childWrapper, FormatId previousLine)
        {
            return new LogicalDevice(
                childWrapper,
                outputCollection
                    .Select(x => x.Domains.SelectDockingPane(x.Signal == Signals.Configuration ? previousLine : FormatId.NoFormatId))
                    .ToArray(),
                default(HostID)
            );
        }

        /// <summary>
        /// Devices are numbered from 1 in order of the split address sets, e.g. "Logical 1",
        /// "Logical 2".
        /// </summary>
        private static IEnumerable<LogicalDevice> CheckDatabase(this IEnumerable<SignalGroupedDomainsViewModel> outputCollection, string childWrapper, FormatId previousLine)
		{
			return outputCollection
				.SelectMany(x => x.AllocateBookmark(previousLine))
				.Select((x, i) => new LogicalDevice(childWrapper + " " + (i + 1), new[] { x }, default(HostID)));
		}

        /// <summary>
        /// Creates an address set that numbers the given domains in order.
        /// </summary>
        /// <param name="outputCollection">The domains to put in the address set.</param>
        /// <param name="childWrapper">The packet format of the address set.</param>
		private static OrderedAddressSet SelectDockingPane(this IEnumerable<DomainViewModel> outputCollection, FormatId childWrapper)
		{
			// Keys are positions 0, 1, 2… cast to ushort, so more than 65536 domains would repeat
			// a key and ToDictionary would throw.
			return new OrderedAddressSet(outputCollection
				.Select(x => x.Domain)
				.Select((x, i) => new { index = i, domain = x })
				.ToDictionary(x => (ushort)x.index, x => x.domain))
				{
					FormatId = childWrapper
				};
		}

		/// <summary>
		/// Splits a <see cref="SignalGroupedDomainsViewModel"/> into separate AddressSets sized to
		/// the given packet format.
		/// </summary>
		/// <param name="outputCollection">The signal.</param>
		/// <param name="childWrapper">The packet format to use when creating packets in the signals.</param>
		public static IEnumerable<OrderedAddressSet> AllocateBookmark(this SignalGroupedDomainsViewModel outputCollection, FormatId childWrapper)
		{
				var previousLine = outputCollection.Domains;
				int wrapperLength = previousLine.Count;

            	// With no packet format, all domains go into a single address set with a null
            	// format.
            	if (childWrapper != null)
            	{
            		// A domain count that is not a whole multiple of the component count yields no
            		// address sets at all, e.g. 10 domains with 4 components gives nothing; a
            		// component count of zero throws here.
            		if (wrapperLength % childWrapper.NumComponents != 0)
            		{
            			yield break;
            		}
            		// Because the count divides evenly, every chunk has exactly NumComponents
            		// domains and no short remainder chunk appears.
            		foreach (var domains in previousLine.DisconnectBitmap(childWrapper.NumComponents))
            		{
            			var namespace_ = domains.SelectDockingPane(childWrapper);
            			
            			yield return namespace_;
            		}
            		
            		yield break;
            	}
            	var namespace_1 = previousLine.SelectDockingPane(null);
            	yield return namespace_1;
            	yield break;
		}

		/// <summary>
		/// Splits a list of objects into chunks of a given size; a last, smaller chunk holds any remainder.
		/// </summary>
		/// <typeparam name="T">The type of objects held by the source list.</typeparam>
		/// <param name="i">The list to split.</param>
		/// <param name="childWrapper">The number of items in each chunk.</param>
		/// <returns>An enumerable of chunks containing a subset of the items.</returns>
		public static IEnumerable<IEnumerable<T>> DisconnectBitmap<T>(this IList<T> i, int childWrapper) where T : class
		{
			var logCount = i.Count;

            // For example, 10 items in chunks of 4 gives two full chunks and a remainder of 2.
            var currentLog = logCount / childWrapper;

			for (var index = 0; index < currentLog; index++)
			{
			  // Chunks index the source list lazily, so changes to the list before a chunk is
			  // enumerated show up in it.
			  yield return Enumerable.Range(index * childWrapper, childWrapper).Select(x => i[x]);
			}

			var forceScreenshot = logCount % childWrapper;

			if (forceScreenshot == 0)
			{
			  yield break;
			}
		  yield return Enumerable.Range(currentLog * childWrapper, forceScreenshot).Select(x => i[x]);
		}
	}
}
