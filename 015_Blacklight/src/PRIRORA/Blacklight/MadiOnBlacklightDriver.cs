using System;
using System.Linq;

using Blacklight;

using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// MADI card power and port driver to be fitted as a chid device to a
    /// Blacklight PrimaryBlacklightPortDriver.
    /// </summary>
    public class MadiOnBlacklightDriver : MadiPortRangeDriver
    {
        /// <summary>
        /// Instantiate a new instance of MadiOnBlacklightDriver.
        /// </summary>
        /// <param name="indexInParentContainer">Position returned by the container to which the driver has been added.</param>
        /// <param name="networkType">Network type of the MADI connector that is being driven.</param>
        /// <param name="blacklightPortDriver">MADI On BL will be fitted to this port driver.</param>
        internal MadiOnBlacklightDriver(int indexInParentContainer, BlacklightPortNetDomains networkType, 
            PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(indexInParentContainer,
                MadiPortDriverFactory.CreatePrimaryMadiPortDrivers(networkType, blacklightPortDriver.DspCoreRedundancyRank),
                MadiPortDriverFactory.CreateSecondaryMadiPortDrivers(networkType, blacklightPortDriver.DspCoreRedundancyRank),
                blacklightPortDriver.DspCoreRedundancyRank)
        {
            BlacklightPort = blacklightPortDriver;

            // Set after the base constructor runs, replacing any value the base assigns.
            Regularity = AssignerRegularity.PerBlacklightCard;
        }

        /// <summary>
        /// Gets the Blacklight port driver to which this driver is fitted.
        /// </summary>
        public PrimaryBlacklightPortDriver BlacklightPort { get; private set; }

        /// <summary>
        /// Gets the SeverityTraceSource for this trace source.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            // Traces go to the parent Blacklight port's source, so MADI messages appear alongside
            // the port's own.
            get { return BlacklightPort.Trace; }
        }

        /// <summary>
        /// Gets the short classification which summarizes what this driver is responsible for.
        /// </summary>
        public sealed override string ShortClassification
        {
            get { return "BLII"; }
        }

        /// <summary>
        /// Takes the I/O of this driver's MADI ports off the network (the opposite of its
        /// registration); a port's redundancy change registers it again.
        /// </summary>
        public void MakeIoUnavailable()
        {
            foreach (var madiPort in PrimaryMadiPortDrivers.OfType<MainDspCorePrimaryMadiPortDriver>()) {
                madiPort.MadiPortNetDomains.UnregisterIODomains();
            }
        }

        /// <summary>
        /// Check whether a given port should be fitted as a child driver of this driver.
        /// </summary>
        /// <param name="madiPortDriver">Port under test.</param>
        /// <returns>True if the port passed in should be fitted as a child of this driver.</returns>
        /// <remarks>
        /// Override from MadiPortRangeDriver.
        /// </remarks>
        protected override bool MadiPortShouldBeFitted(MadiPortDriver madiPortDriver)
        {
            // Null is rejected before the base check sees it.
            if (madiPortDriver == null) {
                throw new ArgumentNullException("madiPortDriver");
            }

            // The base rules must pass first; this override can only exclude further ports.
            if (!base.MadiPortShouldBeFitted(madiPortDriver)) {
                return false;
            }

            // A detected Bridge in live-to-broadcast compatibility mode fits only even IndexOnHost
            // ports, e.g. 0, 2, 4; odd ones stay unfitted.
            if (BlacklightPort.DetectedDeviceType == BlacklightDeviceType.BlacklightBridge && 
                BlacklightPort.IsInLiveToBroadcastCompatibilityMode && 
                madiPortDriver.IndexOnHost % 2 != 0) {

                return false;
            }

            return true;
        }
    }
}
