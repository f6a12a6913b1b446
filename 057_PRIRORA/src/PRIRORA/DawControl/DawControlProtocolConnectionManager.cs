using System.Linq;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// Base class of control handlers which manage the control connection to the DAW
    /// </summary>
    public abstract class DawControlProtocolConnectionManager
    {
        /// <summary>
        /// Not set by any constructor, so it stays null until the owning interface assigns it
        /// through Controller.
        /// </summary>
        private IDawControlInterface controller;
        /// <summary>
        /// Notify the control connection manager that it should start handshaking messages
        /// </summary>
        public abstract void StartConnectionHandshaking();
        /// <summary>
        /// Whether to start processing active sense and MMC messages
        /// </summary>
        public abstract bool ShouldProcessHandshakeMessages { get; set; }
        /// <summary>
        /// The DawControlInterface owning this protocol connection handler
        /// </summary>
        public IDawControlInterface Controller
        {
            // May return null if Controller has not been assigned yet.
            get { return controller; }
            set { controller = value; }
        }

        /// <summary>
        /// Event trigger on receipt of active sense message from DAW
        /// </summary>
        public virtual void ReceivedActiveSense()
        {
            // do nothing
        }
        /// <summary>
        /// Handle incoming protocol specific connection messages that do not contribute to control
        /// </summary>
        /// <param name="data"></param>
        public virtual void ReceivedSysExConnectionMessage(byte[] data)
        {
            // do nothing
        }
    }
}
