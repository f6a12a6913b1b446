namespace OverviewScreen
{
    using System.Collections.Generic;

    using PRIRORA.FrontPanel.Shared.Helper;
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class to add 'Misc' to the project client's load order list.
    /// </summary>
    internal class ConfigurationFileReader : ClientInit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFileReader"/> class.
        /// </summary>
        public ConfigurationFileReader()
            : base(PRIRORA.NetworkTypes.ComponentType.StandardClient, ClientLocation.Local)
        {
        }

        /// <summary>
        /// Gets the list of required configuration file types to load in a specific order.
        /// </summary>
        /// <returns>LoadOrderList list of strings containing configuration information to load in specified order.</returns>
        public override List<string> LoadOrderList => new List<string> { "Misc" };

        /// <summary>
        /// Registers for Command Mode changed event
        /// </summary>
        /// <param name="client">Client object.</param>
        public override void DoLateInitTasks(Client client)
        {
            // The handler is static and is taken from the project singleton's client, not from the
            // client parameter. Each call adds another subscription.
            Singleton<Project>.Instance.Client.CommandModeChanged += ProjectCommandModeHandler.OnCommandModeChanged;
        }
    }
}
