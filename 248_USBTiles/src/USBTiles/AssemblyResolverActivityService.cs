namespace USBTiles
{
    /// <summary>
    ///     The interface that defines a Tile.
    /// </summary>
    internal interface AssemblyResolverActivityService
    {
        /// <summary>
        /// Called when the tile's disconnection is to be handled.
        /// </summary>
        void HandleTileDisconnect();
    }
}
