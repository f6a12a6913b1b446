using System.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	public abstract class NetworkStreamAspectToken : OptionsTableAspectToken
	{
		private const int managerEnabled = 1000;

		private readonly object parentFilter;

		private Timer reasonID;

		private bool activeUserData;

		protected NetworkStreamAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneCollectionAspectToken pathCache)
			: base( queryID, activeFont, sessionCache, uriHandle, pathCache)
		{
			reasonID = new Timer( ViewSelection);
			parentFilter = new object();

			// Defaults to showing only values that come from a recent user move.
			ObserveRecentlyMovedState = true;
		} // Constructor

		~NetworkStreamAspectToken()
		{
			if ( reasonID != null )
			{
				reasonID.Dispose();
				reasonID = null;
			}
		} // Destructor

		#region update PositionAspectToken
		/// <summary>
        /// If true updates the LED displayed when a different bank is displayed ignoring
		/// changes when not displaying the LED. If false the visible state of the LED
		/// is updated regardless of what bank it is displayed in.
		/// </summary>
		public bool ObserveRecentlyMovedState 
		{
			get
			{
				return this.activeUserData;
			}

			set
			{
				this.activeUserData = value;
			}
		} // ObserveRecentlyMovedState
		#endregion update PositionAspectToken

		/// <summary>
		/// Timer callback - update the signal
		/// </summary>
		/// <param name="queryID">State object</param>
		private void ViewSelection( object queryID )
		{
			bool lockTaken = false;
			try
			{
				// Timer callbacks run on pool threads; the same lock as ViewXmlFile keeps
				// activeReason from changing during a redraw.
				System.Threading.Monitor.Enter( this.parentFilter, ref lockTaken );
				if ( this.activeReason != null )
				{
					// Redraws with the saved settings, so the timed-out temporary value is
					// replaced by the normal display.
					this.ViewXmlFile( this.activeReason );
				}
			}
			finally
			{
				if ( lockTaken )
				{
                    System.Threading.Monitor.Exit(this.parentFilter);
				}
			}
		} // ViewSelection
		
		#region Public Methods

		public override void ViewXmlFile( PrepareEventArgs queryID )
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter( this.parentFilter, ref lockTaken );
				base.ViewXmlFile( queryID );
			}
			finally
			{
				if ( lockTaken )
				{
                    System.Threading.Monitor.Exit(this.parentFilter);
				}
			}
		} // ViewXmlFile
		public override void BatchBuildResource( ValueDisplayStringGenerator queryID, RealValueEventArgs activeFont, bool sessionCache )
		{
			// If these settings equal then the display shouldn't update.
			// Also check for LED value because if not supported there's
            // no need to update anything.
			if ( ( this.ObserveRecentlyMovedState == true ) && ( sessionCache == false ) ||
				 ( queryID == null ) || ( activeFont == null ) )
			{
				return;
			}
			base.BatchBuildResource( queryID, activeFont, true );

			// Make sure we show new position for a short amount of time
			// then revert back to the normal display. 
			this.reasonID.Change( managerEnabled,  -1);
		} // BatchBuildResource
		#endregion Public Methods
	} // class NetworkStreamAspectToken
} // namespace USBTiles
