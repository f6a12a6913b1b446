using PRIRORA.NetworkTypes;

namespace USBTiles
{
	public abstract class ToolboxHelperAspectToken : DialogSettingsAspectToken
	{
		#region Properties
		protected readonly PaneCollectionAspectToken captionLength;

		private bool filterPosition;

		/// <summary>
		/// Are we in test mode?
		/// </summary>
		public bool InTestMode
		{
			get
			{
				return this.filterPosition;
			}

			set
			{
				this.filterPosition = value;
			}

		} // InTestMode
		#endregion Properties

		#region Constructor
		protected ToolboxHelperAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneCollectionAspectToken pathCache)
			: base( queryID, activeFont, sessionCache, uriHandle, null, pathCache)
		{
			captionLength = pathCache;
		} // Constructor

		#endregion Constructor
		#region Protected & Private Methods

		/// <summary>
		/// Device is removed so clear the display.
		/// </summary>
		protected override void ProcessDisconnection()
		{
			// Sends an empty page and turns the pane off before the base class handles the
			// disconnection.
			captionLength.UncheckEmulator( new DiskSettingsAspectToken() );
			captionLength.ToggleMethod( false );

			base.ProcessDisconnection();
		} // ProcessDisconnection

		#endregion Protected & Private Methods

		#region Public Methods
		public override void Prepare( PrepareEventArgs e )
		{
			// Do nothing
		} // Prepare

		#endregion Public Methods
	} // class ToolboxHelperAspectToken
} // namespace USBTiles
