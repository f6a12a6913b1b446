/*
 * Hooks ProjectCommandModeHandler.OnCommandModeChanged to the project client's CommandModeChanged
 * event during late initialisation, with a front-panel host setup and one load-order entry.
 */
using PRIRORA.ProjectLib;
using PRIRORA.GUIUtils.Extensions;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.NetworkTypes;

namespace OverviewScreen
{
    internal class ClientCollectionSymbolSite : ClientInit
    {
        public ClientCollectionSymbolSite() : base(ComponentType.FrontPanel, ClientLocation.Host) { }

        public override List<string> LoadOrderList => new List<string> { "Misc" };

        public override void DoLateInitTasks(Client client)
        {
            // Subscribes through the Project singleton's client, not the client argument passed
            // in.
            Singleton<Project>.Instance.Client.CommandModeChanged += ProjectCommandModeHandler.OnCommandModeChanged;
        }
    }
}
