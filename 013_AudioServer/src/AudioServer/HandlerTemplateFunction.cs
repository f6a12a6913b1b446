/*
 * Defines two functions of a talkback group. The first is a display-only assigner function that
 * shows the group's assigned paths with legends carrying the group number. The second is a text
 * function holding the group name, which defaults to "Group N" and is kept in showfile storage.
 */
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.DomainLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ObjectTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialog;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using StandardLegends = PRIRORA.DisplayUtils.StandardLegends;

namespace AudioServer
{
    class NetworkProvider : DisableableAssignerFunction
    {
        /// <summary>
        /// Group number 3, for example, yields the legend "TB Group 3 Assigned Paths".
        /// </summary>
        public NetworkProvider(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, ((DisplayAs.GenericText)), WrapperEventArgs, InputValidity.All, OutputValidity.All, DisplayUnits.None, default(LedColourType))
        {
            // also display the group number
            AddLegends("Path", "Assigned Paths", "TB Group " + firstUserData + " Assigned Paths");
        }
        #region private static readonly PathListValueEventArgs WrapperEventArgs = new PathListValueEventArgs();
        private static readonly PathListValueEventArgs WrapperEventArgs = new PathListValueEventArgs();
        #endregion

        /// <summary>
        /// Incoming values are ignored; this function only displays.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
        /// <summary>
        /// A null argument sends the shared empty path list, which is how a group with no members
        /// clears the display.
        /// </summary>
        public void AddProcess(PathListValueEventArgs queryHeader = null)
        {
            SendToDisplays(queryHeader ?? WrapperEventArgs);
        }
    }

    class ContextEventArgs : TextGenericFunction
    {
        /// <summary>
        /// The initial text is "Group " plus the number, e.g. "Group 2"; the value is stored under
        /// the talkback group project item type.
        /// </summary>
        public ContextEventArgs(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap) :
            base(new TextValueEventArgs(("Group " + firstUserData)), shouldFocusOnAddControls: true)
        {
            this.SetFunctions(
                new TextGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.TalkbackGroup),
                new NoGenericGrouping(this));
        }
        #region private static readonly string[] childSession = new[] { "Name", "TB Group Name" };
        private static readonly string[] childSession =
        {
            "Name",
            "TB Group Name"
        };
        #endregion

        /// <summary>
        /// Nothing to apply; the name has no hardware effect.
        /// </summary>
        protected override void UpdateHardware()
        {}
    }
}
