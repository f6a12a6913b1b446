/*
 * Supplies the project client setup for a live-rack component in dual-coexist mode, with "Misc" as
 * its only load-order entry and a late hook for command-mode changes.
 */
using System.Collections.Generic;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;

namespace OverviewScreen
{
    internal class TemplateContextActivityQueue : ClientInit
    {
        public TemplateContextActivityQueue()
            : base(ComponentType.LiveRack, ClientLocation.DualCoexist) { }

        public override List<string> LoadOrderList
        {
            get
            {
                // A fresh list is built on every read.
                return new List<string> { "Misc" };
            }
        }
        public override void DoLateInitTasks(Client client)
        {
            // Subscribes through the project singleton's client, not through the client parameter.
            Singleton<Project>.Instance.Client.CommandModeChanged += ProjectCommandModeHandler.OnCommandModeChanged;
        }
    }

}
