/*
 * Sets up the SmallScreen device's project client: the base class gets the component type and
 * device location, only the "Misc" order list is loaded, and late init subscribes the shared
 * command-mode handler to the client's command-mode changes.
 */
#region Using Directives

using System.Collections.Generic;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

#endregion Using Directives

namespace SmallScreen
{
    internal class ScreenConfigurationClientInit : ClientInit
    {
        #region Constructors

        public ScreenConfigurationClientInit() : base(ComponentType.SmallScreen, ClientLocation.Device)
        {
        }

        #endregion

        #region Methods and Properties

        public override List<string> LoadOrderList => new List<string>(new[] {"Misc"});


        public override void DoLateInitTasks(Client client)
        {
            // Subscribes on the singleton project's client rather than on the client argument.
            Singleton<Project>.Instance.Client.CommandModeChanged += ProjectCommandModeHandler.OnCommandModeChanged;
        }

        #endregion
    }
}
