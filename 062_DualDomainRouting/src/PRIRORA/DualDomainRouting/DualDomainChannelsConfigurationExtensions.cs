using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DualDomainRouting
{
	public static class DualDomainChannelsConfigurationExtensions
	{
		/// <summary>
		/// Skips the starting offset, then takes ChannelCount items. Each step returns fewer items
		/// rather than throwing when the sequence is too short. For example, offset 4 and count 8
		/// on 1 to 16 give 5 to 12.
		/// </summary>
		public static IEnumerable<T> SelectDualDomainRoutingChannels<T>( this IEnumerable<T> enumerable, ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsConfiguration )
		{
			UtilsLib.PriroraAssert.Assert( enumerable != null, nameof(enumerable) + " != null" );
            UtilsLib.PriroraAssert.Assert( dualDomainChannelsConfiguration != null, nameof(dualDomainChannelsConfiguration) + " != null" );

			return enumerable
				.Skip( dualDomainChannelsConfiguration.StartingChannelOffset )
				.Take( dualDomainChannelsConfiguration.ChannelCount );
		}

		/// <summary>
		/// For a given IEnumerable, select channels that are obtainable through TDM. If the dante domain has a starting channel offset, then TDM would have
		/// a "range" of channels where the samples did not come from Dante, but where TDM could either be sending them, or passing through from Andiamo.
		/// </summary>
		public static IEnumerable< T > SelectVirtualTieLinesChannels< T >( this IEnumerable< T > enumerable, ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsConfiguration )
		{
			UtilsLib.PriroraAssert.Assert( enumerable != null, nameof(enumerable) + " != null" );
			UtilsLib.PriroraAssert.Assert( dualDomainChannelsConfiguration != null, nameof(dualDomainChannelsConfiguration) + " != null" );


			// With an offset, only the channels before the range are chosen, for example 0 to 3
			// for offset 4. With no offset, only the channels after the range are chosen.
			if( dualDomainChannelsConfiguration.StartingChannelOffset > 0 )
			{
				return enumerable.Take( dualDomainChannelsConfiguration.StartingChannelOffset );
			}

			return enumerable.Skip( dualDomainChannelsConfiguration.ChannelCount );
		}
	}
}
