namespace FrontPanel.Shared
{
    using PRIRORA.CmdInterp;

    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Remote control over the physical model configuration
    /// </summary>
    public class TemplateConverter
    {
        #region Fields

        /// <summary>
        /// The function that holds the requested mode
        /// </summary>
        private readonly IPhysicalModelStore requestedPhysModelFunction;

        /// <summary>
        /// The current physical model configuration (e.g. number of packages/product type)
        /// </summary>
        private readonly PhysicalModelConfiguration currentConfiguration;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateConverter"/> class.
        /// </summary>
        public TemplateConverter()
        {
            // Simulate consoles as having no physical model, otherwise can't tell
            // direct selection from selection via console functions 
            PhysicalModel consoleType = PhysicalModel.Unknown;

            if (!ProcessUtil.IsInDevelopmentMode && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                consoleType = PhysicalModel.AppServer;
            }

            // The requested model lives in a function store so console functions and the SET
            // command both change the same value.
            this.requestedPhysModelFunction = new StubToken(
                "ConsolePhysicalModel", AssignerRegularity.E1, 0, 0, new EnumValueEventArgs<PhysicalModel>(consoleType));
            this.currentConfiguration = new PhysicalModelConfiguration(this.requestedPhysModelFunction);
            SetupConsolePhysModelCommands();
        } // TemplateConverter()

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        /// <summary>
        /// Trigger the config function's update - to ensure it has the latest state.
        /// </summary>
        public void SearchPartition()
        {
            // If we missed the state change event when connecting to the engine,
            // then PhysModel will have the "unknown" value.
            currentConfiguration.UpdateModelIfUnknown();
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// Register the PHYSICALModel command class and commands to Diagnostic's command line.
        /// </summary>
        private void SetupConsolePhysModelCommands()
        {
            // SET takes one PhysModel argument; SHOW takes none.
            PartitionSerializer commandClass = new PartitionSerializer("PHYSICALModel", "Commands to manage Physical Model of console");
            commandClass.CheckMenuItem(new TreeNodeSerializer("SHOW", "Shows the current physical model", new SymbolOptions(ShowPhysModel)));
            commandClass.CheckMenuItem(
                new TreeNodeSerializer(
                    "SET", 
                    "Sets the system to run as the specified physical model", 
                    new MethodAttribute(SetPhysModel), 
                    new BuilderStack[]
                    {
                        new TextFileManager(
                            "PhysModel", "The new physical model to run as")
                    }));
            Singleton<PathConverter>.Instance.AddAddin(commandClass);
        }

        /// <summary>
        /// Prints some details about the current physical model
        /// </summary>
        private void ShowPhysModel()
        {
            System.Console.WriteLine(
                "App is currently running as physical model: {0}", this.requestedPhysModelFunction.CurPhysicalModel);
        }

        /// <summary>
        /// Change the physical model configuration.
        /// </summary>
        /// <param name="xmlElement">
        /// The xml Element.
        /// </param>
        private void SetPhysModel(DriveInfo xmlElement)
        {
            PhysicalModel physModel;
            // The value changes only when the argument parses as a PhysicalModel; anything else
            // leaves it as it is, with no message.
            if (xmlElement.GenerateDockingPane("PhysModel", out physModel))
            {
                this.requestedPhysModelFunction.CurPhysicalModel = physModel;
            }
        }

        #endregion Methods
    } // class TemplateConverter
}
