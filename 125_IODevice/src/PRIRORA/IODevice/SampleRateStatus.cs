/*
 * Tracks an optional sample rate that only this class and its derived classes can set. A real
 * change raises SampleRateChanging while the old value is still stored. The field is then updated
 * and SampleRateChanged is raised. Setting a value equal to the current one raises nothing.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice
{
    public class SampleRateStatus
    {
        private SampleRate? sampleRate;

        public SampleRate? SampleRate
        {
            get => sampleRate;
            protected set
            {
                // Equal values, including null to null, return here without raising either event.
                if (sampleRate == value)
                {
                    return;
                }

                OnSampleRateChanging(new SampleRateEventArgs(value.Value));

                sampleRate = value;

                // Raised after the assignment, so handlers that read the property see the new
                // rate.
                OnSampleRateChanged(new SampleRateEventArgs(sampleRate.Value));
            }
        }

        public event EventHandler<SampleRateEventArgs> SampleRateChanging;

        private void OnSampleRateChanging(SampleRateEventArgs args)
        {
            var handler = SampleRateChanging;
            handler?.Invoke(this, args);
        }

        public event EventHandler<SampleRateEventArgs> SampleRateChanged;

        private void OnSampleRateChanged(SampleRateEventArgs args)
        {
            var handler = SampleRateChanged;
            handler?.Invoke(this, args);
        }
    }
}
