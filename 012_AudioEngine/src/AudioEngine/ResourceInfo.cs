/*
 * Holds one DSP's redundancy rank, fixed at construction, alongside a clock source, input,
 * sub-input and sample rate that can be set later. The clock values are nullable and stay null
 * until assigned.
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
	/// <summary>
	/// Part of key used for redundancy.
	/// Information that has to be unique across dsp instances.
	/// </summary>
	internal class ResourceInfo
	{
		readonly RedundancyRank redundancyRank;
		int? actualClockSource;
		int? actualClockInput;
		uint? actualClockSubInput;
		/// <summary>
		/// Exposed as ActualSampleRate despite the shorter field name.
		/// </summary>
		double? sampleRate;

		public ResourceInfo(RedundancyRank redundancyRank)
		{
			this.redundancyRank = redundancyRank;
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
			get { return sampleRate; }
			set { sampleRate = value; }
		}
	}
}
