/*
 * Holds one parameter set as plain read/write properties with no range checks: Type, W0, Q, gain
 * range and static gain in dB, threshold, slope, attack, release, and a DynamicEqTriggerMode.
 * PublishPartition restores the defaults, and the constructor calls it, so a new instance starts
 * in the reset state.
 */
using System;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    class GroupHelper
    {
        /// <summary>
        /// Any int is stored unchanged; 0 is the reset value.
        /// </summary>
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

        public GroupHelper()
        {
            PublishPartition();
        }
        /// <summary>
        /// Resets through the property setters, so any check added to a setter also applies here.
        /// Defaults: Type 0, W0 1, Q 1, both gains 0 dB, Threshold 1, Slope 1, Attack 0.01, Release
        /// 0.0001, TriggerMode Auto.
        /// </summary>
        public void PublishPartition()
        {
            Type = 0;
            W0 = 1.0f;
            Q = 1.0f;
            GainRangeDb = 0.0f;
            StaticGainDb = 0.0f;
            Threshold = 1.0f;
            Slope = 1.0f;
            Attack = 0.01f;
            // Release resets to one hundredth of Attack's reset value.
            Release = 0.0001f;
            TriggerMode = DynamicEqTriggerMode.Auto;
        }

        public int Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        /// <summary>
        /// The setters accept any float, including negative values and NaN; nothing here checks
        /// that W0, Q, Threshold, Slope, Attack or Release stay positive.
        /// </summary>
        public float W0
        {
            get
            {
                return w0;
            }
            set
            {
                w0 = value;
            }
        }
        public float Q
        {
            get
            {
                return q;
            }
            set
            {
                q = value;
            }
        }
        public float GainRangeDb
        {
            get
            {
                return gainRangeDb;
            }
            set
            {
                gainRangeDb = value;
            }
        }
        public float StaticGainDb
        {
            get
            {
                return staticGainDb;
            }
            set
            {
                staticGainDb = value;
            }
        }
        public float Threshold
        {
            get
            {
                return threshold;
            }
            set
            {
                threshold = value;
            }
        }
        public float Slope
        {
            get
            {
                return slope;
            }
            set
            {
                slope = value;
            }
        }
        public float Attack
        {
            get
            {
                return attack;
            }
            set
            {
                attack = value;
            }
        }
        public float Release
        {
            get
            {
                return release;
            }
            set
            {
                release = value;
            }
        }
        public DynamicEqTriggerMode TriggerMode
        {
            get
            {
                return triggerMode;
            }
            set
            {
                triggerMode = value;
            }
        }
    }
}
