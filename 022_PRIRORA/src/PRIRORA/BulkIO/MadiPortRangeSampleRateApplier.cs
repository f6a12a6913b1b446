/*
 * Keeps every MADI port of one range at the sample rate held in SortReference. The ports are
 * copied once at construction, and the rate is written to all of them immediately and again each
 * time timerInstance fires.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO
{
    public class MadiPortRangeSampleRateApplier
    {
        private readonly AspectEventArgsServerLayout sampleRateStatus;
        private readonly MadiPortDriver[] madiPorts;

        public MadiPortRangeSampleRateApplier(AspectEventArgsServerLayout sampleRateStatus, MadiPortRangeDriver madiPortRange)
        {
            this.sampleRateStatus = sampleRateStatus;
            // ToArray takes a snapshot, so ports added to the range later are never updated.
            this.madiPorts = madiPortRange.MadiPorts.ToArray();

            // The handler is attached before the first apply, so a change that arrives during
            // construction is still applied.
            this.sampleRateStatus.timerInstance += this.OnSampleRateChanged;
            this.ApplySampleRate();
        }

        private void OnSampleRateChanged(object sender, FunctionStreamServerLayout e)
        {
            this.ApplySampleRate();
        }

        private void ApplySampleRate()
        {
            SampleRate sampleRate = this.sampleRateStatus.SortReference;
            foreach (MadiPortDriver madiPort in this.madiPorts)
                madiPort.SampleRate = sampleRate;
        }
    }
}
