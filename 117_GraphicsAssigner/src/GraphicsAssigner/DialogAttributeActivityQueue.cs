/*
 * Holds the settings of one select-switch registration: function name, index, mode, location and
 * two optional callbacks, all fixed at construction. LastSwitchPressed is the only state that
 * outside code can change. ClosePartition lets callers ask whether a regularity and regular pair
 * is rejected for this registration.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class DialogAttributeActivityQueue
    {
        /// <summary>
        /// Starts null and stays null until a caller sets LastSwitchPressed.
        /// </summary>
        private ConnectionServiceActivityQueue lastSwitchPressed;
        private SelectSwitchManager.SelectSwitchManager.SelectSwitchMode selectMode;
        private string functionName;
        private AssignerFunctionLocation functionLocation;
        private int index;
        private bool getSelectFunction;
        private SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction;
        private SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular;
        /// <summary>
        /// Both callbacks default to null and the properties hold whatever was passed, so callers
        /// must check for null before invoking DeAssignFunction.
        /// </summary>
        public DialogAttributeActivityQueue(string name, int functionIndex, bool selectFunction, SelectSwitchManager.SelectSwitchManager.SelectSwitchMode mode, AssignerFunctionLocation location,
            SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn deAssign = null, SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalid = null)
        {
            Index = functionIndex;
            LastSwitchPressed = null;
            FunctionName = name;
            SelectMode = mode;
            GetSelectFunction = selectFunction;
            FunctionLocation = location;
            DeAssignFunction = deAssign;
            IsInvalidRegularityRegular = isInvalid;
        }

        /// <summary>
        /// This setter is public, unlike every other property here, each of which has a private
        /// setter and is written only by the constructor.
        /// </summary>
        public ConnectionServiceActivityQueue LastSwitchPressed
        {
            get { return lastSwitchPressed; }
            set { lastSwitchPressed = value; }
        }

        public SelectSwitchManager.SelectSwitchManager.SelectSwitchMode SelectMode
        {
            get { return selectMode; }
            private set { selectMode = value; }
        }

        public string FunctionName
        {
            get { return functionName; }
            private set { functionName = value; }
        }

        public AssignerFunctionLocation FunctionLocation
        {
            get { return functionLocation; }
            private set { functionLocation = value; }
        }

        public int Index
        {
            get { return index; }
            private set { index = value; }
        }

        public bool GetSelectFunction
        {
            get { return getSelectFunction; }
            private set { getSelectFunction = value; }
        }

        public SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction
        {
            get { return deAssignFunction; }
            private set { deAssignFunction = value; }
        }

        public SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular
        {
            get { return isInvalidRegularityRegular; }
            private set { isInvalidRegularityRegular = value; }
        }

        /// <summary>
        /// Returns false when no invalid-assignment callback was supplied, so a registration
        /// without one accepts every pair. Otherwise the callback's verdict on the pair's
        /// Regularity and Regular decides.
        /// </summary>
        public bool ClosePartition(RegularAndRegularity regularAndRegularity)
        {
            return (IsInvalidRegularityRegular != null) &&
                   IsInvalidRegularityRegular(regularAndRegularity.Regularity, regularAndRegularity.Regular);
        }
    }
}
