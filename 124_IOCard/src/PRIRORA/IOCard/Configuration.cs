/*
 * Describes one card layout: a Variant fixed at construction, and counts of ADCs, DACs, RENSAVIA
 * inputs and RENSAVIA outputs, each zero unless set. Four preset instances are shared through a
 * lookup by numeric code. CardDriver's Build methods read the counts to decide how many device IOs
 * to take.
 */
using System.Collections.Generic;

namespace PRIRORA.IOCard
{
    public class Configuration
    {
        public const int MaxAdcs = 16;
        public const int MaxDacs = 16;
        public const int MaxRensaviaInputs = 16;
        public const int MaxRensaviaOutputs = 16;
        private readonly Variant variant;
        private ushort numAdcs;
        private ushort numDacs;
        private ushort numRensaviaInputs = 0;
        private ushort numRensaviaOutputs = 0;
        private bool isStandard;

        public Configuration(Variant variant)
        {
            this.variant = variant;
        }

        /// <summary>
        /// Each preset is a single shared object whose count setters stay public, so a change made
        /// through one holder is seen by every card using that preset.
        /// </summary>
        public static readonly Configuration Standard023 = new Configuration(Variant.V023) { IsStandard = true, NumAdcs = 16, NumDacs = 16 };
        public static readonly Configuration Standard023InputsOnly = new Configuration(Variant.V023) { IsStandard = true, NumAdcs = 16 };
        public static readonly Configuration Standard023OutputsOnly = new Configuration(Variant.V023) { IsStandard = true, NumDacs = 16 };
        /// <summary>
        /// Because RENSAVIA channels come in pairs, 16 inputs and 16 outputs mean 8 device IOs on
        /// each side; the ADC and DAC counts stay 0.
        /// </summary>
        public static readonly Configuration Standard053 = new Configuration(Variant.V053) { IsStandard = true, NumRensaviaInputs = 16, NumRensaviaOutputs = 16 };

        private static readonly Dictionary<int, Configuration> configs = new Dictionary<int, Configuration>
        {
            {19, Standard023},
            {18, Standard023InputsOnly},
            {17, Standard023OutputsOnly},
            {35, Standard053},
        };

        public static Configuration GetStandardConfiguration(int numericCode)
        {
            // An unknown code gives null rather than an exception, e.g. 19 gives Standard023 and
            // 20 gives null, so callers must check the result.
            if (!configs.ContainsKey(numericCode)) return null;
            return configs[numericCode];
        }

        public Variant Variant
        {
            get
            {
                return this.variant;
            }
        }

        public bool IsStandard
        {
            get
            {
                return this.isStandard;
            }
            // Only the presets' object initializers set this, so configurations built by callers
            // report false.
            private set
            {
                this.isStandard = value;
            }
        }

        public ushort NumAdcs
        {
            get
            {
                return this.numAdcs;
            }
            set
            {
                this.numAdcs = value;
            }
        }

        public ushort NumDacs
        {
            get
            {
                return this.numDacs;
            }
            set
            {
                this.numDacs = value;
            }
        }

        public ushort NumRensaviaInputs
        {
            get
            {
                return this.numRensaviaInputs;
            }
            set
            {
                this.numRensaviaInputs = value;
            }
        }

        public ushort NumRensaviaOutputs
        {
            get
            {
                return this.numRensaviaOutputs;
            }
            set
            {
                this.numRensaviaOutputs = value;
            }
        }
    }
}
