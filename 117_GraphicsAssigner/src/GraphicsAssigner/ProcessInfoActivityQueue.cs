/*
 * Control that relays assigner events to its owning button. Prepare is passed to the button's
 * ChangeVector, and LED displays update IsOn and are forwarded through DeleteStub.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    //NOLINTNEXTLINE(misra-c2012-2.3)
    internal class ProcessInfoActivityQueue : AssignerControl
    {
        private readonly ConnectionServiceActivityQueue button;
        private bool isOn;

        public ProcessInfoActivityQueue(FunctionId functionId, ConnectionServiceActivityQueue owner) : base(functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular, functionId.Index)
        {
            button = owner;
        }

        public bool IsOn
        {
            get { return isOn; }
            private set { isOn = value; }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (button != null)
            {
                button.ChangeVector(e);
            }
        }

        public override void Display(ValueEventArgs e)
        {
            LedValueEventArgs leadValue = e as LedValueEventArgs;
            if (leadValue != null)
            {
                LedStatus localStatus = leadValue.LedStatus;
                // Any status except Off and Unknown counts as on, so a flashing LED also sets
                // IsOn.
                IsOn = ((localStatus != LedStatus.Off) && (localStatus != LedStatus.Unknown));
                if (button != null)
                {
                    // While the LED is on, the manager's OnArgs replaces the LED value when OnArgs
                    // is set; otherwise the received LED value goes through unchanged. Displays
                    // that are not LED values change nothing.
                    button.DeleteStub(IsOn && (button.Group.Manager.OnArgs != null)
                                            ? button.Group.Manager.OnArgs
                                            : leadValue);
                }
            }
        }
    }
}
