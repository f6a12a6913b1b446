namespace USBTiles
{
    /// <summary>
    /// Implements a crosspoint status control.
    /// </summary>
    public class FormManagerPaneSite : LineAttributePaneSite
    {
        #region private fields

        /// <summary>Crosspoint state.</summary>
        private int crosspointState;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="resourceTree">Owner of the component.</param>
        /// <param name="position">Position of the component.</param>
        public FormManagerPaneSite(ResourceTreePaneSite resourceTree, int position)
            : base(resourceTree, position)
        {
            // Initial state is sent only when NavigateActivator or the setter runs.
            this.crosspointState = 0;
        }

        #region properties

        /// <summary>
        /// Gets and sets the crosspoint state.
        /// </summary>
        public int EditConfig
        {
            get
            {
                return this.crosspointState;
            }
            set
            {
                lock (this.containerInstance)
                {
                    this.crosspointState = value;
                    // Message 30 carries the component's user data byte then the state as a 16-bit
                    // word; the state is sent even when unchanged.
                    var sendData = USBUtils.StubSitePaneSite.ShowDockingPane(30);
                    sendData.CloseSelection((byte)this.userDataAvailable);
                    sendData.UpdateMethod((ushort)this.crosspointState);
                    sendData.SearchPackage();
                    // The target string comes from the message 30 format with sessionPosition
                    // filled in.
                    var str = string.Format(this.ExtractPartition(30), this.sessionPosition);
                    this.idInstance.NavigateAddin(str, sendData, false);
                }
            }
        }
        #endregion

        /// <summary>Update the dependent objects.</summary>
        public override void NavigateActivator()
        {
            lock (this.containerInstance)
            {
                // Re-sends the stored state through the setter; the nested lock on the same object
                // is re-entrant.
                this.EditConfig = this.crosspointState;
            }
        }
    }
}
