using System;
using System.Collections.Generic;

using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools
{
	/// <summary>
	/// Provides a <see cref="BlitsGeneratorViewModel"/> object.
	/// </summary>
	/// <seealso cref="PRIRORA.UIFramework.ViewModel" />
	public class BlitsGeneratorViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="BlitsGeneratorViewModel"/> class.
		/// </summary>
		public BlitsGeneratorViewModel()
		{
			// The program length is fixed at construction as the sum of all three segments, 4800 +
			// 5400 + 3200 = 13400, whichever idents are later switched on.
			this.ProgramLength = SegmentInfo.GetProgramLength(SegmentInfo.SegmentOption.Ident51 | SegmentInfo.SegmentOption.IdentStereo | SegmentInfo.SegmentOption.IdentPhaseCheck);

			// Each child is created and assigned inside the call, so every property is set before
			// it is registered as a child.
			this.AddChildren(
				this.Ident51 = new LedSwitchAssignerControlViewModel(),
				this.IdentStereo = new LedSwitchAssignerControlViewModel(),
				this.PhaseCheck = new LedSwitchAssignerControlViewModel(),
				this.Loop = new LedSwitchAssignerControlViewModel(),
				this.Generate = new LedSwitchAssignerControlViewModel(),
				this.Reset = new LedSwitchAssignerControlViewModel(),
				this.ProgressMeter = new MeterViewModel()
			);
		}

		/// <summary>
		/// Gets the Program Length.
		/// </summary>
		public int ProgramLength
		{ get; private set; }

		/// <summary>
		/// Gets the Ident 5 1 LedSwitch.
		/// </summary>
		public LedSwitchAssignerControlViewModel Ident51
		{ get; private set; }

		/// <summary>
		/// Gets the Ident Stereo LedSwitch.
		/// </summary>
		public LedSwitchAssignerControlViewModel IdentStereo
		{ get; private set; }

		/// <summary>
		/// Gets the Phase Check LedSwitch.
		/// </summary>
		public LedSwitchAssignerControlViewModel PhaseCheck
		{ get; private set; }

		/// <summary>
		/// Gets the Loop LedSwitch.
		/// </summary>
		public LedSwitchAssignerControlViewModel Loop
		{ get; private set; }

		/// <summary>
		/// Gets the Generate LedSwitch.
		/// </summary>
		public LedSwitchAssignerControlViewModel Generate
		{ get; private set; }

		/// <summary>
		/// Gets the Reset LedSwitch.
		/// </summary>
		public LedSwitchAssignerControlViewModel Reset
		{ get; private set; }

		/// <summary>
		/// Gets the Progress Meter.
		/// </summary>
		public MeterViewModel ProgressMeter
		{ get; private set; }

		public virtual void LoadInScope(AssignerScope assignerScope)
		{
			// The strings are the control names the scope binds each child to; renaming one here
			// breaks that binding.
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
			{
				{this.Ident51, "Gen51"},
				{this.IdentStereo, "GenStereo"},
				{this.PhaseCheck, "GenPhaseCheck"},
				{this.Loop, "Loop"},
				{this.Generate, "Generate"},
				{this.Reset, "ResetSequence"},
				{this.ProgressMeter, "ProgressMeter"}
			});
		}

		/// <summary>
		/// Static class for the lengths of the generated segments.
		/// </summary>
		public static class SegmentInfo
		{
			/// <summary>
			/// Lengths per segment, in the same units as ProgramLength; every flag of SegmentOption
			/// needs an entry here.
			/// </summary>
			private static readonly Dictionary<SegmentOption, int> generateToken = new Dictionary<SegmentOption, int>
			{
				{SegmentOption.Ident51, 4800},
				{SegmentOption.IdentStereo, 5400},
				{SegmentOption.IdentPhaseCheck, 3200}
			};

			/// <summary>
			/// Sums the lengths of the set flags; no flags gives 0, and Ident51 | IdentPhaseCheck
			/// gives 4800 + 3200 = 8000.
			/// </summary>
			public static int GetProgramLength(SegmentOption options)
			{
				int programLength = 0;
				if (options.HasFlag(SegmentOption.Ident51))
				{
					programLength += generateToken[SegmentOption.Ident51];
				}
				if (options.HasFlag(SegmentOption.IdentStereo))
				{
					programLength += generateToken[SegmentOption.IdentStereo];
				}
				if (options.HasFlag(SegmentOption.IdentPhaseCheck))
				{
					programLength += generateToken[SegmentOption.IdentPhaseCheck];
				}
				return programLength;
			}
			/// <summary>
			/// Enum of Segment Options
			/// </summary>
			[Flags]
			public enum SegmentOption
			{
				/// <summary>
				/// Values are distinct powers of two so that they combine as flags and HasFlag
				/// tests each one on its own.
				/// </summary>
				Ident51 = 1,
				IdentStereo = 2,
				IdentPhaseCheck = 4
			}
		}

	}
}
