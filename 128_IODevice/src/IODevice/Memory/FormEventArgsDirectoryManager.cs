namespace PRIRORA.IODevice.Memory
{
	using PRIRORA.IODevice.Memory;

	/// <summary>
	/// Form event arguments directory manager.
	/// </summary>
	internal abstract class FormEventArgsDirectoryManager : BlockOfMemory
	{
		/// <summary>
		/// Each concrete subclass sets how many words the block holds; the base constructor is
		/// given null and 0, so the size comes only from this override.
		/// </summary>
		public abstract override ushort MaxWords { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="FormEventArgsDirectoryManager"/> class.
		/// </summary>
		protected FormEventArgsDirectoryManager()
			: base(null, 0)
		{
		}


		/// <summary>
		/// Handles the memory changed notification sent by the memory controller.
		/// </summary>
		/// <param name="memoryWindow">
		/// The memory window of the block.
		/// </param>
		/// <param name="localAddress">
		/// The address that was changed in local coordinates.
		/// </param>
		/// <returns>Always 1.</returns>
		public override ushort HandleMemoryChanged(
			MemoryWindow memoryWindow,
			uint localAddress) => 1;

	}
}
