/*
 * A boolean switch function that starts false and is offered under the legends "Flw" and "Follow".
 * Its value is kept in showfile storage without grouping, and each hardware update only notifies
 * the SwitchFollowingSetup given to the constructor.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class CommandTablePaneEditor : BoolGenericFunction
    {

        public CommandTablePaneEditor(string senderName, AssignerRegularity engineType, int regular, int preferences, SwitchFollowingSetup outputName)
            : base(rootId,false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(senderName, engineType, regular, preferences, nodeLength, this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));

            this.outputName = outputName;
        }

        #region Private Fields

        private static readonly BoolValueEventArgs rootId = BoolValueEventArgs.False;
        private static readonly string[] nodeLength = new string[] { "Flw", "Follow" };
        private readonly SwitchFollowingSetup outputName;
        #endregion

        protected override void UpdateHardware()
        {
            outputName.FollowSetupChanged();
        }
    }

}
