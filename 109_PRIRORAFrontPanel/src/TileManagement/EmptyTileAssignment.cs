namespace PRIRORA.FrontPanel.TileManagement
{
    /// <summary>
    /// Basically a null implementation of the tile assigner just for documentation purposes
    /// </summary>
    class EmptyTileAssignment : ControlSurfaceInfo.TileAssignment
    {
        #region constructor
        public EmptyTileAssignment(int tileId)
            : base(tileId)
        {
            DoAssignment(); // avoid relying on base class to do this
        }

        /// <summary>
        /// No controls are assigned, so test mode changes have no effect on this tile.
        /// </summary>
        protected sealed override void DoAssignment()
        {
        }
        #endregion
    }
}
