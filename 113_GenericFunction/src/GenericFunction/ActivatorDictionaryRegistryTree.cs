/*
 * Combines real values between a node and its parent according to two switches. With rollUp on,
 * ExtractBuilder takes the change back out of the parent value unless an optional threshold
 * rejects it, and DisposeDirectory adds it in; with rollUp off, the parent value passes through.
 * ProcessSolution also asks whether the node's own grouping is one of these with
 * subtractFromParent set. ExitIcon and CloneDevice change the switches and then call
 * AllocateCommand.HideConnection.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ActivatorDictionaryRegistryTree : QueueSerializerRegistryTree, TextFileSiteRegistryTree
    {
        private readonly PathResolverRegistryTree threshold;
        bool rollUp;
        bool subtractFromParent;
        bool autoNullMasterAssignments;
        /// <summary>
        /// Always passes true and false to the base constructor; subtractFromParent starts false,
        /// and a null threshold turns threshold checks off in ExtractBuilder.
        /// </summary>
        public ActivatorDictionaryRegistryTree(ToolboxTableRegistryTree owner, bool rollUp, PathResolverRegistryTree threshold = null) : base(owner, true, false)
        {
            subtractFromParent = false;
            this.threshold = threshold;
            this.rollUp = rollUp;
        }

        public bool AutoNullMasterAssignments
        {
            get { return autoNullMasterAssignments; }
            set { autoNullMasterAssignments = value; }
        }

        public PathResolverRegistryTree AttachConfig => threshold;

        public bool CloseNetwork => subtractFromParent;

        /// <summary>
        /// With refresh false, rollUp changes but HideConnection is not called.
        /// </summary>
        public void ExitIcon(bool rollUp, bool refresh = true)
        {
            this.rollUp = rollUp;
            if (refresh)
            {
                AllocateCommand.HideConnection();
            }
        }
        /// <summary>
        /// Unlike ExitIcon, this always calls HideConnection after the change.
        /// </summary>
        public void CloneDevice(bool subtractFromParent)
        {
            this.subtractFromParent = subtractFromParent;
            AllocateCommand.HideConnection();
        }

        /// <summary>
        /// With rollUp on, the casts use as, so a value that is not a RealValueEventArgs throws on
        /// its RealValue access. Example: parent 10 and change 3 give 7; if the threshold is
        /// enabled at 5 and applyThreshold is true, 3 is below 5, so null is returned.
        /// </summary>
        protected override ValueEventArgs ExtractBuilder(ValueEventArgs change, ValueEventArgs previous, ValueEventArgs current, bool applyThreshold)
        {
            RealValueEventArgs taskNeededValue = change as RealValueEventArgs;
            RealValueEventArgs parentValue = current as RealValueEventArgs;
            RealValueEventArgs result;
            if (rollUp)
            {
                if (applyThreshold && threshold != null && threshold.UnregisterEditor(taskNeededValue.RealValue))
                {
                    result = null;
                }
                else
                {
                    result = new RealValueEventArgs(parentValue.RealValue - taskNeededValue.RealValue);
                }
            }
            else
            {
                // Returns current cast with as, so a current value of another type gives null
                // here.
                result = parentValue;
            }
            return result;
        }

        /// <summary>
        /// The inverse of ExtractBuilder when rollUp is on: parent 7 and change 3 give 10, with no
        /// threshold check; with rollUp off, current is returned without a cast.
        /// </summary>
        protected override ValueEventArgs DisposeDirectory(ValueEventArgs change, ValueEventArgs previous, ValueEventArgs current)
        {
            RealValueEventArgs taskNeededValue = change as RealValueEventArgs;
            RealValueEventArgs parentValue = current as RealValueEventArgs;
            ValueEventArgs result;
            if (rollUp)
            {
                result = ExtractQueue(taskNeededValue, parentValue);
            }
            else
            {
                result = current;
            }
            return result;
        }

        private RealValueEventArgs ExtractQueue(RealValueEventArgs addend, RealValueEventArgs baseValue)
        {
            double sum = baseValue.RealValue + addend.RealValue;
            return new RealValueEventArgs(sum);
        }

        /// <summary>
        /// Four cases, from this object's rollUp and whether the node's grouping subtracts from its
        /// parent; a grouping of another type counts as not subtracting. Example: not subtracting
        /// with rollUp off, display value 2 and value 5 give 7; subtracting with rollUp on,
        /// ungrouped value 2 and value 5 give 3.
        /// </summary>
        protected override ValueEventArgs ProcessSolution(DeploymentTokenRegistryTree node, ValueEventArgs value)
        {
            RealValueEventArgs taskValue = value as RealValueEventArgs;
            ValueEventArgs result;
            ActivatorDictionaryRegistryTree nodeRollup = node.GenericGrouping as ActivatorDictionaryRegistryTree;
            bool subtracts = (nodeRollup != null) && nodeRollup.CloseNetwork;
            if (!subtracts)
            {
                if (rollUp)
                {
                    result = value;
                }
                else
                {
                    RealValueEventArgs origTaskValue = node.CurrentDisplayValue as RealValueEventArgs;
                    result = ExtractQueue(origTaskValue, taskValue);
                }
            }
            else
            {
                if (rollUp)
                {
                    RealValueEventArgs origTaskValue = node.CurrentUngroupedValue as RealValueEventArgs;
                    result = ExtractQueue(new RealValueEventArgs(origTaskValue.RealValue * -1), taskValue);
                }
                else
                {
                    result = taskValue;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns null unless AutoNullMasterAssignments is set. The change counts as positive for
        /// Execution and negative for any other direction, and is taken out of current: current 10
        /// and change 4 give 6 for Execution and 14 otherwise.
        /// </summary>
        protected override ValueEventArgs CopyBookmark(DeviceTreeRegistryTree direction, ValueEventArgs change, ValueEventArgs current)
        {
            RealValueEventArgs value;
            if (AutoNullMasterAssignments)
            {
                RealValueEventArgs taskValue = change as RealValueEventArgs;
                RealValueEventArgs newRollupValue = current as RealValueEventArgs;
                double parent = direction == DeviceTreeRegistryTree.Execution ? taskValue.RealValue : -taskValue.RealValue;
                double shareValue = newRollupValue.RealValue - parent;
                value = new RealValueEventArgs(shareValue);
            }
            else
            {
                value = null;
            }
            return value;
        }
    }
}
