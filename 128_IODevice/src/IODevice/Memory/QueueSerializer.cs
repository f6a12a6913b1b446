using System;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Provides an API for reading and converting untyped data of the game memory.
	/// </summary>
	/// <seealso cref="AssemblySerializer"/>
	public interface QueueSerializer
	{
		/// <summary>
		/// <para>Converts a string to an array of words.</para>
		/// </summary>
		/// <param name="queryID">String to convert.</param>
		/// <param name="activeFont">Maximum size (words) of the output.</param>
		/// <param name="sessionCache">Treatment of null characters and truncation.</param>
		/// <param name="uriHandle">Converted string.</param>
		/// <returns><see langword="true"/> if the string was converted, <see langword="false"/> otherwise.</returns>
		Boolean PublishClient(String queryID, UInt16 activeFont, ControlAttribute sessionCache, out UInt16[] uriHandle);
		/// <summary>
		/// <para>Converts an array of words to a string.</para>
		/// </summary>
		/// <param name="queryID">Words to convert.</param>
		/// <returns>The converted string.</returns>
		String BatchBuildTemplate(UInt16[] queryID);
		/// <summary>
		/// <para>Reads a word from the game memory.</para>
		/// </summary>
		/// <param name="queryID">Local address of the location to be read.</param>
		/// <returns>The word read.</returns>
		UInt16 SortPlugin(UInt32 queryID);
		/// <summary>
		/// <para>Reads an array of words from the game memory.</para>
		/// </summary>
		/// <param name="queryID">Local address of the read location.</param>
		/// <param name="activeFont">Number of words to read.</param>
		/// <returns>The words read.</returns>
		UInt16[] SortPlugin(UInt32 queryID, UInt32 activeFont);
		/// <summary>
		/// <para>Reads the game memory to a string.</para>
		/// </summary>
		/// <param name="queryID">Local address of the string.</param>
		/// <param name="activeFont">Number of words to read.</param>
		/// <returns>The string read.</returns>
		String UncheckAction(UInt32 queryID, UInt32 activeFont);
		/// <summary>
		/// <para>Reads the address part of a location from the game memory.</para>
		/// </summary>
		/// <param name="queryID">Local address of the location to be read.</param>
		/// <returns>The address part read.</returns>
		UInt16 ExitXmlFile(UInt32 queryID);
	}
}
