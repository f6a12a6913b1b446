/*
 * Builds the SUBscriptions command level that gathers six subscription commands under one name.
 * The level is built once in the constructor, and Cmd returns that same instance on every call.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class NetworkSerializerEditorSerializer : Command
    {
        private readonly CmdLevel commands;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSerializerEditorSerializer"/> class.
        /// </summary>
        internal NetworkSerializerEditorSerializer()
            : base()
        {
            // Each child object is created only to read its Cmd, and the children are added in
            // this order.
            commands = new CmdLevel("SUBscriptions", "Commands that configure subscriptions");
            commands.AddCmd(new AssistantSiteEditorSerializer().Cmd);
            commands.AddCmd(new AddinScopeEditorSerializer().Cmd);
            commands.AddCmd(new ConnectionListEditorSerializer().Cmd);
            commands.AddCmd(new TreeNodeStreamEditorSerializer().Cmd);
            commands.AddCmd(new OptionsDictionaryEditorSerializer().Cmd);
            commands.AddCmd(new ToolboxTokenEditorSerializer().Cmd);
        }

        /// <summary>
        /// Gets the commands to manage this command.
        /// </summary>
        public override CmdBase Cmd => commands;
    }
}
