/*
 * Holds a redundancy rank that is fixed at construction and four nullable clock readings: source,
 * input, sub-input and sample rate. The readings start as null and can be set or cleared at any
 * time.
 */
namespace AudioEngine
{
    using PRIRORA.NetworkTypes.Redundancy;

    internal class TemplateFactory
    {
        /// <summary>
        /// The rank is readonly, so tracking another rank needs its own instance.
        /// </summary>
        private readonly RedundancyRank rank;
        private int? actualClockSource;
        private int? actualClockInput;
        private uint? actualClockSubInput;
        private double? actualSampleRate;

        public TemplateFactory(RedundancyRank rank)
        {
            this.rank = rank;
        }

        public RedundancyRank RedundancyRank => this.rank;

        public int? ActualClockSource
        {
            get => this.actualClockSource;
            set => this.actualClockSource = value;
        }

        public int? ActualClockInput
        {
            get => this.actualClockInput;
            set => this.actualClockInput = value;
        }

        public uint? ActualClockSubInput
        {
            get => this.actualClockSubInput;
            set => this.actualClockSubInput = value;
        }

        public double? ActualSampleRate
        {
            get => this.actualSampleRate;
            set => this.actualSampleRate = value;
        }
    }
}
