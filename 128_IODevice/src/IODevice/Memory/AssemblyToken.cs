using System;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	///   Spy window class
	/// </summary>
	internal abstract class AssemblyToken : RegistryFactory
	{
		/// <summary>
		/// Redeclared abstract so every window type must state its own access code.
		/// </summary>
		public abstract override ushort EditConfig { get; }

		/// <summary>
		/// A window has no context and address 0, so every context-based accessor returns null.
		/// </summary>
		protected AssemblyToken()
			: base(null, 0)
		{
		}

		#region I/O Device interface implementation

		public override ushort EditClient(PageLoader deviceMemory, uint address)
		{
			//Default do nothing, representing a memory location woth unknown
			//  dyanmic properties...  This can just be reads and writes of raw data,
			//  called "a window" onto a device.
			//Users of this interface must understand how to access the device and
			//  take responsibility for ensuring that memory type is honoured - For
			//  example, write memory is write only (reading may return
			//  something meaningless).
			return 1; //Byte size
		}

		#endregion
	}
}
