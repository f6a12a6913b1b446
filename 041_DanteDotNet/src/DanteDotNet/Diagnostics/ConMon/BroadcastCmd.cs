namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System.ComponentModel.Composition;

    using SolteRen.ConMon;

    using PRIRORA.CmdInterp;

    /// <summary>
    /// The broadcast.
    /// </summary>
    [Export(typeof(SendDiags.FileList))]
    internal class BroadcastCmd : SendCmd
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastCmd"/> class.
        /// </summary>
        public BroadcastCmd()
        {
        }

        /// <summary>
        /// Gets the cmd.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "BROADcast",
                    "Send a broadcast message using PRIRORA vendor ID, optionally with data.",
                    this.SendBroadcast,
                    OptionalDataArgument);
            }
        }

        /// <summary>
        /// The send broadcast.
        /// </summary>
        /// <param name="args">
        /// The user arguments.
        /// </param>
        private void SendBroadcast(UserArgumentValues args)
        {
            // The data is optional, so the payload may be whatever ExtractOptionalData returns
            // when none is given.
            this.SendMessage(ChannelType.Broadcast, ExtractOptionalData(args));
        }
    }
}
