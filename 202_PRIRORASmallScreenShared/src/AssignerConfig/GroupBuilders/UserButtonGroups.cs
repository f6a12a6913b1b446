/*
 * Builds a soft-key control group and a function group for a set of on-screen user buttons, then
 * pairs them through GroupManager. The constructor derives the button count from the key group and
 * sets static group names and control-group regularity. Because these settings are static, the
 * most recently constructed instance sets them for every reader. The build overrides loop over
 * buttons numbered from 1. MakeUserButtonsGroupsAssignments uses only the static values, so it
 * needs a constructor to have run first.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public class UserButtonGroups : GroupBuilder
    {
        /// <summary>
        /// Each constructor call overwrites these, and MakeUserButtonsGroupsAssignments reads them
        /// too.
        /// </summary>
        public static AssignerRegularity ScreenUserButtonsControlGroupRegularity;
        public static int ScreenUserButtonsControlGroupRegular;

        /// <summary>
        /// The function side is always Regular, whatever the key group; only the control side
        /// varies.
        /// </summary>
        public const AssignerRegularity ScreenButtonsFunctionGroupRegularity = AssignerRegularity.Regular;
        public const int ScreenUserButtonsFunctionGroupRegular = 0;

        private readonly int numScreenUserButtons;
        /// <summary>
        /// These are static backing fields and stay null until the first constructor sets them.
        /// </summary>
        private static string screenUserButtonsControlGroupName;
        private static string screenUserButtonsFunctionGroupName;
        private readonly SoftKeyGroupId keyGroupId;
        private readonly string buttonNamePrefix;

        public UserButtonGroups
        (
            string buttonNamePrefix
            , SoftKeyGroupId keyGroupId
        )
        {
            // This count is the upper bound of both build loops.
            numScreenUserButtons = SoftKeyGroupIdUtils.NumberOfSoftKeys(keyGroupId);
            // A prefix of "UserButton" gives "UserButtonsControls" and "UserButtonsFunctions".
            ScreenUserButtonsControlGroupName = buttonNamePrefix + "sControls";
            ScreenUserButtonsFunctionGroupName = buttonNamePrefix + "sFunctions";
            this.buttonNamePrefix = buttonNamePrefix;
            this.keyGroupId = keyGroupId;
            // DEdge buttons get Occasional and every other key group gets Regular; the derived
            // value on the next line is recomputed here so the pair stays in step.
            ScreenUserButtonsControlGroupRegularity = KeyGroupId == SoftKeyGroupId.DEdge
                ? AssignerRegularity.Occasional
                : AssignerRegularity.Regular;
            ScreenUserButtonsControlGroupRegular = ScreenUserButtonsControlGroupRegularity.Min();
        }

        public int NumScreenUserButtons => numScreenUserButtons;

        public static string ScreenUserButtonsControlGroupName
        {
            get => screenUserButtonsControlGroupName;
            set => screenUserButtonsControlGroupName = value;
        }

        public static string ScreenUserButtonsFunctionGroupName
        {
            get => screenUserButtonsFunctionGroupName;
            set => screenUserButtonsFunctionGroupName = value;
        }

        public SoftKeyGroupId KeyGroupId => keyGroupId;

        protected override void BuildControlGroups()
        {
            var screenUserButtonsGroup = new ControlGroup(ScreenUserButtonsControlGroupName,
                ScreenUserButtonsControlGroupRegularity, ScreenUserButtonsControlGroupRegular);

            // With N buttons this adds 3N controls: the same three names, told apart by index i,
            // so N = 4 gives 12 controls indexed 1 to 4.
            for (int i = 1; i <= NumScreenUserButtons; i++)
            {
                screenUserButtonsGroup.AddControl(buttonNamePrefix + ".Switch", null, null, i);
                screenUserButtonsGroup.AddControl(buttonNamePrefix + ".DisplayName", null, null, i);
                screenUserButtonsGroup.AddControl(buttonNamePrefix + ".DisplayIndex", null, null, i);
            }
        }

        protected override void BuildFunctionGroups()
        {
            var functions = new SoftKeyFunctionGroup(ScreenUserButtonsFunctionGroupName, ScreenButtonsFunctionGroupRegularity);
            for (int i = 1; i <= NumScreenUserButtons; ++i)
            {
                // Each button gets three functions in this order: a placeholder, a label, and a
                // white display function whose id is built from the button number as a string.
                functions.AddPlaceholderFunction(i);
                functions.AddSoftKeyLabelFunction(i);

                functions
                    .AddFunction(CommonFunctionStore
                                     .GetDisplayFunctionId(i.ToString(), LedColourType.White));
            }

            // The group is registered under this instance's key group.
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(KeyGroupId, functions);
        }

        /// <summary>
        /// If this runs before any constructor, both group names are still null.
        /// </summary>
        public static void MakeUserButtonsGroupsAssignments()
        {
            Singleton<GroupManager>.Instance.Assign
            (
                new ControlGroupId
                (
                    ScreenUserButtonsControlGroupName,
                    ScreenUserButtonsControlGroupRegularity,
                    ScreenUserButtonsControlGroupRegular
                ),
                new FunctionGroupId(ScreenUserButtonsFunctionGroupName,
                    ScreenButtonsFunctionGroupRegularity)
            );
        }
    }
}
