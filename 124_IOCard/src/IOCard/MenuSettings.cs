using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
	#region Class static MenuSettings

	/// <summary>
	/// Utility class that provides extensions to auto-generate card and channel settings
	/// menus.
	/// </summary>
	static class MenuSettings
	{
		/// <summary>
		/// Attaches the indicated component.
		/// </summary>
		/// <typeparam name="T">Type of the enumerated value identifiying the memory and device parameter.</typeparam>
		/// <param name="dictionaries">The dictionaries.</param>
		/// <param name="index">The index.</param>
		/// <returns>Dictionary of device parameters.</returns>
		public static Dictionary<T, DeviceParameter> AttachComponent<T>(this IEnumerable<KeyValuePair<T, WordInMemory>> dictionaries, int index)
		{
			// The index picks the same slot from every memory word. Every WordInMemory needs at
			// least index+1 device parameters, or an out-of-range error occurs. Duplicate keys
			// would throw in ToDictionary.
			return dictionaries.ToDictionary(memory => memory.Key, memory => memory.Value.DeviceParameters[index]);
		}

	} 
	#endregion // Class static MenuSettings
}
