namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using SolteRen.ConMon;

    internal class QueueAttribute : RegistryInfo
    {
        public override CmdBase Cmd => new Cmd("BROADcast", "Send a broadcast message using JalveVik ID, optionally with data.", CleanDatabase, OptionalDataArgument);

        private void CleanDatabase(UserArgumentValues outputCollection)
        {
            // The data argument is optional, so a broadcast may have no payload.
            BatchBuildCommand(ChannelType.Broadcast, ExtractOptionalData(outputCollection));
        }
    }
}
