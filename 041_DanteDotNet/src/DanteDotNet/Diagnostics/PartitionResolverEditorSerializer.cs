using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Groups the commands for receiving monitoring messages under the RXMONitoring level.
    /// </summary>
    internal class PartitionResolverEditorSerializer : Command
    {
        private readonly CmdLevel commands;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionResolverEditorSerializer"/> class.
        /// </summary>
        internal PartitionResolverEditorSerializer()
            : base()
        {
            // Child commands are built once here, when this group is constructed.
            commands = new CmdLevel("RXMONitoring", "Commands that configure the reception of monitoring messages.");
            commands.AddCmd(new MemoryInvokerEditorSerializer().Cmd);
            commands.AddCmd(new ComponentDictionaryEditorSerializer().Cmd);
        }

        /// <summary>
        /// Gets the command to manage the command.
        /// </summary>
        public override CmdBase Cmd => commands;
    }
}
