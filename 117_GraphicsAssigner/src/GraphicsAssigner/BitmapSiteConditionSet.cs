/*
 * Holds the settings of one select switch entry, plus two optional delegates taken from
 * SelectSwitchManager. Every value except the last pressed switch is set once in the constructor
 * and then exposed through private setters, so it cannot change afterwards. ResolveSymbol uses the
 * invalid-assignment delegate to judge a regularity and regular pair.
 */
using System;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Plain settings holder with no behaviour beyond the single delegate check in ResolveSymbol.
    /// </summary>
    internal class BitmapSiteConditionSet
    {
        /// <summary>
        /// This is the one field that callers may reassign. It starts null on every new instance.
        /// </summary>
        private PathLoaderConditionSet _lastSwitchPressed;
        private SelectSwitchManager.SelectSwitchMode _selectMode;
        private string _functionName;
        private AssignerFunctionLocation _functionLocation;
        private int _index;
        private bool _getSelectFunction;

        /// <summary>
        /// Both delegates default to null in the constructor. ResolveSymbol treats a null check
        /// delegate as a valid assignment.
        /// </summary>
        private SelectSwitchManager.DeAssignSelectSwitchFn _deAssignFunction;
        private SelectSwitchManager.IsInvalidRegularityRegularAssignment _isInvalidRegularityRegular;
        public BitmapSiteConditionSet(
            String functionName,
            int index,
            bool getSelectFunction,
            SelectSwitchManager.SelectSwitchMode selectMode,
            AssignerFunctionLocation functionLocation,
            SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction = null,
            SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular = null)
        {
            Index = index;
            // Cleared explicitly so that no switch counts as pressed until a caller records one.
            LastSwitchPressed = null;
            FunctionName = functionName;
            SelectMode = selectMode;
            GetSelectFunction = getSelectFunction;
            FunctionLocation = functionLocation;
            DeAssignFunction = deAssignFunction;
            IsInvalidRegularityRegular = isInvalidRegularityRegular;
        }

        public PathLoaderConditionSet LastSwitchPressed
        {
            get { return _lastSwitchPressed; }
            set { _lastSwitchPressed = value; }
        }

        public SelectSwitchManager.SelectSwitchMode SelectMode
        {
            get { return _selectMode; }
            private set { _selectMode = value; }
        }

        public string FunctionName
        {
            get { return _functionName; }
            private set { _functionName = value; }
        }

        public AssignerFunctionLocation FunctionLocation
        {
            get { return _functionLocation; }
            private set { _functionLocation = value; }
        }

        public int Index
        {
            get { return _index; }
            private set { _index = value; }
        }

        public bool GetSelectFunction
        {
            get { return _getSelectFunction; }
            private set { _getSelectFunction = value; }
        }

        public SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction
        {
            get { return _deAssignFunction; }
            private set { _deAssignFunction = value; }
        }

        public SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular
        {
            get { return _isInvalidRegularityRegular; }
            private set { _isInvalidRegularityRegular = value; }
        }

        /// <summary>
        /// Returns false when no check delegate was given, so a missing delegate never marks an
        /// assignment invalid. Otherwise it passes the Regularity first and the Regular second, and
        /// returns the delegate's answer. The assignment is only read when the delegate is set,
        /// because &amp;&amp; short-circuits.
        /// </summary>
        public bool ResolveSymbol(RegularAndRegularity assignment)
        {
            return IsInvalidRegularityRegular != null && IsInvalidRegularityRegular(assignment.Regularity, assignment.Regular);
        }
    }
}
