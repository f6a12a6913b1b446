using System;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// <para>Provides details of the referenced game memory together with the transfer of data from page loaders.</para>
	/// </summary>
	public interface ToolboxScope : ResourceSerializer, ProjectContext
	{
		/// <summary>
		/// <para>Performs an operation on the game memory at a given address.</para>
		/// </summary>
		/// <param name="queryID">Address in the game memory.</param>
		/// <returns><see langword="true" /> upon success; otherwise, <see langword="false" />.</returns>
		Boolean DeployServer(UInt32 queryID);
	}
}
