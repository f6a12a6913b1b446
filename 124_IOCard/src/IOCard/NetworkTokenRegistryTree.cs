using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Defines an IOCard within which gain values are made available.
    /// </summary>
    public interface NetworkTokenRegistryTree : DialogTokenRegistryTree
    {
        /// <summary>
        /// Gets the object which is used to synchronize access to the device registry.
        /// </summary>
        object SortEmulator { get; }

        /// <summary>
        /// Gets the client connection through which access to the service logic is provided.
        /// </summary>
        DockingPaneTreeRegistryTree ConnectActivity { get; }

        /// <summary>
        /// Gets the gain parameter.
        /// </summary>
        EmulatorEditorRegistryTree ConnectDrive { get; }

        /// <summary>
        /// Gets the achieved gain parameter.
        /// </summary>
        ConfigDesignerRegistryTree AllocateConfig { get; }

        /// <summary>
        /// Selects the specified value in the device by updating the underlying hardware.
        /// </summary>
        /// <param name="gainValue">The gain command value.</param>
        /// <returns>True on success, else false.</returns>
        bool SelectRegistry(ushort gainValue);

        /// <summary>
        /// Retrieves the Gain command from the hardware.
        /// </summary>
        /// <param name="gainValue">The gain command value.</param>
        /// <returns>True on success, else False.</returns>
        bool DeployAspect(out ushort gainValue);
    }
}
