using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Represents a group of validated addresses
	/// </summary>
	internal abstract class SymbolTreeConditionSet
	{
		private ActivatorEventArgsConditionSet[][] addresses;
		private ActivatorEventArgsConditionSet[] flattenedAddresses;

		protected SymbolTreeConditionSet(IEnumerable<ActivatorEventArgsConditionSet[]> addresses)
		{
			// The input is materialised once, so the validation it drives runs at construction
			// time and is not repeated on every read.
			this.Addresses = addresses.ToArray();
			this.FlattenedAddresses =
				this.Addresses.SelectMany(a => a).Where(a => a.Address.IsComponent).ToArray();
		}

		/// <summary>
		/// Gets the validated addresses
		/// </summary>
		public ActivatorEventArgsConditionSet[][] Addresses
		{
			get { return this.addresses; }
			private set { this.addresses = value; }
		}

		/// <summary>
		/// Gets the validated addresses in a single flat collection
		/// </summary>
		public ActivatorEventArgsConditionSet[] FlattenedAddresses
		{
			get { return this.flattenedAddresses; }
			private set { this.flattenedAddresses = value; }
		}
	}
}
