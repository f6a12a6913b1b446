/*
 * Lets enum prepare arguments show caller-chosen names in place of the helper's display names. For
 * each valid entry the dictionary is consulted first; a missing dictionary, a missing key or a
 * blank name falls back to EnumValueHelper. Only the long names are overridden, not
 * ValidEnumEntryShortNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public class CustomEntryNamesEnumPrepareEventArgs<TEnum> : EnumPrepareEventArgs<TEnum> where TEnum : struct, Enum
    {
        /// <summary>
        /// Carries no DataMember or ProtoMember attribute, unlike the entry list in the base class.
        /// </summary>
        private Dictionary<TEnum, string> m_customEntryNames;

        public CustomEntryNamesEnumPrepareEventArgs() { }
        public CustomEntryNamesEnumPrepareEventArgs(Dictionary<TEnum, string> customEntryNames)
        {
            m_customEntryNames = customEntryNames;
        }

        public override string[] ValidEnumEntryNames { get { return GetEnumEntryNamesFromDictionaryOrHelper(ValidEnumEntries).ToArray(); } }

        public void SetCustomEntryNames(Dictionary<TEnum, string> customEntryNamesDictionary) { m_customEntryNames = customEntryNamesDictionary; }

        /// <summary>
        /// This is a lazy iterator that ValidEnumEntryNames forces with ToArray, so the dictionary
        /// is read at that moment. Example: {A: "Input"} with entries A and B yields "Input", then
        /// B's helper name.
        /// </summary>
        private IEnumerable<string> GetEnumEntryNamesFromDictionaryOrHelper(IEnumerable<TEnum> validEnumEntries)
        {
            foreach (var validEnumEntry in validEnumEntries)
            {
                string customEntryName = null;
                bool gotValue = false;
                if (m_customEntryNames != null)
                    gotValue = m_customEntryNames.TryGetValue(validEnumEntry, out customEntryName);
                if (gotValue && !string.IsNullOrWhiteSpace(customEntryName))
                    yield return customEntryName;
                else
                    yield return EnumValueHelper<TEnum>.GetEnumValueDisplayName(validEnumEntry);
            }
        }
    }
}
