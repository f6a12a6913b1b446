namespace FrontPanel.Shared
{
    using AssignerGroups;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Class for controlling whether the time code determines the Status Bar background colour.
    /// </summary>
    public class ConditionStreamRegistryTree : TemplateStackRegistryTree
    {
        private readonly MenuStream rootUri;
        private readonly MenuStream previousCancel;
        private readonly MenuStream previousQuery;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionStreamRegistryTree"/> class.
        /// </summary>
        public ConditionStreamRegistryTree()
            : base(BoolValueEventArgs.False)
        {
            this.PrintFunction(
                new ControlTypeRegistryTree("StatusBarTimeIsTimeOfDay", AssignerRegularity.CommandLine, 0, 0, new string[] { "TIME" }, this),
                new TextFileStackRegistryTree(this),
                new ToolboxOptionsRegistryTree(this));

            // The three menu groups are looked up once and kept, so switching only swaps which
            // group is active.
            this.rootUri = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(new FunctionGroupId("StatusFunctions", AssignerRegularity.CommandLine));
            this.previousCancel = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(new FunctionGroupId("StatusBarTimeCodeFunctions", AssignerRegularity.CommandLine));
            this.previousQuery = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(new FunctionGroupId("StatusBarTimeOfDayFunctions", AssignerRegularity.CommandLine));
        }

        /// <summary>
        /// Update the hardware based on what the Status Bar should be tracking.
        /// </summary>
        /// <remarks>
        /// The Status Bar background colour changes between the time of day and time code.
        /// </remarks>
        protected override void UpdateHardware()
        {
            // True selects the time-of-day functions, false the time code functions, at the swap
            // point of the status group.
            this.rootUri.SelectActivity("StatusTimeSwapPoint", this.NavigateLine.BoolValue ? this.previousQuery : this.previousCancel);
        }
    }
}
