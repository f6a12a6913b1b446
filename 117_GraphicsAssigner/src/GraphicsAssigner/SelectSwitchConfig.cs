/*
 * Bundles the settings a select switch manager needs for one setup, together with one piece of
 * changing state, the last entry pressed. Everything except LastSwitchPressed is set once in the
 * constructor through private setters, and the two optional delegates may be null.
 */
using System;

namespace GraphicsAssigner
{
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    internal class SelectSwitchConfig
    {
        /// <summary>
        /// Starts null and is the only value with a public setter, so callers can record or clear
        /// the last pressed entry.
        /// </summary>
        private FsEntryConfigSite lastSwitchPressed;

        /// <summary>
        /// Chosen once in the constructor and read through SelectMode.
        /// </summary>
        private PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.SelectSwitchMode selectMode;

        private string functionName;

        private AssignerFunctionLocation functionLocation;

        /// <summary>
        /// Stored as given; no range check is made here.
        /// </summary>
        private int index;

        /// <summary>
        /// Whether the select function is to be fetched; the config only stores the flag.
        /// </summary>
        private bool getSelectFunction;

        /// <summary>
        /// Optional; null when the caller passes none.
        /// </summary>
        private PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction;

        /// <summary>
        /// Optional check of a regularity and regular pair; when it is null, IsInvalidAssignment
        /// reports every assignment as valid.
        /// </summary>
        private PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular;

        /// <summary>
        /// Both delegate parameters default to null, so callers can omit them.
        /// </summary>
        public SelectSwitchConfig(
            string functionName,
            int index,
            bool getSelectFunction,
            PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.SelectSwitchMode selectMode,
            AssignerFunctionLocation functionLocation,
            PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction = null,  // by default no delegate
            PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidAssignment = null  // by default no delegate
            )
        {
            Index = index;
            LastSwitchPressed = null;  // ensures that if the same switch is selected again, the select switch manager responds
            FunctionName = functionName;
            SelectMode = selectMode;
            GetSelectFunction = getSelectFunction;
            FunctionLocation = functionLocation;
            DeAssignFunction = deAssignFunction;
            IsInvalidRegularityRegular = isInvalidAssignment;
        }  // SelectSwitchConfig ()


        public FsEntryConfigSite LastSwitchPressed
        {
            get { return lastSwitchPressed; }
            set { lastSwitchPressed = value; }
        }

        public PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.SelectSwitchMode SelectMode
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

        public PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction
        {
            get { return deAssignFunction; }
            private set { deAssignFunction = value; }
        }

        public PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular
        {
            get { return isInvalidRegularityRegular; }
            private set { isInvalidRegularityRegular = value; }
        }

        /// <summary>
        /// Returns false when no delegate is set, so nothing is rejected without a check; otherwise
        /// the pair is split into regularity and regular and passed to the delegate.
        /// </summary>
        public bool IsInvalidAssignment(RegularAndRegularity regularAndRegularity)
        {
            return IsInvalidRegularityRegular != null && IsInvalidRegularityRegular (regularAndRegularity.Regularity, regularAndRegularity.Regular);
        }
    }

}  // namespace GraphicsAssigner
