using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using static PRIRORA.RoutingEngine.Result;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Stores results for a pair of source and dest addresses
	/// </summary>
	internal class ToolbarSiteConditionSet : INetDecoratable
	{
		private ActivatorEventArgsConditionSet source;
		private ActivatorEventArgsConditionSet dest;

		public ActivatorEventArgsConditionSet Source
		{
			get { return this.source; }
			private set { this.source = value; }
		}

		public ActivatorEventArgsConditionSet Dest
		{
			get { return this.dest; }
			private set { this.dest = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the validation was successful
		/// </summary>
		public bool IsSuccessful
		{
			get
			{
				if (this.Source == null || this.Dest == null)
				{
					return false;
				}

				// For the pair to succeed, the source must be Ok outright, while the destination
				// may be Ok or may replace an existing route.
				return
					this.Source.Result == Ok
					&& (this.Dest.Result == Ok || this.Dest.Result == ReplacesExistingRoute);
			}
		}

		/// <summary>
		/// Gets a value indicating whether an existing route should be replaced if and when
		/// there is one at the destination of the address pair
		/// </summary>
		public bool ReplaceExistingRoute
		{
			get { return this.Dest != null && this.Dest.Result == ReplacesExistingRoute; }
		}

		/// <summary>
		/// Associates source addresses with tested destination addresses on the basis of
		/// position in the collections
		/// </summary>
		/// <param name="sourceConditionSets">
		/// The results for source addresses
		/// </param>
		/// <param name="destConditionSets">
		/// The results for destination addresses
		/// </param>
		/// <returns>
		/// An enumerator of source and destination address pairs
		/// </returns>
		public static IEnumerable<ToolbarSiteConditionSet> Zip(
			DomainInfoConditionSet sourceConditionSets,
			DockingPaneScopeConditionSet destConditionSets)
		{
			PriroraAssert.Assert(sourceConditionSets != null);
			PriroraAssert.Assert(destConditionSets != null);

			return sourceConditionSets.FlattenedAddresses.Zip(
				destConditionSets.FlattenedAddresses,
				(source, dest) => new ToolbarSiteConditionSet { Source = source, Dest = dest });
		}

		public override string ToString()
		{
			return
				new StringBuilder()
					.Append("ValidatedAddressPair ")
					.Append("[").Append(this.Source).Append("]")
					.Append("[").Append(this.Dest).Append("]")
					.ToString();
		}

		/// <summary>
		/// Returns a decorated string representation
		/// </summary>
		/// <param name="netManager">
		/// The net manager
		/// </param>
		/// <param name="flags">
		/// Controls the appearance of the string as returned by <see cref="INetDecoratable"/>
		/// </param>
		/// <returns>
		/// The string
		/// </returns>
		public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
		{
			// Unlike IsSuccessful, this method does not check for a null source or destination.
			return
				new StringBuilder()
					.Append("ValidatedAddressPair ")
					.Append("[").Append(netManager.Domains.Lookup(this.Source.Address))
					.Append("]")
					.Append("[").Append(netManager.Domains.Lookup(this.Dest.Address)).Append("]")
					.ToString();
		}
	}
}
