using System;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
	/// <summary>
	///   Memory writer that only supports writing single words - All other writes are
	///   rejected.
	/// </summary>
	internal abstract class BookmarkInvoker : BuilderConverter
	{
		/// <summary>
		///   Writes a value to the given address.
		/// </summary>
		/// <param name="address"> The address. </param>
		/// <param name="value"> The value. </param>
		/// <returns> </returns>
		public abstract bool SearchComponent(uint address, ushort value);

		/// <summary>
		///   Writes a block of values to the given address.
		/// </summary>
		/// <param name="address"> The address. </param>
		/// <param name="values"> The values. </param>
		/// <returns> </returns>
		public bool SearchComponent(uint address, ushort[] values)
		{
			// Block writes are always rejected; only the single-word overload writes.
			return false;
		}

		#region BookmarkInvoker Members

		/// <summary>
		///   Writes the slot.
		/// </summary>
		/// <param name="deviceMask"> The device mask. </param>
		/// <param name="slotFqn"> The slot FQN. </param>
		/// <param name="slot"> The slot. </param>
		/// <param name="attribute"> The attribute. </param>
		/// <returns> </returns>
		public bool UncheckRegistry(uint deviceMask, string slotFqn, ushort slot, ControlAttribute attribute)
		{
			// Slot writes are always rejected.
			return false;
		}

		#endregion
	}
}
