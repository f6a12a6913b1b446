namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// The send diags.
    /// </summary>
    [Export(typeof(Command))]
    internal class SendDiags : DispatchCmd<SendDiags.FileList>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SendDiags"/> class.
        /// </summary>
        public SendDiags()
        {
        }

        /// <summary>
        /// Gets the diag cmd level.
        /// </summary>
        public override CmdLevel DetachComponent
        {
            get
            {
                // A new level is created on each read, and DispatchCmd adds every imported
                // FileList command to it.
                return new CmdLevel("SEND", "Commands that send ConMon messages.");
            }
        }

        /// <summary>
        /// The cmd.
        /// </summary>
        public abstract class FileList : Command
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="FileList"/> class.
            /// </summary>
            protected FileList()
            {
            }
        }
    }
}
