/*
 * Tracks whether one block's select switch is lit and passes prepare and LED data on to the owning
 * DeviceSetMemoryResolver. Prepare calls go straight to the owner's ListProcess. LED display
 * values first set IsOn and are then forwarded to the owner's JoinVector.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    ///     An invisible function that sits in the SelectSwitchManager function,
    ///     listens to the LedValueEventArgs received from internal manager
    /// </summary>
    internal class ActivityManagerMemoryResolver : AssignerControl
    {
        private readonly DeviceSetMemoryResolver block;
        private bool isOn;

        public ActivityManagerMemoryResolver(FunctionId functionId, DeviceSetMemoryResolver owner)
            : base(functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular,
                functionId.Index)
        {
            block = owner;
        }

        public bool IsOn
        {
            get => isOn;
            private set => isOn = value;
        }

        public override void Prepare(PrepareEventArgs e)
        {
            block?.ListProcess(e);
        }

        /// <summary>
        ///     Outputs to the displays via the SelectMode
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            if (e is LedValueEventArgs p)
            {
                // Invalid and Off both count as not lit; every other LED status counts as lit.
                switch (p.LedStatus)
                {
                    case LedStatus.Invalid:
                    case LedStatus.Off:
                        IsOn = false;
                        break;
                    default:
                        IsOn = true;
                        break;
                }
                // When lit and the group manager holds OnArgs, those replace the received LED
                // value; otherwise the received value is forwarded unchanged.
                block?.JoinVector(IsOn && block.Group.Manager.OnArgs != null
            ? block.Group.Manager.OnArgs
            : p);
            }
        }
    }
}
