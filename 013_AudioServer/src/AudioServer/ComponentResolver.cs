/*
 * Holds the centre sample position of a window as an integer real knob, bounded so that half of
 * 320 times the analyser's samples-per-meter-value fits on each side within the FFT length. Scroll
 * left and scroll right trigger switches move the centre by a step, and a delta input turns meter
 * values into a sample offset. Changes to the FFT length or the analyser event recompute the range
 * and step. Every hardware update refreshes which scroll buttons are enabled, then calls
 * analyser.AddDeployment.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;

namespace AudioServer
{
	internal class ComponentResolver : IntRealGenericFunction
	{
		/// <summary>
		/// Builds the knob, its snapshot storage and grouping, and the three extra assigner
		/// functions. It then subscribes SplitActivity and takes the first step.
		/// UpdateScrollValidity runs last because it reads the scroll fields assigned above.
		/// </summary>
		public ComponentResolver(string name, AssignerRegularity regularity, int channel,
			int slot, ResourceDictionary analyser) : base(defaultValue, minValue,
			maxValue, double.NaN, double.NaN)
		{
			this.analyser = analyser;

			SetFunctions(new KnobGenericAssignerFunction(name, regularity,
				channel, slot, DisplayAs.DisplayAsIntReal, legends, this,
				false, ScaleType.Linear, double.NaN, double.NaN), new OffsetRealSnapshotStorageGenericStorage(this,
				this.analyser.AutoSection), new LinkToMasterSlaveGenericGrouping(this));

			scrollLeftAssFn = new LedEventTriggerSwitchAssignerFunction(name + ".ScrollL",
				regularity, channel, slot, scrollLeftLegends, ScrollLeft);
			scrollRightAssFn = new LedEventTriggerSwitchAssignerFunction(name + ".ScrollR",
				regularity, channel, slot, scrollRightLegends, ScrollRight);
			scrollMeterValuesAssFn = new PackageType(name + ".ScrollMeterVals",
				regularity, channel, slot, scrollMeterValuesLegends, this);
			this.analyser.previousTimerAndreasonCount += SplitActivity;
			scrollStep = this.analyser.SplitCondition(scrollStepMeterValues);

			UpdateScrollValidity();
		}
		
		private static readonly string[] legends = { "Cntr", "Centre", "IR Centre Sample" };
		private static readonly string[] scrollLeftLegends = { "<<", "<< Scroll" };
		private static readonly string[] scrollRightLegends = { ">>", "Scroll >>" };
		private static readonly string[] scrollMeterValuesLegends = { "Scrl", "Scroll" };

		/// <summary>
		/// The last permitted IR FFT length gives the static maximum, so the range is at its widest
		/// until HideDatabase or SplitActivity sets the grouped range.
		/// </summary>
		private static readonly TfAnalyserFftLength maxFftLength =
			Enum.GetValues(typeof(TfAnalyserFftLength)).Cast<TfAnalyserFftLength>()
			.Last(fftLength => TfAnalyserEx.IsPermittedIrFftLength(fftLength));

		/// <summary>
		/// Static initializers run in textual order, and defaultValue reads minValue, so it must
		/// stay below this line. With 1 sample per meter value, minValue = ceil(1 × 320 × 0.5) =
		/// 160.
		/// </summary>
		private static readonly int minValue = GetMinCentre(1);
		private static readonly int maxValue = GetMaxCentre(maxFftLength, 1);
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(minValue);
		
		private const int scrollStepMeterValues = 80;

		private static int GetMinCentre(double samplesPerMeterValue) =>
			(int)Math.Ceiling(samplesPerMeterValue * 320.0 * 0.5);
		/// <summary>
		/// The centre stops that far short of the end: for a length of L samples and 2 samples per
		/// meter value, the maximum is floor(L − 320).
		/// </summary>
		private static int GetMaxCentre(TfAnalyserFftLength fftLength, double samplesPerMeterValue) => 
			(int)Math.Floor(TfAnalyserEx.LengthInSamples(fftLength) - (samplesPerMeterValue * 320.0 * 0.5));
		private readonly ResourceDictionary analyser;
		private readonly LedEventTriggerSwitchAssignerFunction scrollLeftAssFn;
		private readonly LedEventTriggerSwitchAssignerFunction scrollRightAssFn;
		private readonly PackageType scrollMeterValuesAssFn;
		/// <summary>
		/// Holds the enum's default value until HideDatabase first sets it, and UpdateRange uses
		/// whatever is stored here.
		/// </summary>
		private TfAnalyserFftLength fftLength;
		private int scrollStep;
		public LedEventTriggerSwitchAssignerFunction ScrollLeftAssFn => scrollLeftAssFn;
		public LedEventTriggerSwitchAssignerFunction ScrollRightAssFn => scrollRightAssFn;
		public PackageType ScrollMeterValuesAssFn => scrollMeterValuesAssFn;
		public void HideDatabase(TfAnalyserFftLength fftLength)
		{
			this.fftLength = fftLength;
			UpdateRange();
		}
		/// <summary>
		/// Runs on each analyser event raise, because both the range bounds and the step depend on
		/// the analyser's current samples-per-meter-value.
		/// </summary>
		public void SplitActivity()
		{
			UpdateRange();
			scrollStep = analyser.SplitCondition(scrollStepMeterValues);
		}
		private void UpdateRange()
		{
			SetGroupedMinMax(GetMinCentre(analyser.IrNumSamplesPerMeterValue),
				GetMaxCentre(fftLength, analyser.IrNumSamplesPerMeterValue));
			UpdateScrollValidity();
		}
		/// <summary>
		/// Shifts the current integer centre by offset in a single SetValue, so a negative offset
		/// scrolls left.
		/// </summary>
		public void RebuildDrive(int offset) => SetValue(new RealValueEventArgs(CurrentRealValue.RealValueAsInt + offset));
		private void ScrollLeft() => RebuildDrive(-scrollStep);
		private void ScrollRight() => RebuildDrive(scrollStep);
		/// <summary>
		/// Left is disabled at or below the grouped minimum, and right at or above the grouped
		/// maximum.
		/// </summary>
		private void UpdateScrollValidity()
		{
			int value = CurrentIntValue;

			ScrollLeftAssFn.SetInputValidity(
				value <= GroupedMin ? InputValidity.InputInvalid : InputValidity.InputValid, true);
			ScrollRightAssFn.SetInputValidity(
				value >= GroupedMax ? InputValidity.InputInvalid : InputValidity.InputValid, true);
		}
		protected override void UpdateHardware()
		{
			UpdateScrollValidity();
			analyser.AddDeployment();
		}
		public class PackageType : DisableableAssignerFunction
		{
			public PackageType(string name, AssignerRegularity regularity,
				int channel, int slot, string[] legends,
				ComponentResolver owner) : base(name, regularity, channel, slot,
				DisplayAs.DisplayAsDeltaInput, null)
			{
				this.owner = owner;
				AddLegends(legends);
			}

			private readonly ComponentResolver owner;

			/// <summary>
			/// Ignores any value that isn't an integer. Otherwise it converts the meter-value count
			/// to a sample offset with SplitCondition before moving the centre.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
				if (!(e is IntValueEventArgs intArgs))
				{
					return;
				}

				int offset =
					owner.analyser.SplitCondition(intArgs.IntValue);
				owner.RebuildDrive(offset);
			}
		}
	}
}
