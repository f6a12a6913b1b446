using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice {

    /// <summary>
    /// Handshaking of active connection action to sub-assembly
    /// </summary>
    /// <param name="element">Instance of signal block</param>
    /// <param name="status">Signal block status</param>
    public delegate void ContextContextServerLayout(ControlContextServerLayout element, bool status);

    /// <summary>
    /// Provides access property and method to application level signal block(s)
    /// </summary>
    public interface ControlContextServerLayout : GroupDictionaryServerLayout, PathDesignerServerLayout {
        /// <summary>
        /// Sets the handshaking callback of the signal block
        /// </summary>
        void CloneDisk(ContextContextServerLayout handshake);
    }
}
