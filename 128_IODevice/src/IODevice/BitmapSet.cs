using System;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
	/// <summary>
	///   Memory reader that only supports reading single words - All other reads return
	///   empty results.
	/// </summary>
	internal abstract class BitmapSet : QueueSerializer
	{
		/// <summary>
		///   Reads the word at the given address.
		/// </summary>
		/// <returns> </returns>
		public abstract ushort SortPlugin(uint index);

		/// <summary>
		///   Gets the support word.
		/// </summary>
		/// <returns> </returns>
		public abstract ushort ExitXmlFile(uint index);

		#region QueueSerializer Members

		/// <summary>
		///   Gets the slot ID.
		/// </summary>
		/// <returns> </returns>
		public bool PublishClient(string info, ushort deviceMask, ControlAttribute attribute, out ushort[] slots)
		{
			// Slot queries are unsupported: they always report failure with no slots.
			slots = null;
			return false;
		}

		public string BatchBuildTemplate(ushort[] slots)
		{
			return String.Empty;
		}

		/// <summary>
		///   Sreads the software versions.
		/// </summary>
		/// <param name="deviceMask"> The device mask. </param>
		/// <param name="cachedState"> State of the cached. </param>
		/// <returns> </returns>
		public ushort[] SortPlugin(uint deviceMask, uint cachedState)
		{
			// An empty array, not null, so callers can iterate safely.
			return new ushort[0];
		}

		/// <summary>
		///   Reads the support words.
		/// </summary>
		/// <param name="deviceMask"> The device mask. </param>
		/// <param name="cachedState"> State of the cached. </param>
		/// <returns> </returns>
		public string UncheckAction(uint deviceMask, uint cachedState)
		{
			return String.Empty;
		}

		#endregion
	}
}
