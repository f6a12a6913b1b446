/*
 * Registers the assigner groups for ten keypad buttons: a per-console control group with a switch,
 * display name and display index for each button, and a soft-key function group filed under the
 * Menu soft-key group. It follows the same steps as the user button builder, with different names
 * and a different soft-key group id.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GraphicsAssignerLib.SoftKeys;

namespace SmallScreen
{
    internal class KeypadButtonsGroups : GroupBuilder
    {
        /// <summary>
        /// This count bounds both loops, keeping controls and functions matched for buttons 1 to
        /// 10.
        /// </summary>
        private const int keypadButtonCount = 10;
        public KeypadButtonsGroups() { }
        protected override void BuildControlGroups() { BuildKeypadControlGroup(); }
        protected override void BuildFunctionGroups() { BuildKeypadFunctionGroup(); }
        private void BuildKeypadControlGroup()
        {
            var result = new ControlGroup("KeypadButtonsControls", AssignerRegularity.PerConsole, 1, 0);

            // Indices start at 1, so each of the ten buttons adds three controls, thirty in all.
            for (int i = 1; i <= keypadButtonCount; i++)
            {
                result.AddControl("KeypadButton.Switch", null, null, i);
                result.AddControl("KeypadButton.DisplayName", null, null, i);
                result.AddControl("KeypadButton.DisplayIndex", null, null, i);
            }
        }
        private void BuildKeypadFunctionGroup()
        {
            const SoftKeyGroupId id = SoftKeyGroupId.Menu;
            var softKeyGroups = SlaveSoftKeyFunctionGroups.TheInstance;
            var buttonsFunctions = new SoftKeyFunctionGroup("KeypadButtonsFunctions", AssignerRegularity.PerConsole, 0, 0);

            for (int i = 1; i <= keypadButtonCount; i++)
            {
                // The configuration number is translated into a Menu soft-key index, and that
                // index keys the placeholder, the label and the display name lookup.
                int softKeyIndex = SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(id, i);
                buttonsFunctions.AddPlaceholderFunction(softKeyIndex);
                buttonsFunctions.AddSoftKeyLabelFunction(softKeyIndex);
                buttonsFunctions.AddFunction(
                    CommonFunctionStore.GetDisplayFunctionId(
                        SoftKeyGroupIdUtils.GetDisplayNameForIndex(id, softKeyIndex)));
            }

            // The group is stored under Menu, the same id used for the index mapping, on the
            // shared instance.
            softKeyGroups.AddSoftKeyFunctionGroups(id, buttonsFunctions);
        }
    }
}
