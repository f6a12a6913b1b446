/*
 * Carries the settings for one select-switch action: a function name, an index, a select mode, a
 * function location, a flag for fetching the select function, and two optional delegates for
 * de-assigning and for checking a regularity/regular pair. All of these are set once in the
 * constructor and exposed through properties with private setters, so they stay fixed for the life
 * of the instance. LastSwitchPressed is the only value callers may change, and it starts as null.
 * ConnectDatabase runs the check delegate on a RegularAndRegularity and yields false when no
 * delegate was supplied.
 */
using System;
using System.Diagnostics.Contracts;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.Options;

namespace GraphicsAssigner
{
    class ControlTypeEditorSerializer
    {
        /// <summary>
        /// Soft key recorded by callers through the public setter; null until one is stored.
        /// </summary>
        private SymbolTreeEditorSerializer lastSwitchPressed;

        private SelectSwitchManager.SelectSwitchMode selectMode;

        private string functionName;

        private AssignerFunctionLocation functionLocation;

        private int index;

        private bool getSelectFunction;

        /// <summary>
        /// Optional de-assign callback, left null when the caller omits it; nothing in this class
        /// invokes it.
        /// </summary>
        private SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction;

        /// <summary>
        /// Optional; when null, ConnectDatabase always returns false.
        /// </summary>
        private SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular;

        public ControlTypeEditorSerializer(string functionName, int index, bool getSelectFunction, SelectSwitchManager.SelectSwitchMode selectMode, AssignerFunctionLocation functionLocation, SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction = null, SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular = null)
        {
            this.Index = index;
            this.LastSwitchPressed = null;
            this.FunctionName = functionName;
            this.SelectMode = selectMode;
            this.GetSelectFunction = getSelectFunction;
            this.FunctionLocation = functionLocation;
            this.DeAssignFunction = deAssignFunction;
            this.IsInvalidRegularityRegular = isInvalidRegularityRegular;
        }

        public SymbolTreeEditorSerializer LastSwitchPressed
        {
            get { return lastSwitchPressed; }
            set { lastSwitchPressed = value; }
        }

        public SelectSwitchManager.SelectSwitchMode SelectMode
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

        public SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction
        {
            get { return deAssignFunction; }
            private set { deAssignFunction = value; }
        }

        public SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular
        {
            get { return isInvalidRegularityRegular; }
            private set { isInvalidRegularityRegular = value; }
        }

        public bool ConnectDatabase(RegularAndRegularity regularAndRegularity)
        {
            // The && short-circuits, so an absent delegate is never invoked; otherwise its answer
            // for the pair's Regularity and Regular is returned directly.
            return IsInvalidRegularityRegular != null && IsInvalidRegularityRegular(regularAndRegularity.Regularity, regularAndRegularity.Regular);
        }
    }
}
