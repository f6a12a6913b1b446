/*
 * Represents one select switch and ties its two assigner endpoints together. The control created
 * here receives display values and prepare data and forwards them, via ChangeCommand and
 * ConnectNode, to the keys function. The keys function's inputs return through UncheckAssembly to
 * the group's manager. Switches sort by their group's ConnectNode value and then by switchIndex.
 */
using System;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class FileServiceSymbolSite : IComparable<FileServiceSymbolSite>
    {
        private readonly int switchIndex;
        private readonly ClientStackSymbolSite keysFunction;


        private readonly DirectoryFactorySymbolSite control;

        private readonly TeltanexProviderSymbolSite group;

        public FileServiceSymbolSite(FunctionId functionId, int position, TeltanexProviderSymbolSite owner)
        {
            group = owner;
            // Worked example: if ToIndex returns 2, the base is 2 * 12 + 1 = 25, so a FunctionId
            // Regular of 30 gives switchIndex 5.
            var regularIndex =
                AssignerRegularityHelper.ToIndex(AssignerRegularity.ConfidenceMonitorDestination, position) *
                12 + 1;


            switchIndex = functionId.Regular - regularIndex;

            control = new DirectoryFactorySymbolSite(functionId, this);
            keysFunction = new ClientStackSymbolSite(functionId, this);
        }

        public TeltanexProviderSymbolSite Group
        {
            get { return group; }
        }

        public DirectoryFactorySymbolSite DisconnectBitmap
        {
            get { return control; }
        }

        public bool DisposeFunction
        {
            get { return control.IsOn; }
        }

        public void ConnectNode(PrepareEventArgs args)
        {
            keysFunction.DeployConfig(args);
        }

        public void ChangeCommand(ValueEventArgs args)
        {
            keysFunction.SendToDisplays(args);
            // The selected index is published only when the manager's IncreaseSolution flag is set
            // and this switch's control reports on.
            if (Group.Manager.IncreaseSolution && DisposeFunction)
            {
                Group.Manager.SelectedIndexFunction.FreeToolbox = switchIndex;
            }
        }

        public void UncheckAssembly(ValueEventArgs args)
        {
            var switchValueEventArgs = args as SwitchValueEventArgs;
            if (switchValueEventArgs != null)
            {
                Group.Manager.RegisterAssistant(this, switchValueEventArgs);
            }
        }

        public void IncreaseSolution(SwitchValueEventArgs args)
        {
            control?.Send(args);
        }


        public int CompareTo(FileServiceSymbolSite other)
        {
            var num = Group.ConnectNode.CompareTo(other.Group.ConnectNode);
            if (num == 0)
            {
                return switchIndex.CompareTo(other.switchIndex);
            }
            return num;
        }
    }
}
