using System;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Data structure specific to the DynamicEQ algorithm.
    /// </summary>
    internal class PluginScope
    {
        #region Fields

        private int type;

        private float w0;
        private float q;
        private float gainRangeDb;
        private float staticGainDb;

        private float threshold;

        private float slope;
        private float attack;

        private float release;

        private DynamicEqTriggerMode triggerMode;
        #endregion

        /// <summary>
        /// Create DynamicEQ structure.
        /// </summary>
        public PluginScope()
        {
            // Construction uses the same defaults as a later re-initialisation.
            ConnectPane();
        }

        /// <summary>
        /// Initialise DSP core state.
        /// </summary>
        public void ConnectPane()
        {
            Type = 0;

            // W0 and Q start at 1, not 0. With zero gain range and zero static gain, the defaults
            // give a filter with no gain change.
            W0 = 1;
            Q = 1;

            GainRangeDb = 0;
            StaticGainDb = 0;

            // Threshold and slope of 1 are neutral starting values for the gain reduction stage.
            Threshold = 1;
            Slope = 1;

            // Attack and release are given as ratios of seconds, not in milliseconds. Release
            // starts a hundred times smaller than attack.
            Attack = 0.01f;
            Release = 0.0001f;

            // The default trigger mode is the external side chain.
            TriggerMode = DynamicEqTriggerMode.SideChainExternal;
        }

        #region Public Properties

        /// <summary>
        /// Biquad type - one of BiquadCoefficients2.Type.
        /// </summary>
        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Normalised filter angular cut-off frequency.
        /// </summary>
        public float W0
        {
            get { return w0; }
            set { w0 = value; }
        }

        /// <summary>
        /// Filter Q.
        /// </summary>
        public float Q
        {
            get { return q; }
            set { q = value; }
        }

        /// <summary>
        /// Gain range of peaking filter above and below zero dB.
        /// </summary>
        public float GainRangeDb
        {
            get { return gainRangeDb; }
            set { gainRangeDb = value; }
        }

        /// <summary>
        /// Overall static gain applied to peaking filter.
        /// </summary>
        public float StaticGainDb
        {
            get { return staticGainDb; }
            set { staticGainDb = value; }
        }

        /// <summary>
        /// Threshold above which compressor/limiter applies some gain reduction.
        /// </summary>
        public float Threshold
        {
            get { return threshold; }
            set { threshold = value; }
        }

        /// <summary>
        /// Slope of gain reduction.
        /// </summary>
        public float Slope
        {
            get { return slope; }
            set { slope = value; }
        }

        /// <summary>
        /// Energy RMS averaging filter attack time in ratio of seconds.
        /// </summary>
        public float Attack
        {
            get { return attack; }
            set { attack = value; }
        }

        /// <summary>
        /// Energy RMS averaging filter release time in ratio of seconds.
        /// </summary>
        public float Release
        {
            get { return release; }
            set { release = value; }
        }

        /// <summary>
        /// Triggering mode, external, internal or not applied.
        /// </summary>
        public DynamicEqTriggerMode TriggerMode
        {
            get { return triggerMode; }
            set { triggerMode = value; }
        }
        #endregion
    }
}
