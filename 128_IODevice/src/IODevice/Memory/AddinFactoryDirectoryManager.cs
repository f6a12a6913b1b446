namespace PRIRORA.IODevice.Memory
{
	using PRIRORA.IODevice.Memory;
	using PRIRORA.IODevice;

	/// <summary>
	/// Addin factory directory manager
	/// </summary>
	internal abstract class AddinFactoryDirectoryManager : IWritesMemory
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AddinFactoryDirectoryManager"/> class.
		/// </summary>
		protected AddinFactoryDirectoryManager()
		{
		}

		/// <summary>
		/// Array and string writes always report failure; only the single-word write is left for
		/// subclasses to implement.
		/// </summary>
		public bool WriteMemory(uint address, ushort[] data) => false;

		public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles) => false;

		public abstract bool WriteMemory(uint address, ushort theInt);
	}
}
