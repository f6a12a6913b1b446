namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;

    /// <summary>Displays statistics for all device requests.</summary>
    internal sealed class StatsCommand : Command
    {
        /// <summary>
        /// Gets the definition of the command itself.
        /// </summary>
        public override Cmd Cmd
        {
            get { return new Cmd("STats", "routing request stats", this.ShowStats, CommonDiagnostics.MandatoryDeviceNameArg); }
        }

        private void ShowStats(UserArgumentValues args)
        {
            // Does nothing when no device is found for the argument.
            this.GetExistingDeviceFromArg(args)?.Stats();
        }
    }
}
