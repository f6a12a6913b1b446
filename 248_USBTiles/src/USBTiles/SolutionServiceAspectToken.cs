using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	// Acts as the bridge for sending a brightness value to the configuration 
	// interface. It displays values by sending them on to a delegate
	// to do the work.
	public class SolutionServiceAspectToken : AssignerControl
	{
		public delegate void PageOptionsAspectToken( double brightness );

		private readonly PageOptionsAspectToken urlEnabled;

		/// <summary>
		/// The delegate is stored as given; a null here would throw on the first real value
		/// displayed.
		/// </summary>
		public SolutionServiceAspectToken( PageOptionsAspectToken queryID, string activeFont, AssignerRegularity sessionCache, int uriHandle, int pathCache )
			: base( activeFont, sessionCache, uriHandle, pathCache )
		{
			urlEnabled = queryID;
		}

		public override void Prepare( PrepareEventArgs e )
		{
			// do nothing
		}

		public override void Display( ValueEventArgs e )
		{
			// Values that are not real numbers are dropped, so LED or text values never reach the
			// brightness delegate.
			RealValueEventArgs valueEventArgs = e as RealValueEventArgs;
			if ( valueEventArgs != null )
			{
				urlEnabled( valueEventArgs.RealValue );
			}
		}

	}
}
