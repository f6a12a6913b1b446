/*
 * A boolean switch function that starts true and is offered under the legends "FwAc" and
 * "FollowActive". Its value is kept in showfile storage without grouping, and each hardware update
 * only calls FollowSetupChanged on the SwitchFollowingSetup given to the constructor.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class ComponentLayoutPaneEditor : BoolGenericFunction
    {
        public ComponentLayoutPaneEditor(string senderName, AssignerRegularity engineType, int regular, int preferences, SwitchFollowingSetup outputName)
            : base(rootId, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(senderName, engineType, regular, preferences, nodeLength, this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));

            this.outputName = outputName;
        }

        #region Private Fields

        /// <summary>
        /// The default is true, so a new instance reports the switch as on until a stored or
        /// assigned value replaces it.
        /// </summary>
        private static readonly BoolValueEventArgs rootId = BoolValueEventArgs.True;
        private static readonly string[] nodeLength = new string[] { "FwAc", "FollowActive" };

        private readonly SwitchFollowingSetup outputName;
        #endregion

        protected override void UpdateHardware()
        {
            outputName.FollowSetupChanged();
        }
    }
}
