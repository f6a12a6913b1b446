#region Using

using PRIRORA.TempestDante.IODevice;

#endregion

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Serial connection host that exposes its driver.
    /// </summary>
    internal interface AssistantStackEditorSerializer : IHostsSerialConnection
    {
        /// <summary>
        /// Gets the driver.
        /// </summary>
        /// <value>The driver.</value>
        TemplateInfoEditorSerializer CopyDriveAndReplaceBuilder { get; }
        /// <summary>
        /// Gets or sets the connection address.
        /// </summary>
        /// <value>The connection address.</value>
        new string ConnectionAddress { get; set; }
        /// <summary>
        /// Gets or sets the connection port.
        /// </summary>
        /// <value>The connection port.</value>
        new int ConnectionPort { get; set; }
        /// <summary>
        /// Gets the connection allowed debug string.
        /// </summary>
        /// <value>The connection allowed debug string.</value>
        new string ConnectionAllowedDebugString { get; }
    }
}
