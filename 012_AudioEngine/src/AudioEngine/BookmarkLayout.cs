/*
 * Publishes the version row for one external 051 card slot, identified by the card index and a
 * port index mapped through AssignerRegularityHelper; it sends either a one-row version list or an
 * empty list, and ignores all incoming values.
 */
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal sealed class BookmarkLayout : AssignerFunction
    {
        public BookmarkLayout(DeploymentScope deploymentScope)
            : base(
                  "External051CardVersionData",
                  AssignerRegularity.External051,
                  AssignerRegularityHelper.ToRegular(AssignerRegularity.External051, deploymentScope.BlacklightPortIndex),
                  (int)deploymentScope.CardIndex,
                  DisplayAs.Version,
                  null,
                  InputValidity.Ignore,
                  OutputValidity.UnitOutput1)
        {
        }

        /// <summary>
        /// With current version 0 the shared method sends an empty list, clearing the row; the
        /// status text is not sent.
        /// </summary>
        public void RebuildPackageAndDisconnectNetwork()
        {
            this.ConnectStubAndDisconnectNetwork("", 0, 0, "Error: No current version", false);
        }

        public void ConnectStubAndDisconnectNetwork(string name, uint currentVersion, uint requiredVersion, string status, bool updateRequired)
        {
            string required = requiredVersion.ToString(CultureInfo.InvariantCulture);
            // A required version of 0 shows as a blank column rather than "0".
            if (requiredVersion == 0)
                required = "";

            VersionListValueEventArgs parameters;
            string current = currentVersion.ToString(CultureInfo.InvariantCulture);
            // Example: current 0 gives an empty list; current 5 with required 0 gives a row
            // showing "5" and a blank required column.
            if (currentVersion > 0)
                parameters = new VersionListValueEventArgs(
                    new[]
                    {
                        new VersionData(name, current, required, status, updateRequired, 0, 0, 0)
                    });
            else
                parameters = new VersionListValueEventArgs();

            this.SendToDisplays(parameters);
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
