namespace FrontPanel.Shared
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Assigner function for accessing the controller Tile Configuration settings.
    /// </summary>
    /// <remarks>
    /// Provides quick access to the Tile Configurations tab in the controller IDNT. This function
    /// is a function which allows operators to quickly access an important setup option in the
    /// IDNT, when using the window system. May be used with other GUIs which use assignment.
    /// </remarks>
    public class CommandInvokerRegistryTree : TemplateStackRegistryTree
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandInvokerRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The header path.</param>
        /// <param name="cancelInitialized">The header function group.</param>
        /// <param name="parentVersion">The header function logical part of the location.</param>
        /// <param name="childUrl">The header function physical part of the location.</param>
        public CommandInvokerRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl)
                    : base(BoolValueEventArgs.False)
        {
            // The key is labelled "TCnf", "TileConf" or "Tile Configuration" depending on space.
            this.PrintFunction(
                new ControlTypeRegistryTree(urlList, cancelInitialized, parentVersion, childUrl, new string[] { "TCnf", "TileConf", "Tile Configuration" }, this),
                new CommandServiceRegistryTree(this),
                new ToolboxOptionsRegistryTree(this));
        }

        /// <inheritdoc/>
        protected override void UpdateHardware()
        {
        }
    }
}
