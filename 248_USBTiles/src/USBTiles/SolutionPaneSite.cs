namespace USBTiles
{
    /// <summary>
    /// Passes values on to the device state manager.
    /// </summary>
    public class SolutionPaneSite
    {
        #region fields

        /// <summary>The state manager for the device.</summary>
        private StreamFactoryPaneSite stateManager;

        #endregion


        #region properties

        public StreamFactoryPaneSite RebuildNode
        {
            set
            {
                this.stateManager = value;
            }
        }
        #endregion

        /// <summary>
        /// Values are dropped until a state manager is set.
        /// </summary>
        public void DetachMenu(int value)
        {
            if (this.stateManager != null)
            {
                this.stateManager.EnableComponent(value);
            }
        }
    }
}
