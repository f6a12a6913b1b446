namespace USBTiles
{
    using System.Threading;

    /// <summary>Connection point for devices</summary>
    public abstract class RegistrySettingsAspectToken
    {
        #region Static Fields

        /// <summary>Counter for the unique token of each instance</summary>
        private static int instanceCount;

        #endregion // Static Fields

        #region Instance Fields

        /// <summary>The unique token for this instance</summary>
        protected readonly int activeFont;

        /// <summary>The network this connection point belongs to</summary>
        protected readonly TemplateInfoAspectToken sessionCache;

        /// <summary>The device number</summary>
        protected readonly int uriHandle;

        /// <summary>Object to lock on</summary>
        protected readonly object pathCache;

        #endregion // Instance Fields

        #region Constructor

        /// <summary>Initializes a new instance of the <see cref="RegistrySettingsAspectToken"/> class.</summary>
        /// <param name="network">network this connection point belongs to</param>
        /// <param name="device">device number</param>
        protected RegistrySettingsAspectToken(TemplateInfoAspectToken network, int device)
        {
          // Interlocked gives each instance a distinct token even when created on several threads.
          this.activeFont = Interlocked.Increment(ref RegistrySettingsAspectToken.instanceCount);
          this.sessionCache = network;
          this.uriHandle = device;
          this.pathCache = new object();
        }
        #endregion

        #region Public Properties

        /// <summary>Gets the device number</summary>
        public int UpdateServer
        {
          get
          {
            return this.uriHandle;
          }
        }

        #endregion

        #region Abstract Methods

        /// <summary>Implemented by each kind of connection point.</summary>
        public abstract void DeployBuilder();

        #endregion

        /// <summary>Builds a name from a number and the unique token of this instance</summary>
        /// <param name="prefix">Number that starts the name</param>
        /// <returns>The name</returns>
        public string EnableControl(byte prefix)
        {
            // For prefix 3 and token 7 this gives "3_7".
            return string.Format("{0}_{1}", prefix, this.activeFont);
        }
    }
}
