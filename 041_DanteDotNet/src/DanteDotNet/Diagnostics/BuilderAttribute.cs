/*
 * Defines the STATus command, which hands ChannelType.Status and any optional user data to the
 * inherited BatchBuildCommand to send.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.CmdInterp;
    using SolteRen.ConMon;

    internal class BuilderAttribute : RegistryInfo
    {
        public override CmdBase Cmd => new Cmd("STATus", "Send a multicast status message using JalveVik ID, optionally with data.", ExtractDialog, OptionalDataArgument);

        private void ExtractDialog(UserArgumentValues outputCollection)
        {
            BatchBuildCommand(ChannelType.Status, ExtractOptionalData(outputCollection));
        }
    }
}
