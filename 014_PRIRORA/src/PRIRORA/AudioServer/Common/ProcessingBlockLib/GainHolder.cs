/*
 * Holds a gain value and raises GainChanged when SetGain changes it.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    public class GainHolder : IGainReporter
    {
        private double gain;
        private EventHandler gainChanged;
        /// <summary>
        /// Forces the first SetGain to raise the event even when it matches the starting 0.0. For
        /// example, SetGain(0) on a new holder fires, and a second SetGain(0) does not.
        /// </summary>
        private bool firstSet = true;
        public GainHolder()
        {
        }

        public double Gain
        {
            get { return gain; }
            private set { gain = value; }
        }

        public event EventHandler GainChanged
        {
            add { gainChanged += value; }
            remove { gainChanged -= value; }
        }

        private void OnGainChanged()
        {
            gainChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetGain(double gain)
        {
            // Exact double comparison, so any differing value fires the event.
            if (gain != Gain || firstSet)
            {
                Gain = gain;
                firstSet = false;
                OnGainChanged();
            }
        }
    }
}
