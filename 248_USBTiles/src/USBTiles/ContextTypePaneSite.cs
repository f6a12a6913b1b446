namespace USBTiles
{
    /// <summary>
    /// Creates an eight bit data structure for identifying LEDs
    /// </summary>
    public class ContextTypePaneSite
    {
        #region fields

        /// <summary>The static address prefix.</summary>
        public const ushort childHandler = (ushort)0xF000;

        /// <summary>The red level.</summary>
        private byte red;

        /// <summary>The green level.</summary>
        private byte green;

        /// <summary>The blue level.</summary>
        private byte blue;

        #endregion

        #region private fields

        /// <summary>The LED identifier.</summary>
        private ushort ledId;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="red">The red level.</param>
        /// <param name="green">The green level.</param>
        /// <param name="blue">The blue level.</param>
        public ContextTypePaneSite(byte red, byte green, byte blue)
        {
            this.red = red;
            this.green = green;
            this.blue = blue;
            this.BuildLedId();
        }

        #region properties

        /// <summary>
        /// Gets and sets the red level.
        /// </summary>
        public byte RebuildStore
        {
            get
            {
                return this.red;
            }
            set
            {
                this.red = value;
                this.BuildLedId();
            }
        }

        /// <summary>
        /// Gets and sets the green level.
        /// </summary>
        public byte AttachAssistant
        {
            get
            {
                return this.green;
            }
            set
            {
                this.green = value;
                this.BuildLedId();
            }
        }

        /// <summary>
        /// Gets and sets the blue level.
        /// </summary>
        public byte DisconnectServer
        {
            get
            {
                return this.blue;
            }
            set
            {
                this.blue = value;
                this.BuildLedId();
            }
        }

        #endregion

        /// <summary>
        /// Constructs the LED id.
        /// </summary>
        private void BuildLedId()
        {
            // Each channel keeps only its low four bits under the 0xF000 prefix, e.g. red 0xF,
            // green 0x3, blue 0x0 gives 0xF03F.
            this.ledId = (ushort)(childHandler
                                           | ((this.blue & 15) << 8)
                                              | ((this.green & 15) << 4)
                                                 | (this.red & 15));
        }

        /// <summary>
        /// Returns the LED id.
        /// </summary>
        /// <returns>The LED id.</returns>
        public ushort CloseConfig()
        {
            return this.ledId;
        }
    }
}
