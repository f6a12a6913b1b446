using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
	///<summary>A Package that offsets by the difference between two values, unlike DriveSerializer</summary>
	public class PageSettings : Package
	{
		public PageSettings( DeviceConverter queryID )
			: base( queryID )
		{
		}

		///<summary>Adds</summary>
		protected override double ExtractToolbar( double queryID, double activeFont, double sessionCache )
		{
			// Example: activeFont 5, sessionCache 2 gives 3, so 10 becomes 13.
			var x = activeFont - sessionCache;
			return queryID + x;
		}

		///<summary>Subtracts</summary>
		protected override double SaveDialog( double queryID, double activeFont, double sessionCache )
		{
			var x = activeFont - sessionCache;
			//If the difference is infinite
			if ( double.IsInfinity( x ) )
			{
				// An infinite difference would make the result infinite or NaN, so the own value
				// is returned instead.
				return sessionCache;
			}
			return queryID - x;
		}
	}
}
