/*
 * A PluginLayout built with flags true and false, whose ClearPlugin and QuoteStub both return
 * their third argument and leave the value as it is.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Commands;

namespace PRIRORA.GenericFunctionLib
{
	public class StoreAttribute : PluginLayout
	{
		public StoreAttribute( ComponentContext queryID )
			: base( queryID, true, false )
		{
		}

		///<summary>Does nothing to your RealValueEventArgs</summary>
		protected override ValueEventArgs ClearPlugin( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			return sessionCache;
		}

		///<summary>Does nothing to your RealValueEventArgs</summary>
		protected override ValueEventArgs QuoteStub( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			return sessionCache;
		}
	}
}
