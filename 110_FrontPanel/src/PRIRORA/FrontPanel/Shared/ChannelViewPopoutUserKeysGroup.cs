/*
 * Builds the per-console control group and soft-key function group for the channel view user keys.
 * The constructor fixes the key count and the control name once, so both build methods loop over
 * the same 1-based key range. Each key gets three controls (switch, display name and display
 * index) and three functions (placeholder, label and display), added in the same order. The
 * finished function group is handed to the shared soft-key function group registry.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared
{
    /// <summary>
    /// Defines the control and function groups for channel view popout user keys.
    /// </summary>
    public class ChannelViewPopoutUserKeysGroup : GroupBuilder
    {
        private const AssignerRegularity groupRegularity = AssignerRegularity.PerConsole;
        private const int groupInstance = 0;
        private const string controlGroupName = "ChannelViewUserButtonsControls";
        private const string functionGroupName = "ChannelViewUserButtonsFunctions";
        private readonly string userButtonName = "ChannelViewUserButton";
        private int numberOfKeys;
        private readonly string liveUserKeysPrefix = "DawUserKeys.";
        private string controlName;

        public ChannelViewPopoutUserKeysGroup()
        {
            numberOfKeys = SoftKeyGroupIdUtils.NumberOfSoftKeys(SoftKeyGroupId.ChannelViewUserKeys);
            // On live-family consoles the name gains the prefix, giving e.g.
            // "DawUserKeys.ChannelViewUserButton.Switch", otherwise
            // "ChannelViewUserButton.Switch".
            controlName = (Options.Options.IsLiveFamily ? liveUserKeysPrefix : string.Empty) + userButtonName;
        }

        protected override void BuildControlGroups()
        {
            var controlGroup = new ControlGroup(controlGroupName, groupRegularity, groupInstance, groupInstance);
            // Indices are 1-based and inclusive, so with 4 keys this adds indices 1 to 4; a count
            // of zero leaves the group empty.
            for (var currentIndex = 1; currentIndex <= numberOfKeys; ++currentIndex)
            {
                controlGroup.AddControl(
                    controlName + ".Switch",
                    null,
                    null,
                    currentIndex);
                controlGroup.AddControl(
                    controlName + ".DisplayName",
                    null,
                    null,
                    currentIndex);
                controlGroup.AddControl(
                    controlName + ".DisplayIndex",
                    null,
                    null,
                    currentIndex);
            }
        }

        protected override void BuildFunctionGroups()
        {
            var group = new SoftKeyFunctionGroup(functionGroupName, groupRegularity, groupInstance, groupInstance);
            for (var currentIndex = 1; currentIndex <= numberOfKeys; ++currentIndex)
            {
                // The display function id is built from the index as text, e.g. index 3 gives the
                // id for "3".
                group.AddPlaceholderFunction(currentIndex);
                group.AddSoftKeyLabelFunction(currentIndex);
                group.AddFunction(CommonFunctionStore.GetDisplayFunctionId(currentIndex.ToString()));
            }

            // Registered under the same group id that set numberOfKeys, so the group's entry count
            // matches that id's key count.
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(
                SoftKeyGroupId.ChannelViewUserKeys, group);
        }
    }
}
