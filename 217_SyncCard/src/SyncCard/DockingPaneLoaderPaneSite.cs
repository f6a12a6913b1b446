namespace SyncCard
{
    /// <summary>
    /// This represents a single GPI bank on the GPI card from the perspective of the Sync Card.
    /// Having determined this Mask was needed to simply GPI input and output events
    /// </summary>
    internal struct DockingPaneLoaderPaneSite
    {
        /// <summary>
        /// A plain value type, so a copy does not share its ByteNo or Mask with the struct it came
        /// from.
        /// </summary>
        private byte byteNo;
        private byte mask;

        /// <summary>
        /// Return the byte number for the gpi bank.  Used when sending a message to the sync card
        /// </summary>
        public byte ByteNo
        {
            get => byteNo;
            set => byteNo = value;
        }

        /// <summary>
        /// return the bit mask for the gpi bank.  Used when sending a message to the sync card
        /// </summary>
        public byte Mask
        {
            get => mask;
            set => mask = value;
        }
    }
}
