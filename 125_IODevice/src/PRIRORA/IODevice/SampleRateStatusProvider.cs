/*
 * Exposes a SampleRateStatus as a non-nullable sample rate source with a diagnostic name. It
 * subscribes in the constructor and re-raises each change of the wrapped status with itself as
 * sender.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice
{
    public sealed class SampleRateStatusProvider : IHasSampleRate, IDiagnosticComponent
    {
        private readonly string title;
        private readonly SampleRateStatus sampleRateStatus;

        public SampleRateStatusProvider(SampleRateStatus sampleRateStatus, string title)
        {
            this.title = title;

            this.sampleRateStatus = sampleRateStatus;
            this.sampleRateStatus.SampleRateChanged += HandleSampleRateChanged;
        }

        /// <summary>
        /// A rate that has not been set yet reads as 0 instead of null.
        /// </summary>
        public SampleRate SampleRate => sampleRateStatus.SampleRate ?? 0;
        public event EventHandler<SampleRateEventArgs> SampleRateChanged;

        private void OnSampleRateChanged(SampleRateEventArgs args)
        {
            var handler = SampleRateChanged;
            handler?.Invoke(this, args);
        }

        /// <summary>
        /// Forwards the original args unchanged, so listeners get the same SampleRate object the
        /// status raised.
        /// </summary>
        private void HandleSampleRateChanged(object sender, SampleRateEventArgs args)
        {
            OnSampleRateChanged(args);
        }

        /// <summary>
        /// SystemName and UserFriendlyName both return the title given to the constructor.
        /// </summary>
        public string SystemName => title;

        public string UserFriendlyName => title;
    }
}
