/*
 * A PluginLayout for real values. ClearPlugin and QuoteStub return their third argument untouched,
 * while QuoteDeployment adds its two arguments.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Commands;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Commands;

namespace PRIRORA.GenericFunctionLib
{
	public class ProcessManager : PluginLayout
	{
		/// <summary>
		/// Needs a DeviceConverter, unlike StoreAttribute, which takes any ComponentContext.
		/// </summary>
		public ProcessManager( DeviceConverter queryID )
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

		///<summary>double + double</summary>
		protected override ValueEventArgs QuoteDeployment( ValueEventArgs queryID, ValueEventArgs activeFont )
		{
			//Convert and add the two values together
			var renewPathBuilder = ( activeFont as RealValueEventArgs ).RealValue + ( queryID as RealValueEventArgs ).RealValue;
			// The as casts give null for non-real arguments, so reading RealValue then throws
			// NullReferenceException. For example, 2.5 and 1.5 give 4.0.
			return new RealValueEventArgs( renewPathBuilder );
		}
	}
}
