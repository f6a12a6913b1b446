/*
 * An assigner function that never acts. It is fixed as Inactive at indices 0, 0, shows
 * pass-through with a single empty legend, drops all input, does no display update and turns down
 * every assigner action.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;

    using PRIRORA.GenericFunctionLib;

    using static PRIRORA.NetworkTypes.DisplayAs;

    internal class DockingPaneSet : GenericAssignerFunction
    {
        public DockingPaneSet(string name)
            : base(name, AssignerRegularity.Inactive, 0, 0, PassThrough, new[] { string.Empty })
        {
        }

        protected override void Input(ValueEventArgs rawVal)
        {
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            // ignoreAction is set on every call, so the null result is always flagged to be
            // ignored.
            ignoreAction = true;
            return null;
        }

        protected override void UpdateDisplay(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
        }
    }
}
