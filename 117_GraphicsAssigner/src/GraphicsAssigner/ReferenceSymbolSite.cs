/*
 * Holds the fixed settings of one select-switch function, set once in the constructor, together
 * with the last FileServiceSymbolSite pressed, which is the only value that can change afterwards.
 * UncheckAssembly checks a Regularity and Regular pair against the optional invalid-assignment
 * delegate.
 */
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class ReferenceSymbolSite
    {
        private FileServiceSymbolSite lastSwitchPressed;

        private SelectSwitchManager.SelectSwitchMode selectMode;

        private string functionName;

        private AssignerFunctionLocation functionLocation;

        private int index;

        private bool getSelectFunction;

        private SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction;

        private SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular;

        /// <summary>
        /// Both delegates are optional and default to null; without the invalid-assignment
        /// delegate, UncheckAssembly returns false for every pair.
        /// </summary>
        public ReferenceSymbolSite(string name, int position, bool selectFunction, SelectSwitchManager.SelectSwitchMode mode, AssignerFunctionLocation location, SelectSwitchManager.DeAssignSelectSwitchFn deAssign = null, SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalid = null)
        {
            Index = position;
            // Starts with no switch pressed.
            LastSwitchPressed = null;
            FunctionName = name;
            SelectMode = mode;
            GetSelectFunction = selectFunction;
            FunctionLocation = location;
            DeAssignFunction = deAssign;
            IsInvalidRegularityRegular = isInvalid;
        }

        /// <summary>
        /// Has a public setter so callers can record the most recently pressed switch; every other
        /// property has a private setter.
        /// </summary>
        public FileServiceSymbolSite LastSwitchPressed { get { return lastSwitchPressed; } set { lastSwitchPressed = value; } }

        public SelectSwitchManager.SelectSwitchMode SelectMode { get { return selectMode; } private set { selectMode = value; } }

        public string FunctionName { get { return functionName; } private set { functionName = value; } }

        public AssignerFunctionLocation FunctionLocation { get { return functionLocation; } private set { functionLocation = value; } }

        public int Index { get { return index; } private set { index = value; } }

        public bool GetSelectFunction { get { return getSelectFunction; } private set { getSelectFunction = value; } }

        public SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction { get { return deAssignFunction; } private set { deAssignFunction = value; } }

        public SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular { get { return isInvalidRegularityRegular; } private set { isInvalidRegularityRegular = value; } }

        /// <summary>
        /// Returns true only when the delegate is present and flags the pair; for example, a
        /// delegate that rejects PerBay and 2 makes that pair return true while other pairs it
        /// accepts return false.
        /// </summary>
        public bool UncheckAssembly(RegularAndRegularity regularAndRegularity)
        {
            return IsInvalidRegularityRegular != null && IsInvalidRegularityRegular(regularAndRegularity.Regularity, regularAndRegularity.Regular);
        }
    }
}
