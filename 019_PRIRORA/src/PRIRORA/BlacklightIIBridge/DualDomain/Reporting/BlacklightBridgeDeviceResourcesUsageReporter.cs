using PRIRORA.Blacklight;
using PRIRORA.DanteRouting.AutoAdjustment;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BlacklightIIBridge.DualDomain.Reporting
{
    /// <summary>
    /// Reports resource usage for one port, with a fixed maximum bandwidth of 256. The Usage setter
    /// is gated: a value is stored only when a port driver has been supplied and its configured
    /// mode is bridge mode; otherwise None is stored. The driver arrives through UpdateUsage. That
    /// method accepts only a driver whose index maps to this port's regular, then asks the base to
    /// refresh reported usage, so later writes to Usage pass through the gate.
    /// </summary>
    public sealed class BlacklightBridgeDeviceResourcesUsageReporter : DeviceResourcesUsageReporter
    {
        /// <summary>
        /// Null until a matching UpdateUsage call; while it is null, every write to Usage becomes
        /// None.
        /// </summary>
        private PrimaryBlacklightPortDriver portDriver;
        private readonly int portNumber;

        public BlacklightBridgeDeviceResourcesUsageReporter(DeviceDualDomainRoutesReporter deviceDualDomainRoutesReporter, DanteRoutesReinitialiser danteRoutesReinitialiser, int portNumber)
            : base(deviceDualDomainRoutesReporter, danteRoutesReinitialiser)
        {
            this.portNumber = portNumber;
        }

        public int PortNumber
        {
            get
            {
                return portNumber;
            }
        }

        public override uint MaximumBandwidth
        {
            get
            {
                return 256;
            }
        }

        public override PRIRORA.DualDomainRouting.Reporting.ResourcesUsage Usage
        {
            get
            {
                return base.Usage;
            }

            protected set
            {
                if (portDriver != null && BlacklightPortModeExtensiosns.IsBridgeMode(portDriver.ConfiguredBlacklightPortMode.BlacklightPortMode))
                {
                    base.Usage = value;
                }
                else
                {
                    base.Usage = ResourcesUsage.None;
                }
            }
        }

        public void UpdateUsage(PrimaryBlacklightPortDriver portDriver)
        {
            // The driver's index is converted to a regular before comparison; a driver for another
            // port is ignored, so the same driver can be offered to every reporter.
            if (AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, portDriver.IndexInRange) == PortNumber)
            {
                // Stored before the refresh so the Usage gate checks the new driver's mode.
                this.portDriver = portDriver;
                RefreshReportedUsageOfResources();
            }
        }
    }
}
