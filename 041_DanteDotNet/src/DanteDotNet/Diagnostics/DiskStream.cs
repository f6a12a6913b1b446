/*
 * Groups subscription commands, among them SUBscribe, UNSUBscribe, PrintGlobal and PrintDevice,
 * under a SUBscriptions command level. The level is built once in the constructor, and Cmd returns
 * that same instance on every read.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

    internal sealed class DiskStream : ConMon.Command
    {
        #region Instance values

        readonly CmdLevel rootOptions;

        #endregion

        internal DiskStream()
        {
            rootOptions = new CmdLevel(@"SUBscriptions", @"Commands that configure subscriptions");
            rootOptions.AddCmd(new DialogList().Cmd);
            rootOptions.AddCmd(new RegistryFactory().Cmd);
            rootOptions.AddCmd(new TreeNodeManager().Cmd);
            rootOptions.AddCmd(new ToolbarContext().Cmd);
            rootOptions.AddCmd(new NetworkResolver().Cmd);
            rootOptions.AddCmd(new ContextStream().Cmd);
        }

        public override CmdBase Cmd => rootOptions;
    }
}
