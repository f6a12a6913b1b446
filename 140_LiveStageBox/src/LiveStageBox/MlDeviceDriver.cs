using PRIRORA.IODevice;
using PRIRORA.LiveStageBox;
using PRIRORA.RouterCard;
using PRIRORA.SolraLor.Domains;

namespace LiveStageBox
{
    /// <summary>
    /// Base of the ML stage boxes (ML 32.32, ML I.32, ML O.32): a stage box whose audio comes from the
    /// analogue I/O cards that its router card hosts. Written from its callers, the three ML drivers.
    /// </summary>
    internal abstract class MlDeviceDriver : StageBoxDeviceDriver
    {
        protected MlDeviceDriver(IHostsDevices host, ushort indexOnHost, Configuration configuration)
            : base(host, indexOnHost, configuration)
        {
        }

        /// <summary>
        /// The router card, which hosts the box's I/O cards and their ADC and DAC settings.
        /// </summary>
        protected Card041 IOCards
        {
            get { return RouterCard041; }
        }

        /// <summary>
        /// Builds the sub host that the I/O cards' audio is registered on; the drivers create their
        /// bulk collection on it next.
        /// </summary>
        protected void BuildAndRegisterCardIO(Host netHost)
        {
            BuildBulkIOSubHost(netHost);
        }
    }
}
