using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Groups the message-sending commands under the SEND level.
    /// </summary>
    internal class PartitionConverterEditorSerializer : Command
    {
        private readonly CmdLevel commands;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionConverterEditorSerializer"/> class.
        /// </summary>
        internal PartitionConverterEditorSerializer()
            : base()
        {
            // AddCmd order is the order these commands are registered in this level.
            commands = new CmdLevel("SEND", "Commands that send ConMon messages.");
            commands.AddCmd(new PackageServiceEditorSerializer().Cmd);
            commands.AddCmd(new DatabaseDesignerEditorSerializer().Cmd);
            commands.AddCmd(new NetworkLoaderEditorSerializer().Cmd);
            commands.AddCmd(new StoreDictionaryEditorSerializer().Cmd);
        }

        /// <summary>
        /// Gets the command to manage the command.
        /// </summary>
        public override CmdBase Cmd => commands;
    }
}
