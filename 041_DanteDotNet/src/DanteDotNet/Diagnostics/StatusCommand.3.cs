/*
 * Multicasts a status message, optionally carrying user data, on the Status channel. All sending
 * is handed to MonitoringMessageCommand.SendMonitoringMessage.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;
using SolteRen;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The export type is NetworkService, which places this command in the SEND level.
    /// </summary>
    [Export(typeof(PaneStack.NetworkService))]
    class StatusCommand : MonitoringMessageCommand
    {
        public StatusCommand()
        { }

        #region ICommand
        public override CmdBase Cmd
        {
            get
            {
                CmdBase ret = new Cmd("STATus", "Send a multicast status message using PRIRORA vendor ID, optionally with data.",
                                      SendStatusMessage,
                                      Command.OptionalDataArgument);
                return ret;
            }
        }
        #endregion

        private void SendStatusMessage(UserArgumentValues args)
        {
            // Without data, ExtractOptionalData's result is passed on unchanged as the payload.
            SendMonitoringMessage(ChannelType.Status, Command.ExtractOptionalData(args));
        }
    }
}
