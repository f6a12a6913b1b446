/*
 * Holds one redundancy rank, fixed when the object is built, and four nullable clock and
 * sample-rate values that callers read and write freely. Each of the four starts as null and stays
 * null until a setter assigns it. Nothing here checks the values or relates them to each other.
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    internal class ActivatorConverter
	{
		private readonly RedundancyRank redundancyRank;

		private int? actualClockSource;

		private int? actualClockInput;

		private uint? actualClockSubInput;

		private double? actualSampleRate;
          
        public ActivatorConverter(RedundancyRank rank)
		{
			this.redundancyRank = rank;
		}
        
        public RedundancyRank RedundancyRank
		{
			get { return redundancyRank; }
		}

		public int? ActualClockSource
		{
			get { return actualClockSource; }
			set { actualClockSource = value; }
		}

		public int? ActualClockInput
		{
			get { return actualClockInput; }
			set { actualClockInput = value; }
		}

		public uint? ActualClockSubInput
		{
			get { return actualClockSubInput; }
			set { actualClockSubInput = value; }
		}

		public double? ActualSampleRate
		{
			get { return actualSampleRate; }
			set { actualSampleRate = value; }
		}
	}
}
