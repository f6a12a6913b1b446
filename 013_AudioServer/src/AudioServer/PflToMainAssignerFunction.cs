using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The PFL to main switch's assigner function (written from PflToMainFunction's call). While the
    /// alternate object is doing PFL the switch shows that object's state, so a press or release is
    /// handed to the switch for the alternate instead of changing this switch's own value.
    /// </summary>
    internal class PflToMainAssignerFunction : SwitchGenericAssignerFunction
    {
        private readonly PflToMainFunction owner;

        public PflToMainAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, PflToMainFunction owner)
            : base(name, regularity, regular, index, legends, owner)
        {
            this.owner = owner;
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            SwitchValueEventArgs switchValue = linkedRawInputVal as SwitchValueEventArgs;
            if (owner.AlternateAction && switchValue != null)
            {
                owner.EnableTemplate(switchValue);
                ignoreAction = true;
                return currentDisplayValue;
            }
            return base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
        }
    }
}
