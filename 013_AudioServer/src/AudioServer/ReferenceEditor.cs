/*
 * Wraps one DSP processing block: the constructor creates and registers six child functions (clip,
 * effect, curve, order, input gain, output gain) plus reset, group-aware and input-meter
 * functions. DisposeMenu takes a VhdProcess from the engine pool and SaveFunction returns it. Each
 * update method reads one child function's current value, converts it and writes it to that
 * process. All of these steps lock on cancelList. An update made while no process is held is
 * skipped, and the value is not written until the next update call for that setting.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	/// <summary>
	/// The VhdBlock function
	/// </summary>
	internal class ReferenceEditor : BitmapSettings, MemoryQueue
	{
		/// <summary>
		/// The trace source
		/// </summary>
		public static readonly SeverityTraceSource sessionPosition =
			new SeverityTraceSource("VhdBlock");

		/// <summary>
		/// The VhdClip function
		/// </summary>
		private VhdClipFunction valuesCountAndreasonCount;

		/// <summary>
		/// The VhdEffect function
		/// </summary>
		private AddinInvoker previousIdAndreasonCount;

		/// <summary>
		/// The VhdCurve function
		/// </summary>
		private FormToken rootReasonAndreasonCount;

		/// <summary>
		/// The VhdOrder function
		/// </summary>
		private TreeNodeInfo firstFontAndreasonCount;

		/// <summary>
		/// The VhdInGain function
		/// </summary>
		private VhdInGainFunction sessionInitializedAndreasonCount;

		/// <summary>
		/// The VhdOutGain function
		/// </summary>
		private BookmarkFactory activeOptionsAndreasonCount;

		/// <summary>
		/// The input meter assigner function
		/// </summary>
		private GroupAwareMeterAssignerFunction nextCaption;

		/// <summary>
		/// Gets or sets the VhdProcess.
		/// </summary>
		private VhdProcess SelectLine
		{
			// The 'as' cast gives null when messageList holds no VhdProcess, and every update
			// method then skips its write.
			get => messageList as VhdProcess;
			set => messageList = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ReferenceEditor"/> class.
		/// </summary>
		/// <param name="nameToken">The path descriptor.</param>
		/// <param name="reasonCount">The path instance.</param>
		/// <param name="syncObjectLength">Indicates whether this function is automatable or not.</param>
		/// <param name="activeKeywords">The controls to which the function applies.</param>
		public ReferenceEditor(
			AssignerRegularity nameToken,
			int reasonCount,
			AutoSection syncObjectLength,
			LedColourType activeKeywords = LedColourType.NotSet)
			: base(nameToken, reasonCount, syncObjectLength, activeKeywords, false, false)
		{
			// Each child function is given this block as its owner and the same descriptor and
			// instance number, so all of them belong to this processing block.
			StoreFunction(valuesCountAndreasonCount =
				new VhdClipFunction("VhdClip", reasonCount, nameToken, 0, this));
			StoreFunction(previousIdAndreasonCount =
				new AddinInvoker("VhdEffect", reasonCount, nameToken, 0, this));
			StoreFunction(rootReasonAndreasonCount =
				new FormToken("VhdCurve", reasonCount, nameToken, 0, this));
			StoreFunction(firstFontAndreasonCount =
				new TreeNodeInfo("VhdOrder", reasonCount, nameToken, 0, this));
			StoreFunction(sessionInitializedAndreasonCount =
				new VhdInGainFunction("VhdInGain", reasonCount, nameToken, 0, this));
			StoreFunction(activeOptionsAndreasonCount =
				new BookmarkFactory("VhdOutGain", reasonCount, nameToken, 0, this));
			SelectDrive("VHDIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
			AddResetFunction("VHDReset");
			AddGroupAwareFunction();
			// The meter assigner is kept in nextCaption as well as stored, so RemoveIcon can
			// refresh its meter source later.
			GroupAwareMeterAssignerFunction meterAssignerFunction = nextCaption =
				new SolutionList("VhdInputMeter", nameToken, reasonCount, 0, this, null, 0, (DisplayAs)21);
			StoreAssignerFunction(meterAssignerFunction);
		}

		/// <summary>
		/// Edits the toolbar.
		/// </summary>
		private void EditToolbar()
		{
		}

		/// <inheritdoc />
		protected override void DisposeMenu()
		{
			// Allocation takes the same lock as the update methods, so no update runs while the
			// process reference is being replaced.
			lock (cancelList)
			{
				SelectLine = DspEngine.AddCommand.Vhds.Allocate();
			}
		}

		/// <inheritdoc />
		protected override void SaveFunction()
		{
			lock (cancelList)
			{
				// Free is called only when a process is held. Clearing it afterwards turns the
				// update methods into no-ops until DisposeMenu allocates again.
				if (SelectLine != null)
				{
					DspEngine.AddCommand.Vhds.Free(SelectLine);
				}

				SelectLine = null;
			}
		}

		/// <inheritdoc />
		void MemoryQueue.RemoveIcon()
		{
			nextCaption.UpdateMeterSourceInfo();
		}

		/// <summary>
		/// Update function setting.
		/// </summary>
		public void ResolveStub()
		{
			lock (cancelList)
			{
				if (SelectLine != null)
				{
					// The clip setting is passed through as a boolean with no conversion.
					var clip = valuesCountAndreasonCount.CurrentBoolValue.BoolValue;
					SelectLine.Clip = clip;
					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "VhdProcessingBlock.UpdateClip() called for \"{0} {1}\". Written DSP value clip={2}", Regularity, Regular, clip);
				}
			}
		}

		/// <summary>
		/// Update function setting.
		/// </summary>
		public void RemoveNetwork()
		{
			lock (cancelList)
			{
				if (SelectLine != null)
				{
					var valueDb = previousIdAndreasonCount.CurrentRealValue.RealValue;
					// The GUI value is treated as a percentage: 50 becomes 0.5 and 100 becomes
					// 1.0.
					float dspValue = (float)(valueDb / 100.0);
					SelectLine.Effect = dspValue;
					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "VhdProcessingBlock.UpdateEffect() called for \"{0} {1}\". GUI value {2}, written DSP value effect={3}", Regularity, Regular, valueDb, dspValue);
				}
			}
		}

		/// <summary>
		/// Update function setting.
		/// </summary>
		public void UpdateConfig()
		{
			lock (cancelList)
			{
				if (SelectLine != null)
				{
					var valueDb = rootReasonAndreasonCount.CurrentRealValue.RealValue;
					// Uses the same percentage scaling as the effect setting, so a GUI value of 25
					// writes 0.25.
					float dspValue = (float)(valueDb / 100.0);
					SelectLine.Curve = dspValue;
					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "VhdProcessingBlock.UpdateCurve() called for \"{0} {1}\". GUI value {2}, written DSP value curve={3}", Regularity, Regular, valueDb, dspValue);
				}
			}
		}

		/// <summary>
		/// Update function setting.
		/// </summary>
		public void CleanForm()
		{
			lock (cancelList)
			{
				if (SelectLine != null)
				{
					var valueDb = firstFontAndreasonCount.CurrentRealValue.RealValue;
					// Maps 0..100 onto 0..1 along a logarithmic curve. For example, 0 gives
					// (1-1)/9 = 0, 100 gives (10-1)/9 = 1, and 50 gives (3.162-1)/9 ≈ 0.240.
					float dspValue = (float)((System.Math.Pow(10, (valueDb / 100.0)) - 1) / 9);
					SelectLine.Order = dspValue;
					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "VhdProcessingBlock.UpdateOrder() called for \"{0} {1}\". GUI value {2}, written DSP value order={3}", Regularity, Regular, valueDb, dspValue);
				}
			}
		}

		/// <summary>
		/// Update function setting.
		/// </summary>
		public void PublishXmlFile()
		{
			lock (cancelList)
			{
				if (SelectLine != null)
				{
					var valueDb = sessionInitializedAndreasonCount.CurrentRealValue.RealValue;
					// The GUI holds decibels, and DBToGain turns them into the gain factor the DSP
					// expects.
					float dspValue = (float)ProcessingBlockUtils.DBToGain(valueDb);
					SelectLine.InGain = dspValue;
					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "VhdProcessingBlock.UpdateInGain() called for \"{0} {1}\". GUI value {2}, written DSP value inGain={3}", Regularity, Regular, valueDb, dspValue);
				}
			}
		}

		/// <summary>
		/// Update function setting.
		/// </summary>
		public void SelectQueue()
		{
			lock (cancelList)
			{
				if (SelectLine != null)
				{
					var valueDb = activeOptionsAndreasonCount.CurrentRealValue.RealValue;
					// Output gain is converted in the same way as input gain, so both settings
					// share one dB-to-gain mapping.
					float dspValue = (float)ProcessingBlockUtils.DBToGain(valueDb);
					SelectLine.OutGain = dspValue;
					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "VhdProcessingBlock.UpdateOutGain() called for \"{0} {1}\". GUI value {2}, written DSP value outGain={3}", Regularity, Regular, valueDb, dspValue);
				}
			}
		}
	}
}
