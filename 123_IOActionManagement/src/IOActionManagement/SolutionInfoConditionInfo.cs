/*
 * Lazily created single registry of MidiInputAction entries, built on the first SaveStore read;
 * the private constructor blocks other instances.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;
namespace IOActionManagement
{
	internal sealed class SolutionInfoConditionInfo : PageOptionsConditionInfo<MidiInputAction>
	{
		private static readonly Lazy<SolutionInfoConditionInfo> instance = new Lazy<SolutionInfoConditionInfo>(() => { return new SolutionInfoConditionInfo(); });
		public static SolutionInfoConditionInfo SaveStore
		{
			get
			{
				return instance.Value;
			}
		}


		private SolutionInfoConditionInfo()
		{
		}
	}
}
