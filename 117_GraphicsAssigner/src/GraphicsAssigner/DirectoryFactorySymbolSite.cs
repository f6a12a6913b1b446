/*
 * Control half of a select switch, named after the FunctionId with ".SelectMgrCtrl" appended.
 * Prepare data it receives is forwarded to the switch's ConnectNode, and LED display values update
 * IsOn and are then relayed to the switch's ChangeCommand.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class DirectoryFactorySymbolSite : AssignerControl
    {
        private readonly FileServiceSymbolSite selectSwitch;
        private bool isOn;

        public DirectoryFactorySymbolSite(FunctionId functionId, FileServiceSymbolSite selectSwitch)
            : base(functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular,
                functionId.Index)
        {
            this.selectSwitch = selectSwitch;
        }

        public bool IsOn
        {
            get { return isOn; }
            private set { isOn = value; }
        }


        public override void Prepare(PrepareEventArgs e)
        {
            if (selectSwitch != null)
            {
                selectSwitch.ConnectNode(e);
            }
        }

        public override void Display(ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs != null)
            {
                // Flashing counts as on; any other status, including off, clears IsOn.
                switch (ledValueEventArgs.LedStatus)
                {
                    case LedStatus.On:
                    case LedStatus.Flashing:
                        IsOn = true;
                        break;
                    default:
                        IsOn = false;
                        break;
                }
                if (selectSwitch != null)
                {
                    // When on and the manager supplies OnArgs, those replace the received LED
                    // value; otherwise, including when off, the received LED value is passed on as
                    // it is.
                    selectSwitch.ChangeCommand(IsOn && selectSwitch.Group.Manager.OnArgs != null
                        ? selectSwitch.Group.Manager.OnArgs
                        : ledValueEventArgs);
                }
            }
        }
    }
}
