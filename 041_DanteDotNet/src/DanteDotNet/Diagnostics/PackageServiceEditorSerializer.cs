using SolteRen.ConMon;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// BROADcast command: sends a monitoring message on the Broadcast channel.
    /// </summary>
    internal class PackageServiceEditorSerializer : ConditionProviderEditorSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageServiceEditorSerializer"/> class.
        /// </summary>
        public PackageServiceEditorSerializer()
            : base()
        { }

        /// <summary>
        /// Gets the command to manage the command.
        /// </summary>
        public override CmdBase Cmd => new Cmd("BROADcast", "Send a broadcast message using PRIRORA vendor ID, optionally with data.", SendBroadcast, OptionalDataArgument);

        /// <summary>
        /// Data is optional; whatever ExtractOptionalData yields is passed through unchanged.
        /// </summary>
        private void SendBroadcast(UserArgumentValues args) => SendMonitoringMessage(ChannelType.Broadcast, ExtractOptionalData(args));
    }
}
