/*
 * Names the valid enum entries of a prepare event. Each name comes from an optional dictionary and
 * otherwise from EnumValueHelper's display name. The dictionary may be set at construction or
 * later by SetCustomEntryNames, and ValidEnumEntryNames rebuilds its array on every read, in the
 * order of ValidEnumEntries.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
	public class CustomEntryNamesEnumPrepareEventArgs<TEnum> : EnumPrepareEventArgs<TEnum> where TEnum : struct
	{
		private Dictionary<TEnum, string> m_customEntryNames;

		public CustomEntryNamesEnumPrepareEventArgs()
		{
		}

		public CustomEntryNamesEnumPrepareEventArgs(Dictionary<TEnum, string> customEntryNames)
		{
			m_customEntryNames = customEntryNames;
		}

		public override string[] ValidEnumEntryNames => GetEnumEntryNamesFromDictionaryOrHelper(ValidEnumEntries).ToArray();

		public void SetCustomEntryNames(Dictionary<TEnum, string> customEntryNamesDictionary)
		{
			m_customEntryNames = customEntryNamesDictionary;
		}

		private IEnumerable<string> GetEnumEntryNamesFromDictionaryOrHelper(IEnumerable<TEnum> validEnumEntries)
		{
			foreach(var enumEntry in validEnumEntries)
			{
				// A null dictionary, a missing key or a null or whitespace name each falls back to
				// the helper's display name.
				if (m_customEntryNames != null && m_customEntryNames.TryGetValue(enumEntry, out var entryName) && !string.IsNullOrWhiteSpace(entryName))
				{
					yield return entryName;
				}

				else
				{
					yield return EnumValueHelper<TEnum>.GetEnumValueDisplayName(enumEntry);
				}
			}
		}
	}
}
