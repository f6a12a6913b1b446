using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.IODevice;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Utility class that watches for sample rate changes and sets the Gateway I/O modules' sample rate accordingly.
    /// </summary>
    public class PortRangeSampleRateApplier
    {
        /// <summary>
        /// Sample rate status to watch.
        /// </summary>
        SampleRateStatus container;
        /// <summary>
        /// Ports of the card to apply the sample rate to.
        /// </summary>
        BulkIOPort[] ports;
        /// <summary>
        /// The ports are copied once here, so ports added to the card later never receive rate
        /// changes.
        /// </summary>
        public PortRangeSampleRateApplier(SampleRateStatus sampleRateStatus, BulkIOCard card)
        {
            container = sampleRateStatus;
            ports = card.Ports.ToArray();
			// The current rate is applied immediately after subscribing, so ports are set even if
			// the rate never changes afterwards.
			container.SampleRateChanged+=OnSampleRateChanged;ApplySampleRate();
        }
        private void OnSampleRateChanged(object sender, SampleRateEventArgs sampleRate)
        {
            ApplySampleRate();
        }
        private void ApplySampleRate()
        {
            var sampleRate = container.SampleRate;
			foreach(var port in ports){port.SampleRate=sampleRate;}
        }
    }
}
