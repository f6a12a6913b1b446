/*
 * Holds a remote client's assignment to a named data slot. The tag name is built once from a
 * prefix, the component type and the slot index. The assigned client's GUID, machine name and IP
 * address, plus a saved machine name, stay settable. The IP address alone decides whether the slot
 * counts as assigned, which in turn drives what ToString shows.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// This holds the information about a remote client assigned to a particular tag name.
    /// A tag string is of the form &lt;ClientIpAddress&gt;&lt;EnvStr&gt;&lt;PersonalityStr&gt;&lt;SlotCountStr&gt;
    /// </summary>
    [DataContract]
    public class DataSlotAssignment {
        public DataSlotAssignment(string tagPrefix, ComponentType appType, int slotIndex) {
            AppType = appType;
            // Concatenation uses the enum member name and the decimal index, so prefix "P" with
            // slot 3 gives "P", the member name, then "3".
            TagName = tagPrefix + appType + slotIndex;
            SlotIndex = slotIndex;
        }

        /// <summary>
        /// Copies all seven properties; TagName is taken as it is, not rebuilt.
        /// </summary>
        public DataSlotAssignment(DataSlotAssignment other) {
            AppType = other.AppType;
            TagName = other.TagName;
            SlotIndex = other.SlotIndex;
            AssignedClientGuid = other.AssignedClientGuid;
            AssignedClientMachineName = other.AssignedClientMachineName;
            AssignedClientIpAddress = other.AssignedClientIpAddress;
            SavedClientMachineName = other.SavedClientMachineName;
        }

        [DataMember]
        public ComponentType AppType { get; private set; }

        [DataMember]
        public string TagName { get; private set; }

        [DataMember]
        public int SlotIndex { get; private set; }

        [DataMember]
        public Guid AssignedClientGuid { get; set; }

        [DataMember]
        public string AssignedClientMachineName { get; set; }

        [DataMember]
        public string AssignedClientIpAddress { get; set; }

        [DataMember]
        public string SavedClientMachineName { get; set; }

        public const int MaxUiNameLen = 16;
        /// <summary>
        /// The label comes from SavedClientMachineName, not the assigned name: null or empty gives
        /// "Empty", and a 20-character name is cut to its first 16 characters.
        /// </summary>
        public string UiName {
            get {
                if(string.IsNullOrEmpty(SavedClientMachineName))
                    return "Empty";
                int len = SavedClientMachineName.Length;
                return SavedClientMachineName.Substring(0, len > MaxUiNameLen ? MaxUiNameLen : len);
            }
        }

        /// <summary>
        /// Only the IP address counts; a machine name or GUID without an IP address still reads as
        /// unassigned.
        /// </summary>
        public bool AssignedToClient => !string.IsNullOrWhiteSpace(AssignedClientIpAddress);

        /// <summary>
        /// When unassigned, both client fields and SavedClient print "none" even if a saved name
        /// exists, and the GUID is left out.
        /// </summary>
        public override string ToString() {
            return
                TagName
                + ": AssignedClient='"
                + (AssignedToClient ? AssignedClientMachineName : "none")
                + ":"
                + (AssignedToClient ? AssignedClientIpAddress : "none")
                + "' SavedClient='"
                + (!AssignedToClient ? "none" : SavedClientMachineName)
                + "' "
		        + (AssignedToClient ? "AssignedClientGUID=" + AssignedClientGuid : "");
        }
    }
}
