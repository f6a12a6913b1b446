/*
 * Builds the keypad assignments for ten buttons, numbered 1 to 10. The control-group override
 * builds a group with three controls per button: a switch, a display name and a display index. The
 * function-group override turns each button number into a soft-key index within the KEYPAD group
 * and adds a placeholder, a label and a display function for that key. Only the function group is
 * then handed to the shared slave soft-key function group instance.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;

namespace SmallScreen
{
    class DiskManagerActivityQueue : GroupBuilder
    {
        /// <summary>
        /// Both loops use this count, so the control entries and function entries cover the same
        /// indices, 1 to 10.
        /// </summary>
        private const int keypadButtonCount = 10;

        public DiskManagerActivityQueue()
        {
        }

        protected override void BuildControlGroups()
        {
            BuildKeypadControlGroup();
        }

        protected override void BuildFunctionGroups()
        {
            BuildKeypadFunctionGroup();
        }

        private void BuildKeypadControlGroup()
        {
            ControlGroup addressableControlGroup = new ControlGroup("KeypadButtonsControls", AssignerRegularity.Location, 1, 0);
            // Each button index gets three controls, so ten buttons give thirty controls.
            for (int i = 1; i <= keypadButtonCount; i++)
            {
                addressableControlGroup.AddControl("KeypadButton.Switch", null, null, i);
                addressableControlGroup.AddControl("KeypadButton.DisplayName", null, null, i);
                addressableControlGroup.AddControl("KeypadButton.DisplayIndex", null, null, i);
            }
        }

        private void BuildKeypadFunctionGroup()
        {
            SoftKeyGroupId softKeyGroupId = SoftKeyGroupId.KEYPAD;

            SlaveSoftKeyFunctionGroups instance = SlaveSoftKeyFunctionGroups.TheInstance;

            SoftKeyFunctionGroup softKeyFunctionGroup = new SoftKeyFunctionGroup("KeypadButtonsFunctions",
                AssignerRegularity.Group, 0, 0);

            for (int i = 1; i <= keypadButtonCount; i++)
            {
                // The loop counter is a 1-based configuration index; it is mapped to the soft-key
                // index, which every call below uses instead of i.
                int softKeyIndex = SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, i);

                softKeyFunctionGroup.AddPlaceholderFunction(softKeyIndex);
                softKeyFunctionGroup.AddSoftKeyLabelFunction(softKeyIndex);

                // The display function id comes from the soft key's display name, so each key adds
                // three functions in total.
                softKeyFunctionGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId(SoftKeyGroupIdUtils.GetDisplayNameForIndex(softKeyGroupId, softKeyIndex)));
            }

            // Registration happens once, after the loop, under the KEYPAD group id.
            instance.AddSoftKeyFunctionGroups(softKeyGroupId, softKeyFunctionGroup);
        }
    }
}
