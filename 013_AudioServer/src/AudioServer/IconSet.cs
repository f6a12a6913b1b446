/*
 * Holds a zoom factor from 1 up to the FFT length in samples divided by 320. Zoom in and zoom out
 * switches multiply the factor by 2 or 0.5, and a reset switch restores 1. Two delta inputs
 * combine a zoom step with a shift of the linked ComponentResolver centre by an offset derived
 * from meter values. Every hardware update recomputes which switches are enabled, then calls
 * analyser.UncheckActivity. HideDatabase narrows the maximum to the chosen FFT length.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;

namespace AudioServer
{
	internal class IconSet : RealGenericFunction
	{
		/// <summary>
		/// The centre passed in is the one the combined zoom-and-scroll inputs move.
		/// </summary>
		public IconSet(string name, AssignerRegularity regularity,
			int channel, int slot, ResourceDictionary analyser,
			ComponentResolver centre) : base(defaultValue, minZoom, maxZoom, double.NaN, double.NaN)
		{
			this.analyser = analyser;
			this.centre = centre;

			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, slot,
				DisplayAs.DisplayAsIntReal, legends, this, false, ScaleType.Linear, double.NaN, double.NaN),
				new OffsetRealSnapshotStorageGenericStorage(this,
				this.analyser.AutoSection), new LinkToMasterSlaveGenericGrouping(this));

			zoomInAssFn = new LedEventTriggerSwitchAssignerFunction(name + ".In", regularity,
				channel, slot, zoomInLegends, ZoomIn);
			zoomOutAssFn = new LedEventTriggerSwitchAssignerFunction(name + ".Out", regularity,
				channel, slot, zoomOutLegends, ZoomOut);
			zoomResetAssFn = new LedEventTriggerSwitchAssignerFunction(name + ".Reset", regularity,
				channel, slot, zoomResetLegends, ResetZoom);
			// The combined inputs are given the literal factors 2.0 and 0.5. Whether a factor
			// exceeds 1.0 decides the order of steps in ViewCollection.Input.
			zoomInAndScrollAssFn = new ViewCollection(name + ".InAndScrollMeterVals",
				regularity, channel, slot, zoomInLegends, this, 2.0);
			zoomOutAndScrollAssFn = new ViewCollection(name + ".OutAndScrollMeterVals",
				regularity, channel, slot, zoomOutLegends, this, 0.5);
			
			UpdateZoomValidity();
		}
		
		private static readonly string[] legends = { "Zoom", "IR Zoom" };
		private static readonly string[] zoomInLegends = { "+", "Zoom +" };
		private static readonly string[] zoomOutLegends = { "-", "Zoom -" };
		private static readonly string[] zoomResetLegends = { "x1", "Zoom x1" };
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1.0);

		private static readonly TfAnalyserFftLength maxFftLength =
			Enum.GetValues(typeof(TfAnalyserFftLength)).Cast<TfAnalyserFftLength>()
			.Last(fftLength => TfAnalyserEx.IsPermittedIrFftLength(fftLength));

		private static readonly double minZoom = 1.0;
		/// <summary>
		/// For example, a length of 3200 samples gives a maximum zoom of 3200 / 320 = 10.
		/// </summary>
		private static readonly double maxZoom = GetMaxZoom(maxFftLength);

		private static double GetMaxZoom(TfAnalyserFftLength fftLength) =>
			(TfAnalyserEx.LengthInSamples(fftLength) / 320.0);
		private const double zoomInFactor = 2.0;
		private const double zoomOutFactor = 0.5;
		readonly ResourceDictionary analyser;
		private readonly ComponentResolver centre;
		private readonly LedEventTriggerSwitchAssignerFunction zoomInAssFn;
		private readonly LedEventTriggerSwitchAssignerFunction zoomOutAssFn;
		private readonly LedEventTriggerSwitchAssignerFunction zoomResetAssFn;
		private readonly ViewCollection zoomInAndScrollAssFn;
		private readonly ViewCollection zoomOutAndScrollAssFn;
		public LedEventTriggerSwitchAssignerFunction ZoomInAssFn => zoomInAssFn;
		public LedEventTriggerSwitchAssignerFunction ZoomOutAssFn => zoomOutAssFn;
		public LedEventTriggerSwitchAssignerFunction ZoomResetAssFn => zoomResetAssFn;
		public ViewCollection ZoomInAndScrollMeterValsAssFn => zoomInAndScrollAssFn;
		public ViewCollection ZoomOutAndScrollMeterValsAssFn => zoomOutAndScrollAssFn;
		/// <summary>
		/// Only the maximum depends on the FFT length; the minimum stays at 1.
		/// </summary>
		public void HideDatabase(TfAnalyserFftLength fftLength) =>
			SetGroupedMinMax(minZoom, GetMaxZoom(fftLength));
		/// <summary>
		/// Multiplies the current real value. For example, 4.0 × 0.5 gives 2.0, and 1.0 × 2.0 gives
		/// 2.0.
		/// </summary>
		private void MultiplyZoom(double factor) =>
			SetValue(new RealValueEventArgs(CurrentRealValue.RealValue * factor));
		private void ZoomIn() => MultiplyZoom(zoomInFactor);
		private void ZoomOut() => MultiplyZoom(zoomOutFactor);
		private void ResetZoom() => SetValue(defaultValue);
		/// <summary>
		/// Zoom in is disabled at or above the grouped maximum, and zoom out at or below the static
		/// minZoom. Reset is disabled only when the value equals exactly 1.0, so at the default,
		/// zoom out and reset are both off.
		/// </summary>
		private void UpdateZoomValidity()
		{
			double value = CurrentRealValue.RealValue;

			InputValidity zoomInValidity = value >= GroupedMax
					? InputValidity.InputInvalid
					: InputValidity.InputValid;
			ZoomInAssFn.SetInputValidity(zoomInValidity, true);
			ZoomInAndScrollMeterValsAssFn.SetInputValidity(zoomInValidity, true);

			InputValidity zoomOutValidity = value <= minZoom
					? InputValidity.InputInvalid
					: InputValidity.InputValid;
			ZoomOutAssFn.SetInputValidity(zoomOutValidity, true);
			ZoomOutAndScrollMeterValsAssFn.SetInputValidity(zoomOutValidity, true);

			ZoomResetAssFn.SetInputValidity(
				value.Equals(defaultValue.RealValue)
					? InputValidity.InputInvalid
					: InputValidity.InputValid, true);
		}
		/// <summary>
		/// Validity is refreshed before the analyser call, so the switch states match the value
		/// just applied.
		/// </summary>
		protected override void UpdateHardware()
		{
			UpdateZoomValidity();
			analyser.UncheckActivity();
		}
		public class ViewCollection : DisableableAssignerFunction
		{
			private readonly IconSet owner;
			private readonly double factor;
			
			public ViewCollection(string name, AssignerRegularity regularity,
				int channel, int slot, string[] legends,
				IconSet owner, double factor) : base(name, regularity,
				channel, slot, DisplayAs.DisplayAsDeltaInput, null)
			{
				this.owner = owner;
				this.factor = factor;
				AddLegends(legends);
			}

			/// <summary>
			/// The offset is computed before either step runs. When zooming in, the zoom changes
			/// first and then the centre moves. When zooming out, or for a factor of exactly 1.0,
			/// the centre moves first and then the zoom changes.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
				if (!(e is IntValueEventArgs intArgs))
				{
					return;
				}

				int meterValues = intArgs.IntValue;
				int offset =
					owner.analyser.SplitCondition(meterValues);

				if (factor > 1.0)
				{
					owner.MultiplyZoom(factor);
					owner.centre
						.RebuildDrive(offset);
				}
				else
				{
					owner.centre
						.RebuildDrive(offset);
					owner.MultiplyZoom(factor);
				}
			}
		}
	}
}
