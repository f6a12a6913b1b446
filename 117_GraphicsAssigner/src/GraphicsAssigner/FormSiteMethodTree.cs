namespace GraphicsAssigner
{
    using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
    using PRIRORA.NetworkTypes;
    /// <summary>
    /// Holds a select switch within the Manager
    /// </summary>
    internal class FormSiteMethodTree
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PossibleSocketFormSite"/> class.
        /// </summary>
        /// <param name="functionName">The caller id.</param>
        /// <param name="index">The index.</param>
        /// <param name="isFirst">If the socket is the first one on this socket type, hence the button owner.</param>
        /// <param name="selectMode">The <see cref="SelectSwitchMode"/>.</param>
        /// <param name="functionLocation">The <see cref="AssignerFunctionLocation"/> to search.</param>
        /// <param name="deAssignFunction">The function to deassign non-select assignment on the switch select.</param>
        /// <param name="isInvalidAssignment">The function to check switch assignment against before assign to select,
        /// disallowing non-suitable assignment with assignment function disassigned (e.g. regularity&gt;=bias)</param>
        public FormSiteMethodTree(string functionName, int index, bool isFirst, SelectSwitchManager.SelectSwitchMode selectMode, AssignerFunctionLocation functionLocation, SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction = null, SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidAssignment = null)
        {
            // LastSwitchPressed starts out null, so nothing is on until a switch is recorded.
            this.Index = index;
            this.LastSwitchPressed = null;
            this.FunctionName = functionName;
            this.SelectMode = selectMode;
            this.GetSelectFunction = isFirst;
            this.FunctionLocation = functionLocation;
            this.DeAssignFunction = deAssignFunction;
            this.IsInvalidRegularityRegular = isInvalidAssignment;
        }

        /// <summary>
        /// Gets or sets the switch that was last On, e.g. the switch that is on
        /// </summary>
        public ProjectOptionsMethodTree LastSwitchPressed { get; set; }

        /// <summary>
        /// Gets the select mode.
        /// </summary>
        public SelectSwitchManager.SelectSwitchMode SelectMode { get; private set; }

        /// <summary>
        /// Gets the name of the caller.
        /// </summary>
        public string FunctionName { get; private set; }

        /// <summary>
        /// Gets the function location to assign/reassign at.
        /// </summary>
        public AssignerFunctionLocation FunctionLocation { get; private set; }

        /// <summary>
        /// Gets the index.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the select is the first at this owner level.
        /// </summary>
        public bool GetSelectFunction { get; private set; }

        /// <summary>
        /// Gets the function to de-assign an item assigned to the switch.
        /// </summary>
        public SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction { get; private set; }

        /// <summary>
        /// Gets the function to check whether a function is invalid.
        /// </summary>
        public SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular { get; private set; }

        /// <summary>
        /// Checks whether the assignment is invalid.
        /// </summary>
        /// <param name="assignment">The assignment details.</param>
        /// <returns>If assignment is invalid.</returns>
        public bool CopyConnection(RegularAndRegularity assignment)
        {
            // With no check supplied, every assignment counts as valid.
            return this.IsInvalidRegularityRegular != null && this.IsInvalidRegularityRegular(assignment.Regularity, assignment.Regular);
        }
    }
}
