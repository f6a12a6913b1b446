/*
 * Keeps an older enum of soft key groups and maps its values to the current SoftKeyGroupId. It
 * also holds a data contract memento keyed by those old groups, for persisted tile soft key data.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    public class TilesSoftKeyFunctionGroupManager
    {
        public enum Groups
        {
            MuteUser, 
            Menu
        }
        public TilesSoftKeyFunctionGroupManager()
        {
        }

#region Functions for converting old ids/strings to new ids/strings
        /// <summary>
        /// Values with no mapping assert and fall back to SoftKeyGroupId.NotSet.
        /// </summary>
        public static SoftKeyGroupId ConvertLegacyToCurrentGroups(TilesSoftKeyFunctionGroupManager.Groups groups)
        {
            switch (groups)
            {
                case Groups.MuteUser: return SoftKeyGroupId.MuteUser;
                case Groups.Menu: return SoftKeyGroupId.Menu;
            }
            PriroraAssert.Assert(false);
            return SoftKeyGroupId.NotSet;
        }


#endregion

#region Persistence
        /// <summary>
        /// Both dictionaries are keyed by a legacy group paired with an integer slot. Groups has no
        /// data contract of its own, so its values are stored by member name, and renaming a member
        /// breaks reading saved data.
        /// </summary>
        [DataContract]
        public class TileSoftKeyFunctionGroupsMemento : ProjectMemento
        {
            [DataMember]
            public Dictionary<System.Tuple<Groups, int>, SoftKeyFunctionMenuItem> FunctionGroups { get; set; }
            [DataMember]
            public Dictionary<System.Tuple<Groups, int>, string> RenamedFunctionSlots { get; set; }
        }

#endregion
    }
}
