/*
 * Holds the fixed configuration of one select switch, set once in the constructor, together with
 * the block whose switch was last pressed. That block is the only value that can be changed after
 * construction. It also answers whether a regularity and regular pair is rejected, using an
 * optional check delegate.
 */
using static PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class EditorDictionaryMemoryResolver
    {
        /// <summary>
        /// Starts null until a caller records a pressed block through the public setter.
        /// </summary>
        private DeviceSetMemoryResolver lastSwitchPressed;
        private SelectSwitchMode selectMode;
        private string functionName;
        private AssignerFunctionLocation functionLocation;
        private int index;
        private bool getSelectFunction;
        private DeAssignSelectSwitchFn deAssignFunction;
        private IsInvalidRegularityRegularAssignment isInvalidRegularityRegular;
        /// <summary>
        /// Both delegates default to null, meaning no deassign handler and no invalidity check.
        /// </summary>
        public EditorDictionaryMemoryResolver(string name, int switchIndex, bool getSelect,
            SelectSwitchMode mode, AssignerFunctionLocation location, DeAssignSelectSwitchFn deAssign = null, IsInvalidRegularityRegularAssignment isInvalid = null)
        {
            Index = switchIndex;
            LastSwitchPressed = null;
            FunctionName = name;
            SelectMode = mode;
            GetSelectFunction = getSelect;
            FunctionLocation = location;
            DeAssignFunction = deAssign;
            IsInvalidRegularityRegular = isInvalid;
        }

        public DeviceSetMemoryResolver LastSwitchPressed { get => lastSwitchPressed; set => lastSwitchPressed = value; }
        public SelectSwitchMode SelectMode { get => selectMode; private set => selectMode = value; }
        public string FunctionName { get => functionName; private set => functionName = value; }
        public AssignerFunctionLocation FunctionLocation { get => functionLocation; private set => functionLocation = value; }
        public int Index { get => index; private set => index = value; }
        public bool GetSelectFunction { get => getSelectFunction; private set => getSelectFunction = value; }

        public DeAssignSelectSwitchFn DeAssignFunction { get => deAssignFunction; private set => deAssignFunction = value; }

        public IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular { get => isInvalidRegularityRegular;private set => isInvalidRegularityRegular = value; }

        public bool ListConnection(RegularAndRegularity regularAndRegularity)
        {
            // Returns true only when a check delegate exists and reports the pair invalid. With no
            // delegate, every pair counts as valid and false is returned.
            return (IsInvalidRegularityRegular != null) && IsInvalidRegularityRegular(regularAndRegularity.Regularity, regularAndRegularity.Regular);
        }
    }
}
