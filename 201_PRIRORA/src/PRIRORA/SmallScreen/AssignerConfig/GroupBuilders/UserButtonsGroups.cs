/*
 * Registers the assigner groups for ten user buttons: a per-console control group holding a
 * switch, display name and display index control for each button, and a soft-key function group
 * filed under the MuteUser soft-key group. BuildGroups, inherited from GroupBuilder, is the entry
 * point, and each override forwards to one private builder.
 */
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;


namespace PRIRORA.SmallScreen.AssignerConfig.GroupBuilders
{
    public class UserButtonsGroups : GroupBuilder
    {
        /// <summary>
        /// Both loops use this count, so each button numbered 1 to 10 gets its three controls and
        /// its three functions.
        /// </summary>
        private const int userButtonCount = 10;
        public UserButtonsGroups() { }
        protected override void BuildControlGroups() { BuildUserButtonsControlGroup(); }
        protected override void BuildFunctionGroups() { BuildUserButtonsFunctionGroup(); }
        private void BuildUserButtonsControlGroup()
        {
            var result = new ControlGroup("UserButtonsControls", AssignerRegularity.PerConsole, 1, 0);

            // Button numbers start at 1, not 0, so ten buttons give indices 1 through 10 and
            // thirty controls.
            for (int i = 1; i <= userButtonCount; i++)
            {
                result.AddControl("UserButton.Switch", null, null, i);
                result.AddControl("UserButton.DisplayName", null, null, i);
                result.AddControl("UserButton.DisplayIndex", null, null, i);
            }
        }
        private void BuildUserButtonsFunctionGroup()
        {
            const SoftKeyGroupId id = SoftKeyGroupId.MuteUser;
            var softKeyGroups = SlaveSoftKeyFunctionGroups.TheInstance;
            var buttonsFunctions = new SoftKeyFunctionGroup("UserButtonsFunctions", AssignerRegularity.PerConsole, 0, 0);

            for (int i = 1; i <= userButtonCount; i++)
            {
                // Configuration number i is mapped to an index inside the MuteUser group, and that
                // index, not i, keys the placeholder, label and display name functions.
                int softKeyIndex = SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(id, i);
                buttonsFunctions.AddPlaceholderFunction(softKeyIndex);
                buttonsFunctions.AddSoftKeyLabelFunction(softKeyIndex);
                buttonsFunctions.AddFunction(
                    CommonFunctionStore.GetDisplayFunctionId(
                        SoftKeyGroupIdUtils.GetDisplayNameForIndex(id, softKeyIndex)));
            }

            // The group is stored under the same id that drove the index mapping above.
            softKeyGroups.AddSoftKeyFunctionGroups(id, buttonsFunctions);
        }
    }
}
