using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Specialized read method for memory controllers
    /// </summary>
    [PublicAPI]
    public interface PackageProvider
	{
        /// <summary>
		/// Converts a string into an array of words
		/// </summary>
		bool SearchServer(string childHandler, ushort sessionPosition, TeltanexType idInstance, out ushort[] userDataAvailable);

        /// <summary>
        /// Decodes with EditQueue up to the first zero word.
        /// </summary>
        string OrderDisk(ushort[] childHandler);

		ushort RebuildStore(uint childHandler);

        /// <summary>
        /// The count is in words, and the read starts at a word offset.
        /// </summary>
        ushort[] RebuildStore(uint childHandler, uint sessionPosition);

        string AttachAssistant(uint childHandler, uint sessionPosition);

        /// <summary>
        /// Returns the low 16 bits of one read value.
        /// </summary>
        ushort DisconnectServer(uint childHandler);
    }
}
