namespace USBTiles
{
    using PRIRORA.AssignerLib;

    /// <summary>
    /// Describes a control link, creates a link attribute with a control address property.
    /// </summary>
    public class ControlTablePaneSite : LineAttributePaneSite
    {
        #region private fields

        /// <summary>The value received from the main processor for this component.</summary>
        private ushort controlAddress;

        #endregion

        /// <summary>
        /// Creates a new control link.
        /// </summary>
        /// <param name="resourceTree">Owner of the component.</param>
        /// <param name="position">Position of the component.</param>
        public ControlTablePaneSite(ResourceTreePaneSite resourceTree, int position): base(resourceTree, position)
        {
            this.controlAddress = 0;
        }

        #region properties

        /// <summary>
        /// Gets and sets the value for this matrix component.
        /// </summary>
        public ushort ChangeDrive
        {
            get
            {
                return this.controlAddress;
            }
            set
            {
                lock (this.containerInstance)
                {
                    // Only a changed address is sent; NavigateActivator forces a resend
                    // regardless.
                    if (value != this.controlAddress)
                    {
                        // update value
                        this.controlAddress = value;

                        // send out of the awc
                        this.SendControlAddress();
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Updates upstream devices with the matrix's information.
        /// </summary>
        public override void NavigateActivator()
        {
            lock (this.containerInstance)
            {

                this.SendControlAddress();
            }
        }

        /// <summary>
        /// Message 22 carries the user data byte and the 16-bit control address; callers hold
        /// containerInstance.
        /// </summary>
        private void SendControlAddress()
        {
            var sendData = USBUtils.StubSitePaneSite.ShowDockingPane(22);
            sendData.CloseSelection((byte)this.userDataAvailable);
            sendData.UpdateMethod((ushort)this.controlAddress);
            sendData.SearchPackage();
            this.idInstance.NavigateAddin(this.ExtractPartition(22), sendData, false);
        }
    }
}
