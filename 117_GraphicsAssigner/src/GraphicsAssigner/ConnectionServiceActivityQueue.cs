/*
 * Models one button of a group by pairing a ProcessInfoActivityQueue control with a
 * ReferenceActivityQueue function, both of which call back into it. Prepare data that reaches the
 * control is handed to the function through ChangeVector. LED states that reach the control are
 * echoed through the function by DeleteStub. Switch input on the function goes to the group's
 * manager through ClosePartition. Instances sort by the group's ChangeVector and then by button
 * index.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

namespace GraphicsAssigner
{
    //NOLINTNEXTLINE(misra-c2012-2.3)
    internal class ConnectionServiceActivityQueue : IComparable<ConnectionServiceActivityQueue>
    {
        private readonly int buttonIndex;
        private readonly ReferenceActivityQueue buttonFunction;
        private readonly ProcessInfoActivityQueue buttonControl;
        private readonly AssemblyOptionsActivityQueue group;

        public ConnectionServiceActivityQueue(FunctionId functionId, int bank, AssemblyOptionsActivityQueue owner)
        {
            group = owner;
            // Each bank index spans 12 regulars. If ToIndex returned 2, the offset would be 25, so
            // a Regular of 30 would give a buttonIndex of 5.
            int codeDataType = AssignerRegularityHelper.ToIndex(AssignerRegularity.Regularity1_2, bank) * 12 + 1;
            //NOLINTNEXTLINE(misra-c2012-10.8, hicpp-signed-bitwise)
            buttonIndex = functionId.Regular - codeDataType; //raw button needs to be index starting at 1
            buttonControl = new ProcessInfoActivityQueue(functionId, this);
            buttonFunction = new ReferenceActivityQueue(functionId, this);
        }

        public AssemblyOptionsActivityQueue Group
        {
            get
            {
                return group;
            }
        }

        public ProcessInfoActivityQueue ConnectEmulator
        {
            get
            {
                return buttonControl;
            }
        }

        public bool JoinCommand
        {
            get { return buttonControl.IsOn; }
        }

        public void ChangeVector(PrepareEventArgs args)
        {
            buttonFunction.ClearResource(args);
        }

        public void DeleteStub(ValueEventArgs args)
        {
            buttonFunction.SendToDisplays(args);
            // The index is published only when the manager's IncreasePlugin flag is set and this
            // button's LED currently reads as on.
            if (Group.Manager.IncreasePlugin && JoinCommand)
            {
                Group.Manager.SelectedIndexFunction.PublishResource = buttonIndex;
            }
        }

        public void ClosePartition(ValueEventArgs args)
        {
            SwitchValueEventArgs buttonStatus = args as SwitchValueEventArgs;
            // Values that are not switch values are dropped.
            if (buttonStatus != null)
            {
                Group.Manager.DeleteNetwork(this, buttonStatus);
            }
        }

        public void IncreasePlugin(SwitchValueEventArgs args)
        {
            buttonControl?.Send(args);
        }

        public int CompareTo(ConnectionServiceActivityQueue b)
        {
            int branchIndex = Group.ChangeVector.CompareTo(b.Group.ChangeVector);
            if (branchIndex == 0)
            {
                return buttonIndex.CompareTo(b.buttonIndex);
            }

            return branchIndex;
        }
    }
}
