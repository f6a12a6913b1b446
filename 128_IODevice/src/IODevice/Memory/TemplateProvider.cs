using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Device that controls a memory controller
    /// </summary>
    [PublicAPI]
    public interface TemplateProvider
	{
        /// <summary>
        /// Used as the index of this device in its chain.
        /// </summary>
        int UnregisterPlugin { get; }

        Window UnregisterSolution(int childHandler);
    }

}
