using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    ///     To be shared between the PrepareFunction and WriteableLedFunction representing active block
    /// </summary>
    internal class DeviceSetMemoryResolver : IComparable<DeviceSetMemoryResolver>
    {
        private readonly int indexInBank;
        public SymbolEventArgsMemoryResolver Group { get; private set; }

        private readonly DirectoryConverterMemoryResolver displayFunction;
        private readonly ActivityManagerMemoryResolver selectControl;

        public DeviceSetMemoryResolver(FunctionId functionId, int bay,
            SymbolEventArgsMemoryResolver group)
        {
            Group = group;
            // The base regular of the bay's bank is 12 per bay index plus 1, so with bay index 2
            // the base is 25 and regular 27 gives an index in bank of 2.
            var temp = AssignerRegularityHelper.ToIndex(AssignerRegularity.Free2, bay) *
                       12 + 1;
            this.indexInBank = functionId.Regular - temp;
            this.selectControl = new ActivityManagerMemoryResolver(functionId, this);
            this.displayFunction = new DirectoryConverterMemoryResolver(functionId, this);
        }

        public ActivityManagerMemoryResolver CheckPath => selectControl;

        /// <summary>
        ///     Returns true if this block is the selected block in a bank
        /// </summary>
        public bool ExtractComponent => selectControl.IsOn;

        /// <summary>
        ///     To sends a prepare data to the displays of this block
        /// </summary>
        public void ListProcess(PrepareEventArgs prepareData)
        {
            displayFunction.PublishBookmarkAndJoinDirectory(prepareData);
        }

        /// <summary>
        ///     Sends LED control data to the display functions of this block
        /// </summary>
        public void JoinVector(ValueEventArgs value)
        {
            displayFunction.SendToDisplays(value);
            // The selected index is reported only when the manager has this enabled and this block
            // is the one that is on.
            if (Group.Manager.ListConnection && (ExtractComponent))
            {
                Group.Manager.SelectedIndexFunction.ReplaceTemplateAndJoinDirectory = this.indexInBank;
            }
        }

        public void ListConnection( ValueEventArgs value)
        {
            if(value is SwitchValueEventArgs switchValue)
            {
                Group.Manager.JoinMemory(this, switchValue);
            }
        }

        public void RebuildControl(SwitchValueEventArgs switchValue)
        {
            selectControl?.Send(switchValue);
        }

        public int CompareTo(DeviceSetMemoryResolver other)
        {
            var temp = Group.ListProcess.CompareTo(other.Group.ListProcess);
            // Ordered first by the group's value, then by position in the bank.
            return temp == 0 ? indexInBank.CompareTo(other.indexInBank) : temp;
        }
    }
}
