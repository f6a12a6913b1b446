using PRIRORA.Severity;
using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Common properties for a memory controller
    /// </summary>
    [PublicAPI]
    public interface BuilderDesigner: NodeList, EmulatorToken
	{
		/// <summary>
		/// childHandler is a word address.
		/// </summary>
		bool CleanDirectory(uint childHandler);
	}
}
