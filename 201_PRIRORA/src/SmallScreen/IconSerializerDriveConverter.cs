/*
 * Sets up the small-screen client running outside the server app. Its load order has only the
 * "Misc" entry, and its late-init step routes the project client's command-mode changes to
 * ProjectCommandModeHandler.
 */
using System;
using System.Collections.Generic;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace SmallScreen
{
    class ScreenConfigurationClientInit:ClientInit
    {
        public ScreenConfigurationClientInit():base(ComponentType.SmallScreen, ClientLocation.OutsideServerApp)
        {        
        }

        public override List<String> LoadOrderList
        {
            get
            {
                // A new list is built on every read, so changes a caller makes to it are not kept.
                return new ()
                {
                    "Misc"
                };
            }
        }
        public override void DoLateInitTasks(Client client)
        {
            // Runs at the late-init stage, when the project singleton's client is used to
            // subscribe.
            Singleton<Project>.Instance.Client.CommandModeChanged += ProjectCommandModeHandler.OnCommandModeChanged;
        }
    }
}
