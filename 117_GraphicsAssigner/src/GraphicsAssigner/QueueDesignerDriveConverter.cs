/*
 * Holds one function assignment for a select-switch manager: the function name, index, select
 * mode, location, whether a select function is looked up, and two optional callbacks. Everything
 * except LastSwitchPressed is fixed at construction, so SelectSwitchManager replaces the whole
 * object when the name, index or mode changes. LastSwitchPressed is the only mutable part. The
 * manager uses it as the range-select anchor and clears it after reassigning controls.
 */
using PRIRORA.NetworkTypes;
using System;

namespace GraphicsAssigner
{
    internal class QueueDesignerDriveConverter
    {
        /// <summary>
        /// Range-select anchor. It is set on a press in MultiSelectWithRange mode and cleared on
        /// release of that same switch or after every reassignment. Null means the next press
        /// starts a new range.
        /// </summary>
        private VectorSerializerDriveConverter _lastSwitchPressed;
        private PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.SelectSwitchMode _selectMode;
        private string _functionName;
        private PRIRORA.NetworkTypes.AssignerFunctionLocation _functionLocation;
        private int _index;
        private bool _getSelectFunction;
        private PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn _deAssignFunction;
        private PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment _isInvalidRegularityRegular;

        /// <summary>
        /// Both callbacks default to null. SetBaseFuncs builds its object without them, so the base
        /// functions never run a de-assign callback and treat every path as valid.
        /// </summary>
        public QueueDesignerDriveConverter(string functionName, int index, bool getSelectFunction, PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.SelectSwitchMode selectMode,
                            PRIRORA.NetworkTypes.AssignerFunctionLocation functionLocation, PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction = null,
                            PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular = null)


        {
            Index = index;
            LastSwitchPressed = null;
            FunctionName = functionName;
            SelectMode = selectMode;
            GetSelectFunction = getSelectFunction;
            FunctionLocation = functionLocation;
            DeAssignFunction = deAssignFunction;
            IsInvalidRegularityRegular = isInvalidRegularityRegular;
        }

        public VectorSerializerDriveConverter LastSwitchPressed { get { return _lastSwitchPressed; } set { _lastSwitchPressed = value; } }
        public PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.SelectSwitchMode SelectMode { get { return _selectMode; } private set { _selectMode = value; } }
        public string FunctionName { get { return _functionName; } private set { _functionName = value; } }
        public PRIRORA.NetworkTypes.AssignerFunctionLocation FunctionLocation { get { return _functionLocation; } private set { _functionLocation = value; } }
        public int Index { get { return _index; } private set { _index = value; } }
        public bool GetSelectFunction { get { return _getSelectFunction; } private set { _getSelectFunction = value; } }
        public PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction { get { return _deAssignFunction; } private set { _deAssignFunction = value; } }
        public PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular { get { return _isInvalidRegularityRegular; } private set { _isInvalidRegularityRegular = value; } }

        /// <summary>
        /// Returns true only when an invalid-path delegate was supplied and it rejects the path's
        /// regularity and regular. With no delegate every path passes, and the manager then assigns
        /// the control normally instead of No Function.
        /// </summary>
        public bool BatchBuildEmulator(PRIRORA.NetworkTypes.RegularAndRegularity regularityAndRegular)
        {
            return (IsInvalidRegularityRegular != null && IsInvalidRegularityRegular(regularityAndRegular.Regularity, regularityAndRegular.Regular));
        }
    }
}
