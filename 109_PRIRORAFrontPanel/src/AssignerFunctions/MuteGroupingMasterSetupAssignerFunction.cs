/*
 * Drives a mute-group master setup switch. Each instance is bound to one mute group number, taken
 * from its index. Input maps On, Off and Press (as a toggle) onto Selected, and the setter does
 * the work. Selecting assigns the tile select switch, tells the owning manager to pick this group,
 * swaps the per-group setup function group into this group's slot on the master tile and lights
 * the LED green. Deselecting removes the assignment, swaps the normal group back and turns the LED
 * off.
 */
using System.Diagnostics;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerFunctions
{
    /// <summary>
    /// MuteGrouping Setup Master
    /// </summary>
    public class MuteGroupingMasterSetupAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Shared LED payloads: steady green while selected, and the library's off state while not.
        /// </summary>
        private static readonly LedValueEventArgs s_ledOnArgs = LedValueEventArgs.Create(LedStatus.On, LedColourType.Green, LedColourType.NotSet);
        private static readonly LedValueEventArgs s_ledOffArgs = LedValueEventArgs.Off;

        private const string FunctionName = "MuteGrouping";
        private const AssignerFunctionLocation FunctionLocation = AssignerFunctionLocation.AudioServer;
        /// <summary>
        /// The owner supplies the trace source, the PickMe call, and the DeAssign and
        /// IsInvalidRegularityRegular callbacks that are handed to the select switch manager.
        /// </summary>
        private readonly MuteGroupingMasterSetupManager m_owner;
        private readonly int m_muteGroupNumber;
        private readonly string m_groupSwapPoint;
        private readonly string m_functionGroupName;
        private readonly string m_setupFunctionGroupName;
        private readonly string m_parentfunctionGroupName;
        private bool m_selected;

        /// <summary>
        /// Constructor
        /// </summary>
        public MuteGroupingMasterSetupAssignerFunction(MuteGroupingMasterSetupManager owner, string name, int regular, AssignerRegularity regularity, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch)
        {
            m_owner = owner;
            // The index doubles as the mute group number, so it keys the swap point, the per-group
            // function group ids and the select switch assignment; for index 3 the swap point is
            // "MuteSwitch3".
            m_muteGroupNumber = index;
            m_parentfunctionGroupName = "MasterTile.MuteSwitchesFunctions";
            m_groupSwapPoint = "MuteSwitch" + m_muteGroupNumber;
            m_functionGroupName = "MuteGroupMasterFunctionGroup";
            m_setupFunctionGroupName = "MuteGroupMasterFunctionGroup.Setup";

            // Each function should start in an off state.
            Selected = false;
        }

        protected override void Input(ValueEventArgs a_item)
        {
            SwitchValueEventArgs switchInput = a_item as SwitchValueEventArgs;
            if (switchInput == null)
            {
                return;
            }

            // NotSet and any other switch value leave Selected unchanged.
            switch (switchInput.SwitchValue )
            {
                case SwitchEventType.On:
                    Selected = true;
                    break;

                // Press flips the current state, so two presses return the function to off.
                case SwitchEventType.Press : // Toggle
                    Selected = !Selected;
                    break;
                
                case SwitchEventType.Off:
                    Selected = false;
                    break;
            }
        }

        internal bool Selected
        {
            get { return m_selected; }
            set
            {
                // Setting the current value is a no-op, so repeated On events neither reassign the
                // switch nor redo the swap. For the same reason the constructor's Selected = false
                // does nothing, because m_selected already defaults to false.
                if (m_selected == value)
                {
                    return;
                }

                // The value is stored before the parent group lookup. If the lookup fails, the
                // flag still changes but no assignment, swap or LED update happens, and a later
                // set to the same value returns early.
                m_selected = value;
                // The parent group is per console with regular and index 0, so every mute group
                // swaps into the same parent at its own swap point.
                FunctionGroupId parentfunctionGroupId = new FunctionGroupId(m_parentfunctionGroupName, AssignerRegularity.PerConsole, 0, 0);
                FunctionGroup parentfunctionGroup = GroupManager.Instance.FindFunctionGroup(parentfunctionGroupId);
                if (parentfunctionGroup == null)
                {
                    m_owner.Trace.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup " + parentfunctionGroupId);
                    return;
                }

                if (value)
                {
                    // Assigns this group's select switch by function name and group number in
                    // MultiSelect mode, with the green LED payload and the owner's two callbacks.
                    TileSelectSwitchManager.Instance.Assign(FunctionName, m_muteGroupNumber, false,
                        SelectSwitchManager.SelectSwitchMode.MultiSelect, FunctionLocation, s_ledOnArgs,
                        m_owner.DeAssign, m_owner.IsInvalidRegularityRegular);

                    m_owner.PickMe(m_muteGroupNumber);

                    // The setup group is per mute group, with the group number as its regular: for
                    // group 2 the id is (MuteGroupMasterFunctionGroup.Setup, PerMuteGroup, 2, 0),
                    // and it replaces whatever sits at MuteSwitch2.
                    FunctionGroupId setupFunctionGroupId = new FunctionGroupId(m_setupFunctionGroupName, AssignerRegularity.PerMuteGroup, m_muteGroupNumber, 0);
                    parentfunctionGroup.Swap(m_groupSwapPoint, setupFunctionGroupId);

                    //// Multiple functions within this function group will display on the same control.
                    SendToDisplays(s_ledOnArgs);
                }
                else
                {
                    TileSelectSwitchManager.Instance.DeAssign(FunctionName, m_muteGroupNumber);
                    // Builds the normal per-group function group id for the same slot, so the swap
                    // undoes the setup swap made on select.
                    FunctionGroupId functionGroupId = new FunctionGroupId(m_functionGroupName, AssignerRegularity.PerMuteGroup, m_muteGroupNumber, 0);
                    parentfunctionGroup.Swap(m_groupSwapPoint, functionGroupId);
                    //// Multiple functions within this function group will display on the same control.
                    SendToDisplays(s_ledOffArgs);
                }
            }
        }
    }
}
