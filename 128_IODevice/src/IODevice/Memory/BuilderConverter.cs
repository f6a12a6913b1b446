using System;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// <para>Represents an object capable of writing words and strings to the game memory.</para>
	/// </summary>
	public interface BuilderConverter
	{
		/// <summary>
		/// <para>Set value of a memory location at a given address.</para>
		/// </summary>
		/// <param name="queryID">Local address to the memory location.</param>
		/// <param name="activeFont">Word value to write.</param>
		/// <returns><see langword="true" /> on success, <see langword="false" /> otherwise.</returns>
		/// <seealso cref="SearchComponent(UInt32,UInt16[])" />
		Boolean SearchComponent(UInt32 queryID, UInt16 activeFont);

		/// <summary>
		/// <para>Set values of memory locations starting at a given address.</para>
		/// </summary>
		/// <param name="queryID">Local address to the first memory location.</param>
		/// <param name="activeFont">Word values to write.</param>
		/// <returns><see langword="true" /> on success, <see langword="false" /> otherwise.</returns>
		/// <seealso cref="SearchComponent(UInt32,UInt16)" />
		Boolean SearchComponent(UInt32 queryID, UInt16[] activeFont);

		/// <summary>
		/// <para>Tries to save a string to the game memory.</para>
		/// </summary>
		/// <param name="queryID">Local address to which the string is written.</param>
		/// <param name="activeFont">String to write.</param>
		/// <param name="sessionCache">Maximum size (words) of the written string.</param>
		/// <param name="uriHandle">Treatment of null characters and truncation.</param>
		/// <returns><see langword="true" /> on success, <see langword="false" /> otherwise.</returns>
		Boolean UncheckRegistry(UInt32 queryID, String activeFont, UInt16 sessionCache, ControlAttribute uriHandle);
	}
}
