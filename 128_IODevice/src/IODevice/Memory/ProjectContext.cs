using System;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Transfers data between a page loader and the game memory.
	/// </summary>
	public interface ProjectContext
	{
		/// <summary>
		/// <para>Processes the data provided by a page loader.</para>
		/// </summary>
		/// <param name="queryID">The page loader providing the data.</param>
		/// <returns><see langword="true"/> on success, <see langword="false"/> otherwise.</returns>
		Boolean EditClient(PageLoader queryID);
	}
}
