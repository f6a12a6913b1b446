/*
 * Reports LDE dual-domain resource usage and is exported both as itself and as
 * IReportsLdeDualDomainResourcesUsage. Its bandwidth limit depends on the console sample rate. It
 * keeps a copy of that rate, taken at construction and replaced on each SampleRateChanged event.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;
using PRIRORA.DanteRouting.AutoAdjustment;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Reporting
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IReportsLdeDualDomainResourcesUsage))]
    public sealed class LdeDeviceResourcesUsageReporter :
        DeviceResourcesUsageReporter, IReportsLdeDualDomainResourcesUsage
    {
        private SampleRate sampleRate;

        [ImportingConstructor]
        public LdeDeviceResourcesUsageReporter(
            LdeDeviceDualDomainRoutesReporter deviceDualDomainRoutesReporter,
            DanteRoutesReinitialiser danteRoutesReinitialiser)
            : base(deviceDualDomainRoutesReporter, danteRoutesReinitialiser)
        {
            // Subscribing before reading the current rate means a change that arrives in between
            // still reaches the field.
            ConsoleSampleRateStatus.Instance.SampleRateChanged += SetSampleRate;
            if (ConsoleSampleRateStatus.Instance.SampleRate != null)
            {
                sampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            }
            else
            {
                // With no rate known yet, the assert fires and sampleRate keeps its default value
                // until the first SampleRateChanged event.
                PriroraAssert.Assert(false);
            }
        }

        private void SetSampleRate(object sender, SampleRateEventArgs e)
        {
            PriroraAssert.Assert(e != null);
            sampleRate = e.SampleRate;
        }

        public override uint MaximumBandwidth
        {
            get
            {
                // 48 kHz allows 64 and 96 kHz allows 32, so doubling the rate halves the limit.
                // Any other rate gives 0.
                switch (sampleRate)
                {
                    case SampleRate.Rate48000:
                        return 64;
                    case SampleRate.Rate96000:
                        return 32;
                    default:
                        return 0;
                }
            }
        }
    }
}
