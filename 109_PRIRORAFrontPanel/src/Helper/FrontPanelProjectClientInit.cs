/*
 * Sets up the front panel's project client as a component that runs outside the server
 * application. It also fixes the order in which named project items load, and it subscribes to
 * command-mode changes once late initialisation runs.
 */
using System.Collections.Generic;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Helper
{
    class FrontPanelProjectClientInit : ClientInit
    {
        public FrontPanelProjectClientInit()
            : base(ComponentType.FrontPanel, ClientLocation.OutsideServerApp)
        { }

        public override List<string> LoadOrderList
        {
            get
            {
                // A new list is built on every get, and each name has to match the name a project
                // item reports, as "FocusLockMode" does.
                return new List<string>
                {
                    "Misc",
                    "Layers",
                    "MasterSelectedPath",
                    "MasterFaderPath",
                    "FocusFaderPath",
                    "MonitorMode",
                    "FocusLockMode",
                    "TileSoftKeyFunctionGroups"
                };
            }
        }

        public override void DoLateInitTasks(Client client)
        {
            // Subscribes the shared handler on the Project singleton's client, not on the client
            // passed in.
            Singleton<Project>.Instance.Client.CommandModeChanged += ProjectCommandModeHandler.OnCommandModeChanged;
        }
    }
}
