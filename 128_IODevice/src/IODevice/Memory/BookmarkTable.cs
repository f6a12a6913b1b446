using System;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Provides information about a piece of low-level data representation.
	/// </summary>
	public interface BookmarkTable
	{
		/// <summary>
		/// <para>Gets the starting address in the game memory.</para>
		/// </summary>
		/// <seealso cref="EditConfig" />
		UInt32 AttachProcess {
			get;
		}
		/// <summary>
		/// <para>Gets the current size of this object.</para>
		/// </summary>
		/// <seealso cref="AttachProcess" />
		UInt16 EditConfig {
			get;
		}
	}
}
