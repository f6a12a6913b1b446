using System;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// <para>Allows the selection of a single child instance that is a part of this parent object.</para>
	/// </summary>
	public interface FileList
	{
		/// <summary>
		/// <para>The index of the child that should be selected by a call to <see cref="ExitSelection" />.</para>
		/// </summary>
		/// <value>A value that specifies the selection in this parent object.</value>
		Int32 SplitMenu {
			// Holds the index last passed to ExitSelection, which makes that child the only active
			// one.
			get;
		}
		/// <summary>
		/// <para>Selects a child object, making it the only active child of this parent object.</para>
		/// </summary>
		/// <param name="queryID">An index of the child object that should be the only active child of this parent object.</param>
		/// <returns>The newly selected child object.</returns>
		NodeService ExitSelection(Int32 queryID);
	}
}
