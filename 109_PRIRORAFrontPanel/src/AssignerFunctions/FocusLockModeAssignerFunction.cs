/*
 * Maps a per-console switch onto a focus-lock mode toggle. The constructor registers the function
 * as "FocusLockMode" with one legend and keeps the FocusLockModeManager it is given. Input then
 * turns each Press event into one ToggleMode call on that manager and ignores every other event.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Helper;

namespace PRIRORA.FrontPanel.AssignerFunctions
{
    public class FocusLockModeAssignerFunction : AssignerFunction
    {
        private static readonly string[] s_legends = new[] { "Link Channel Control Tile" };
        private readonly FocusLockModeManager m_masterFadersManager;

        public FocusLockModeAssignerFunction(FocusLockModeManager masterFadersManager)
            : base("FocusLockMode", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            AddLegends(s_legends);
            m_masterFadersManager = masterFadersManager;
        }

        /// <summary>
        /// Handle the incoming switch message.
        /// </summary>
        /// <param name="a_item">The SwitchValueEventArgs received.</param>
        protected override void Input(ValueEventArgs a_item)
        {
            // Only switch events are handled: any other ValueEventArgs subtype, or null, fails the
            // pattern match and returns with no effect.
            if (!(a_item is SwitchValueEventArgs switchValueEventArgs))
            {
                return;
            }

            switch (switchValueEventArgs.SwitchValue)
            {
                case SwitchEventType.NotSet:
                    break;
                // Only a press acts, so the NotSet, On and Off events leave the mode unchanged.
                case SwitchEventType.Press:
                    m_masterFadersManager.ToggleMode();
                    break;
                case SwitchEventType.On:
                    break;
                case SwitchEventType.Off:
                    break;
            }
        }

    }
}
