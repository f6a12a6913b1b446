using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
	/// <summary>
	/// Boolean adapter whose QuoteStub forces true whenever its own value is true and otherwise
	/// keeps the incoming value, acting as a logical OR.
	/// </summary>
	public class QueueConverter : PluginLayout
	{
		public QueueConverter( DomainContext queryID ) : base( queryID, true, false )
		{
		}

		//doesn't do anything
		protected override ValueEventArgs ClearPlugin( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			return sessionCache;
		}

		protected override ValueEventArgs QuoteStub( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			var current = ( queryID as BoolValueEventArgs ).BoolValue;
			// Example: own value true gives true regardless of the incoming value; own value false
			// passes the incoming value through.
			var scale = ( sessionCache as BoolValueEventArgs ).BoolValue ? true : current;

			return new BoolValueEventArgs( scale );
		}
	}

	///<summary>A system that uses a RealValueEventArgs to modify things, with some tuning</summary>
	public abstract class Package : PluginLayout
	{
		bool recallThreadId;
		double boundsHandled;

		///<summary>Called by QuoteStub, with values cast directly from RealValueEventArgs</summary>
		protected abstract double ExtractToolbar( double queryID, double activeFont, double sessionCache );

		///<summary>Called by ClearPlugin, with values cast directly from RealValueEventArgs</summary>
		protected abstract double SaveDialog( double queryID, double activeFont, double sessionCache );

		///<param name="queryID">DeviceConverter to command</param>
		protected Package( DeviceConverter queryID )
			: base( queryID, true, false )
		{
			recallThreadId = false;
			boundsHandled = 0;
		}

		void SaveOptions()
		{
		}

		///<param name="queryID">Values below this threshold make ClearPlugin return null; negative infinity turns the threshold off</param>
		public void ReplaceDeployment( double queryID )
		{
			//Set if we're going to use the threshold
			recallThreadId = !double.IsNegativeInfinity( queryID );
			boundsHandled = queryID;
		}

		///<summary>Returns null below the threshold, otherwise the value computed by SaveDialog</summary>
		protected override ValueEventArgs ClearPlugin( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			// With the threshold on, a value below boundsHandled yields null instead of a computed
			// value.
			if ( recallThreadId )
			{
				var magnitude = ( queryID as RealValueEventArgs ).RealValue;
				if ( magnitude < boundsHandled )
				{
					return null;
				}
			}
			
			// Arguments are passed reordered: own value first, then the incoming value, then
			// activeFont.
			var factor = SaveDialog(
						( sessionCache as RealValueEventArgs ).RealValue,
						( queryID as RealValueEventArgs ).RealValue,
						( activeFont as RealValueEventArgs ).RealValue );

			return new RealValueEventArgs( factor );
		}
		
		///<returns>Value computed by ExtractToolbar</returns>
		protected override ValueEventArgs QuoteStub( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			// Same reordering as ClearPlugin: own value, incoming value, then activeFont.
			var factor = ExtractToolbar(
						( sessionCache as RealValueEventArgs ).RealValue,
						( queryID as RealValueEventArgs ).RealValue,
						( activeFont as RealValueEventArgs ).RealValue );

			return new RealValueEventArgs( factor );
		}
	}

	///<summary>A Package that multiplies and divides by a ratio instead of offsetting by a difference</summary>
	public class DriveSerializer : Package
	{
		public DriveSerializer( DeviceConverter queryID )
			: base( queryID )
		{
		}

		void SaveOptions()
		{
		}

		///<summary>Multiplies by the ratio</summary>
		protected override double ExtractToolbar( double queryID, double activeFont, double sessionCache )
		{
			// Example: activeFont 4, sessionCache 2 gives factor 2, so 3 becomes 6.
			var factor = activeFont / sessionCache; //Will be identity if equal
			return queryID * factor;
		}

		///<summary>Divides by the ratio</summary>
		protected override double SaveDialog( double queryID, double activeFont, double sessionCache )
		{
			var factor = activeFont / sessionCache; //Will be identity if equal
			// Undoes ExtractToolbar for the same pair: 6 divided by factor 2 returns 3.
			return queryID / factor;
		}
	}
}
