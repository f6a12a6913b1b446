using SolteRen.ConMon;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// STATus command: sends a multicast monitoring message on the Status channel.
    /// </summary>
    internal class StoreDictionaryEditorSerializer : ConditionProviderEditorSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StoreDictionaryEditorSerializer"/> class.
        /// </summary>
        public StoreDictionaryEditorSerializer()
            : base()
        { }

        /// <summary>
        /// Gets the command to manage the command.
        /// </summary>
        public override CmdBase Cmd => new Cmd("STATus", "Send a multicast status message using PRIRORA vendor ID, optionally with data.", SendStatus, OptionalDataArgument);

        /// <summary>
        /// Data is optional and passed through unchanged, as in BROADcast.
        /// </summary>
        private void SendStatus(UserArgumentValues args) => SendMonitoringMessage(ChannelType.Status, ExtractOptionalData(args));
    }
}
