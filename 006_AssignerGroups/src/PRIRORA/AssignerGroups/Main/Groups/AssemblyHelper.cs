namespace PRIRORA.AssignerGroups.Main.Groups
{
    using AssignerGroups.Debugging;
    using AssignerLib;
    using NetworkTypes;

    /// <summary>
    /// Assigner that treats its inputs as LEDs and triggers Function groups based on their on state
    /// </summary>
    internal class AssemblyHelper : AssignerControl
    {
        /// <summary>
        /// The last evaluated led state, if any
        /// </summary>
        private bool? lastVersion;

        /// <summary>
        /// Gets ccontains the logic to determine which function group to trigger
        /// </summary>
        private readonly FunctionGroupSwapper versionMap;

        /// <summary>
        /// Gets the manager to manage exclusive priority groups
        /// </summary>
        private readonly LedDrivenGroupSwapper containerID;

        /// <summary>
        /// Gets the prepared message which is used to determine the value grid count
        /// </summary>
        private PrepareEventArgs activeMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyHelper"/> class.
        /// </summary>
        public AssemblyHelper(string categoryHeader, AssignerRegularity containerInstance, int logCount, int versionAvailable, LedDrivenGroupSwapper managerList)
            : base(categoryHeader, containerInstance, logCount, versionAvailable)
        {
            versionMap = new FunctionGroupSwapper();
            containerID = managerList;
        }

        /// <summary>
        /// Gets a value indicating whether the last evaluated led state was on.
        /// </summary>
        public bool DisableDeploymentAndClonePane
        {
            get
            {
                // No evaluation yet counts as off.
                return lastVersion.HasValue ? lastVersion.Value : false;
            }
        }

        /// <summary>
        /// Gets the function group swapper.
        /// </summary>
        public FunctionGroupSwapper FunctionGroupSwapper
        {
            get
            {
                return versionMap;
            }
        }

        /// <summary>
        /// Reevaluates the functiongroup swapper when a value changes
        /// </summary>
        /// <param name="e">Value that changed</param>
        public override void Display(ValueEventArgs e)
        {
            // LED changes are ignored until a valid prepare message has arrived, so any earlier
            // state is dropped.
            if (activeMessage != null &&
                activeMessage.OutputValid == OutputValidity.Valid)
            {
                LedValueEventArgs value = e as LedValueEventArgs;
                if (value != null)
                {
                    ConnectXmlFileAndClonePane(value.LedStatus == LedStatus.On);
                }
            }
        }

        /// <summary>
        /// Reevaluates the functiongroup swapper when a mountPoint is prepared
        /// </summary>
        /// <param name="e">Prepared mountPoint</param>
        public override void Prepare(PrepareEventArgs e)
        {
            activeMessage = e;
            // An invalid prepare message is handled as the LED going off, which releases the
            // locks.
            if (activeMessage.OutputValid != OutputValidity.Valid)
            {
                ConnectXmlFileAndClonePane(false);
            }
        }

        /// <summary>
        /// Checks whether the led state changed, and triggers the function group swapper if it went on.
        /// </summary>
        /// <param name="categoryHeader">The led status which triggers the function group swapper</param>
        private void ConnectXmlFileAndClonePane(bool categoryHeader)
        {
            // Acts only on a change: a repeated on does not swap again, and a repeated off does
            // not release again. The very first value always acts, including an initial off.
            if (!lastVersion.HasValue || lastVersion.Value != categoryHeader)
            {
                lastVersion = categoryHeader;
                if (categoryHeader)
                {
                    // Swaps on the rising edge only.
                    FunctionGroupSwapper.Swap();
                }
                else
                {
                    DisconnectOutlineAndClonePane();
                }
            }
        }

        /// <summary>
        /// Releases EPG locks when all leds go off
        /// </summary>
        private void DisconnectOutlineAndClonePane()
        {
            containerID.HandleLedSwitchOff();
        }
    }
}
