namespace GraphicsAssigner
{
    using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

    /// <summary>
    /// The function selector entry.
    /// </summary>
    internal class DomainListDirectoryManager
    {
        /// <summary>
        /// Backing for <see cref="LastSwitchPressed"/>.
        /// </summary>
        private AspectTreeDirectoryManager lastSwitchPressed;

        /// <summary>
        /// The backing for <see cref="SelectMode"/>.
        /// </summary>
        private SelectSwitchManager.SelectSwitchMode selectMode;

        /// <summary>
        /// Backing for <see cref="FunctionName"/>.
        /// </summary>
        private string functionName;

        /// <summary>
        /// Backing for <see cref="FunctionLocation"/>.
        /// </summary>
        private PRIRORA.NetworkTypes.AssignerFunctionLocation functionLocation;

        /// <summary>
        /// Backing for <see cref="Index"/>.
        /// </summary>
        private int index;

        /// <summary>
        /// Backing for <see cref="GetSelectFunction"/>.
        /// </summary>
        private bool getSelectFunction;

        /// <summary>
        /// Backing for <see cref="DeAssignFunction"/>.
        /// </summary>
        private SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction;

        /// <summary>
        /// Backing for <see cref="IsInvalidRegularityRegular"/>.
        /// </summary>
        private SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular;

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainListDirectoryManager"/> class.
        /// </summary>
        public DomainListDirectoryManager(
            string functionName,
            int index,
            bool getSelectFunction,
            SelectSwitchManager.SelectSwitchMode selectMode,
            PRIRORA.NetworkTypes.AssignerFunctionLocation functionLocation,
            SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction = null,
            SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular = null)
        {
            // The last switch pressed starts as null; callers must treat null as no column
            // selected yet.
            this.Index = index;
            this.LastSwitchPressed = null;
            this.FunctionName = functionName;
            this.SelectMode = selectMode;
            this.GetSelectFunction = getSelectFunction;
            this.FunctionLocation = functionLocation;
            // Both delegates are optional and stay null when not supplied.
            this.DeAssignFunction = deAssignFunction;
            this.IsInvalidRegularityRegular = isInvalidRegularityRegular;
        }

        /// <summary>
        /// Gets or sets the currently selected <see cref="AspectTreeDirectoryManager"/>.
        /// </summary>
        public AspectTreeDirectoryManager LastSwitchPressed
        {
            // This is the only property with a public setter; the others are fixed at
            // construction.
            get
            {
                return this.lastSwitchPressed;
            }

            set
            {
                this.lastSwitchPressed = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entry is in row or column selection mode.
        /// </summary>
        public SelectSwitchManager.SelectSwitchMode SelectMode
        {
            get
            {
                return this.selectMode;
            }

            private set
            {
                this.selectMode = value;
            }
        }

        /// <summary>
        /// Gets the name of the function to which the select switch relates to.
        /// </summary>
        public string FunctionName
        {
            get
            {
                return this.functionName;
            }

            private set
            {
                this.functionName = value;
            }
        }

        /// <summary>
        /// Gets information about the location (column start or type) of the function to
        /// which the select switch relates to.
        /// </summary>
        public PRIRORA.NetworkTypes.AssignerFunctionLocation FunctionLocation
        {
            get
            {
                return this.functionLocation;
            }

            private set
            {
                this.functionLocation = value;
            }
        }

        /// <summary>
        /// Gets the function index for this select switch entry. 
        /// </summary>
        public int Index
        {
            get
            {
                return this.index;
            }

            private set
            {
                this.index = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether when the switch is pressed this entry
        /// if reselected.
        /// </summary>
        public bool GetSelectFunction
        {
            get
            {
                return this.getSelectFunction;
            }

            private set
            {
                this.getSelectFunction = value;
            }
        }

        /// <summary>
        /// Gets the function to determine if a <see cref="AspectTreeDirectoryManager"/> should
        /// be deselected.
        /// </summary>
        public SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction
        {
            get
            {
                return this.deAssignFunction;
            }

            private set
            {
                this.deAssignFunction = value;
            }
        }

        /// <summary>
        /// Gets the function to determine if the select switch is currently valid and
        /// should be displayed.
        /// </summary>
        public SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular
        {
            get
            {
                return this.isInvalidRegularityRegular;
            }

            private set
            {
                this.isInvalidRegularityRegular = value;
            }
        }

        /// <summary>
        /// Determines whether this entry is valid or not.
        /// </summary>
        /// <param name="regularAndRegularity">
        /// The regular and regularity to check.
        /// </param>
        /// <returns>
        /// true if the entry is valid false if not.
        /// </returns>
        public bool ShowSymbol(PRIRORA.NetworkTypes.RegularAndRegularity regularAndRegularity)
        {
            // A null validity delegate makes this return false, so an entry without one is never
            // reported by this check.
            return this.IsInvalidRegularityRegular != null
                && this.IsInvalidRegularityRegular(regularAndRegularity.Regularity, regularAndRegularity.Regular);
        }
    }
}
