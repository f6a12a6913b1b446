using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// <para>Extracts game memory or process-specific information from a process specifier.</para>
	/// </summary>
	public interface AssemblySerializer
	{
		/// <summary>
		/// <para>Gets the connection service used by this instance.</para>
		/// </summary>
		ConnectionService PublishClient {
			get;
		}
		/// <summary>
		/// <para>Tries to convert data read from memory into an object.</para>
		/// </summary>
		/// <param name="queryID">Data read from the memory.</param>
		/// <param name="activeFont">Length of the memory.</param>
		/// <param name="sessionCache">Type of the result.</param>
		/// <returns><see langword="true"/> on success, <see langword="false"/> on failure.</returns>
		Boolean ReduceSelection(UInt32[] queryID, UInt32 activeFont, ref System.Type sessionCache);
	}
}
