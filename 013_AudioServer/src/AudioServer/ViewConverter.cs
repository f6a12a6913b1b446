/*
 * Holds an integer scroll position with a knob, scroll left and scroll right switches, and a
 * function that shifts the position by a count of meter values. The range depends on the samples
 * per meter value reported by the XmlFileQueue and on the selected FFT length. It starts half a
 * 320-wide span in and ends the same distance before the FFT length in samples. The scroll
 * switches step by a size obtained from the queue for 80 units, and they become invalid at the
 * ends of the range.
 */
namespace AudioServer
{
	using System;
	using System.Linq;
	using PRIRORA.AssignerLib;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.NetworkTypes;

	/// <summary>
	///  A KnobGenericAssignerFunction, with linked scroll left and scroll right
	///  LedEventTriggerSwitchAssignerFunctions.
	/// </summary>
	internal class ViewConverter : IntRealGenericFunction
	{
		// Shared IR Scrolling Metering
		public class AddinConverter : DisableableAssignerFunction
		{
			private readonly ViewConverter outputPositionAndcurrentKeywords;

			public AddinConverter(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, string[] nodeLength, ViewConverter nextReason)
				: base(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.OnOff)
			{
				this.outputPositionAndcurrentKeywords = nextReason;
				this.AddLegends(nodeLength);
			}

			protected override void Input(ValueEventArgs e)
			{
				// Non-integer values are ignored. An integer count is converted by the queue's
				// AllocateServer and then added to the current position.
				if (!(e is IntValueEventArgs genericAssignerEvent))
				{
					return;
				}

				int transformedValue = this.outputPositionAndcurrentKeywords.activeAddress.AllocateServer(genericAssignerEvent.IntValue);
				this.outputPositionAndcurrentKeywords.PrintImage(transformedValue);
			}
		}

		private static readonly string[] childSession = { "Cntr", "Centre", "IR Centre Sample" };
		private static readonly string[] windowDisposedAndcurrentKeywords = { "<<", "<< Scroll" };
		private static readonly string[] uriLengthAndcurrentKeywords = { ">>", "Scroll >>" };
		private static readonly string[] optionsTokenAndcurrentKeywords = { "Scrl", "Scroll" };
		/// <summary>
		/// Largest FFT length, in enum value order, for which IsPermittedIrFftLength holds; it sets
		/// the initial maximum.
		/// </summary>
		private static readonly TfAnalyserFftLength previousVersionAndcurrentKeywords = Enum.GetValues(typeof(TfAnalyserFftLength)).Cast<TfAnalyserFftLength>().Last(queryHeader => queryHeader.IsPermittedIrFftLength());
		/// <summary>
		/// The initial range assumes one sample per meter value: the minimum is ceil(160) = 160,
		/// and the maximum is that FFT length's sample count minus 160, rounded down.
		/// </summary>
		private static readonly int lockTokenAndcurrentKeywords = ClearConfig(1);
		private static readonly int nodeListAndcurrentKeywords = UncheckConnection(ViewConverter.previousVersionAndcurrentKeywords, 1);
		/// <summary>
		/// The initial value equals the initial minimum.
		/// </summary>
		private static readonly RealValueEventArgs lastUrl = new RealValueEventArgs((double)ViewConverter.lockTokenAndcurrentKeywords);

		/// <summary>
		/// Half of 320 meter values, scaled by samples per meter value and rounded up; for example,
		/// 2.5 gives ceil(400) = 400.
		/// </summary>
		private static int ClearConfig(double queryHeader) => (int)Math.Ceiling(queryHeader * 320.0 * 0.5);

		/// <summary>
		/// Subtracts the same half span from the FFT length in samples and rounds down, so the
		/// maximum stays a half span clear of the end.
		/// </summary>
		private static int UncheckConnection(TfAnalyserFftLength queryHeader, double currentKeywords) => (int)Math.Floor(queryHeader.LengthInSamples() - currentKeywords * 320.0 * 0.5);

		private readonly XmlFileQueue activeAddress;
		private readonly LedEventTriggerSwitchAssignerFunction idInitializedAndcurrentKeywords;
		private readonly LedEventTriggerSwitchAssignerFunction uriCountAndcurrentKeywords;
		private readonly AddinConverter managerHeaderAndcurrentKeywords;

		public ViewConverter(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, XmlFileQueue nodeLength)
			: base(ViewConverter.lastUrl, ViewConverter.lockTokenAndcurrentKeywords, ViewConverter.nodeListAndcurrentKeywords, double.NaN, double.NaN, false)
		{
			this.activeAddress = nodeLength;

			this.SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.RealTime, ViewConverter.childSession, this, false),
				new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));

			this.idInitializedAndcurrentKeywords = new LedEventTriggerSwitchAssignerFunction($"{queryHeader}.ScrollL", currentKeywords, firstUserData,
				timerMap, ViewConverter.windowDisposedAndcurrentKeywords, this.DeleteDrive);
			this.uriCountAndcurrentKeywords = new LedEventTriggerSwitchAssignerFunction($"{queryHeader}.ScrollR", currentKeywords, firstUserData,
				timerMap, ViewConverter.uriLengthAndcurrentKeywords, this.ResolveProcess);
			this.managerHeaderAndcurrentKeywords = new AddinConverter($"{queryHeader}.ScrollMeterVals", currentKeywords, firstUserData, timerMap,
				ViewConverter.optionsTokenAndcurrentKeywords, this);

			// Whenever the queue raises this event, the range and scroll step are recomputed.
			nodeLength.nextManagerAndcurrentKeywords += this.TestOutline;
			// Step used by both scroll switches, derived from the queue for 80 units.
			this.currentGeneratorAndcurrentKeywords = this.activeAddress.AllocateServer(ViewConverter.captionPositionAndcurrentKeywords);

			this.HideFunction();
		}

		public LedEventTriggerSwitchAssignerFunction ScrollLeftAssFn => this.idInitializedAndcurrentKeywords;

		public LedEventTriggerSwitchAssignerFunction ScrollRightAssFn => this.uriCountAndcurrentKeywords;

		public AddinConverter ScrollMeterValuesAssFn => this.managerHeaderAndcurrentKeywords;

		private TfAnalyserFftLength rootGeneratorAndcurrentKeywords;
		private int currentGeneratorAndcurrentKeywords;

		private const int captionPositionAndcurrentKeywords = 80;

		/// <summary>
		/// Stores the FFT length used for the maximum and recomputes the range. Until this is
		/// called, the field holds the enum's default value.
		/// </summary>
		public void FormatFunction(TfAnalyserFftLength queryHeader)
		{
			this.rootGeneratorAndcurrentKeywords = queryHeader;
			this.LoadAssistant();
		}

		public void TestOutline()
		{
			// The range is set, with validity updated, before the step is refreshed.
			this.LoadAssistant();

			this.currentGeneratorAndcurrentKeywords = this.activeAddress.AllocateServer(ViewConverter.captionPositionAndcurrentKeywords);
		}

		private void LoadAssistant()
		{
			// For example, 2 samples per meter value and a 4096-sample FFT length give a range of
			// 320 to 3776.
			this.SetGroupedMinMax(ViewConverter.ClearConfig(this.activeAddress.IrNumSamplesPerMeterValue),
				ViewConverter.UncheckConnection(this.rootGeneratorAndcurrentKeywords, this.activeAddress.IrNumSamplesPerMeterValue));
			this.HideFunction();
		}

		public void PrintImage(int queryHeader)
		{
			// Moves the position by an offset from the current integer value.
			this.SetValue(new RealValueEventArgs(this.CurrentRealValue.RealValueAsInt + queryHeader));
		}

		/// <summary>
		/// Scroll left and scroll right move by minus and plus the step from AllocateServer(80).
		/// </summary>
		private void DeleteDrive() => this.PrintImage(-this.currentGeneratorAndcurrentKeywords);

		private void ResolveProcess() => this.PrintImage(this.currentGeneratorAndcurrentKeywords);

		private void HideFunction()
		{
			// Scroll left is valid only above the minimum and scroll right only below the maximum.
			// At the minimum, only scroll right stays usable, and when the minimum equals the
			// maximum both are invalid.
			int curValue = this.CurrentIntValue;

			if (curValue > this.GroupedMin)
			{
				this.ScrollLeftAssFn.SetInputValidity(InputValidity.Valid, true);
			}
			else
			{
				this.ScrollLeftAssFn.SetInputValidity(InputValidity.Invalid, true);
			}

			if (curValue < this.GroupedMax)
			{
				this.ScrollRightAssFn.SetInputValidity(InputValidity.Valid, true);
			}
			else
			{
				this.ScrollRightAssFn.SetInputValidity(InputValidity.Invalid, true);
			}
		}

		/// <summary>
		/// Refreshes scroll validity, then calls the queue's PublishToolbar.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.HideFunction();
			this.activeAddress.PublishToolbar();
		}
	}
}
