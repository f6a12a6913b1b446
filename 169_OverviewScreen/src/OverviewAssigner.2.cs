/*
 * Builds the assigner used by the overview screen as a ConnectedAssigner for the front panel at
 * the overview screen location. The dictionary sizes come from AssignerDictionarySizeManager's
 * fetch methods, and client information is given for the console master and the cable table
 * server. Once the base is constructed, the class creates its size manager, sets a status-bar
 * message display as the default, and sends every assigner status message to the status bar. It
 * also reports the dictionary sizes through IReportsAssignerDictionarySizes by handing back the
 * base getters' values.
 */
using System;
using PRIRORA.AssignerNetworked;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
    public class OverviewAssigner : ConnectedAssigner,
                                       IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        /// <summary>
        /// The base gets a pseudo-mode latency manager only when the process is on a console or
        /// only pretending to be one; otherwise it gets null.
        /// </summary>
        public OverviewAssigner()
            : base(ServerLocation.OverviewScreen, ComponentType.FrontPanel, 
                   Singleton<HostNetworkInfo>.Instance,
                   AssignerDictionarySizeManager.
                       FetchControlDictionarySizeFromIniFile(),
                   AssignerDictionarySizeManager.
                       FetchFunctionDictionarySizeFromIniFile(),
                   ProcessUtil.IsOnAConsole ||
                   ProcessUtil.PretendOnAConsole
                       ? new
                         AssignerLatencyManager(AssignerLatencyMode.Pseudo)
                       : null,
                   true, false, true,
                   new[]
                       {
                           new ClientCreationInfo
                               {
                                   ServerLocation =
                                       ServerLocation.Console,
                                   ServerNetworkComponentType =
                                       NetworkComponentType.
                                       ConsoleMaster
                               },
                           new ClientCreationInfo
                               {
                                   ServerLocation =
                                       ServerLocation.CableTable,
                                   ServerNetworkComponentType =
                                       NetworkComponentType.
                                       CableTableServer
                               }
                       })
        {
            // The size manager is handed this instance, which can only be done here in the body,
            // after the base constructor has finished.
            dictionarySizeManager = new AssignerDictionarySizeManager(this);
            AssignerControl.SetDefaultDefaultMessageDisplay(
                new StatusBarMessageDisplay());
            // The static handler ignores the sender and passes each event's arguments to
            // StatusBar.SendMessage unchanged.
            AssignerStatusEvent += OnAssignerStatus;
        }

        private static void OnAssignerStatus(object sender,
                                                  MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        /// <summary>
        /// Both explicit interface members return whatever the inherited getters return, so callers
        /// using the interface see the same sizes as the assigner itself.
        /// </summary>
        int IReportsAssignerDictionarySizes.GetControlDictionarySize()
        {
            return GetControlDictionarySize();
        }

        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize()
        {
            return GetFunctionDictionarySize();
        }
    }
}
