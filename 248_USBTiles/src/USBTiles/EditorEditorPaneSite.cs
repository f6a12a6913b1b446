namespace USBTiles
{
    using PRIRORA.AssignerLib;

    /// <summary>
    /// Implements a pan status container.
    /// </summary>
    public class EditorEditorPaneSite : LineAttributePaneSite
    {
        #region private fields

        /// <summary>The pan value, stored until this component has inputs attached.</summary>
        private bool panValue;

        #endregion

        /// <summary>
        /// Creates a new pan component.
        /// </summary>
        /// <param name="resourceTree">Owner of the component.</param>
        /// <param name="position">Position of the component.</param>
        public EditorEditorPaneSite(ResourceTreePaneSite resourceTree, int position) : base(resourceTree, position)
        {
            this.panValue = false;
        }

        #region properties

        /// <summary>
        /// Gets and sets the pan value.
        /// </summary>
        public bool RebuildMethod
        {
            get
            {
                return this.panValue;
            }
            set
            {
                lock (this.containerInstance)
                {
                    // update our value
                    this.panValue = value;

                    // construct the link control send command
                    var sendData = USBUtils.StubSitePaneSite.ShowDockingPane(21);
                    // Message 21 carries the user data as a 16-bit word followed by the pan flag.
                    sendData.UpdateMethod((ushort)this.userDataAvailable);
                    sendData.SelectDevice(this.panValue);
                    sendData.SearchPackage();

                    // send the value
                    this.idInstance.NavigateAddin(this.ExtractPartition(21), sendData, false);
                }
            }
        }
        #endregion

        public override void NavigateActivator()
        {
            lock (this.containerInstance)
            {
                // Resending the stored value pushes the current pan state to the device.
                this.RebuildMethod = this.panValue;
            }
        }
    }
}
