/*
 * Drives a pooled DSP binaural renderer from a processing block whose input and output counts (4,
 * 8 or 12) come from the rack type. It also registers LFE gain and mute functions and input and
 * output meters. DisposeMenu takes a renderer from the engine pool and SaveFunction returns it.
 * Every method that touches the renderer locks cancelList and skips the work when none is held. On
 * a master block, each format change is mapped from its display name to a renderer input format.
 * That format, the meter layouts and the LFE validity are then pushed to this block and to every
 * slave block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
namespace AudioServer
{
    internal class ProcessResolver : BitmapSettings, MemoryQueue
    {
        private readonly int outputCount;
        private readonly int inputCount;
        private readonly BuilderSettings lfeGain;
        private readonly TextFileQueue lfeMute;
        private readonly SymbolHelper inputMeter;
        private readonly SymbolHelper outputMeter;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BinRendBlock");
        /// <summary>
        /// The renderer is kept in the inherited messageList field. The "as" cast yields null when
        /// nothing is allocated, so every caller checks for null.
        /// </summary>
        private BinauralRendererProcess RendererProcess
        {
            get { return messageList as BinauralRendererProcess; }
            set { messageList = value; }
        }

        public ProcessResolver(AssignerRegularity regularity, int port, AutoSection section, EffectsRackType rackType)
            : base(regularity, port, section, LedColourType.Orange, false, false)
        { 
			// Only the three binaural rack types are accepted. Large falls to the default branch,
			// so Small gives 4 outputs, Medium 8 and Large 12.
			PriroraAssert.Assert(rackType == EffectsRackType.BinauralRendererSmall || rackType == EffectsRackType.BinauralRendererMedium || rackType == EffectsRackType.BinauralRendererLarge);
			switch (rackType)
            {
                case EffectsRackType.BinauralRendererSmall:
                    outputCount = 4;
                    break;
                case EffectsRackType.BinauralRendererMedium:
                    outputCount = 8;
                    break;
                default:
                    outputCount = 12;
                    break;
            }
			// Inputs always equal outputs, so NumInputs and NumOutputs report the same count.
			inputCount = outputCount;

            AddGroupAwareFunction();

            string rackTypeName = Enum.GetName(typeof(EffectsRackType), rackType);

            StoreFunction(lfeGain = new BuilderSettings(rackTypeName + ".LfeGain", regularity, port, 0, this));
            StoreFunction(lfeMute = new TextFileQueue(rackTypeName + ".LfeMute", regularity, port, 0, this));
            StoreAssignerFunction(inputMeter = new SymbolHelper(rackTypeName + ".InputMeter", regularity, port, 0, 0, 12));
            StoreAssignerFunction(outputMeter = new SymbolHelper(rackTypeName + ".OutputMeter", regularity, port, 0, 12, 2));
            SelectDrive(rackTypeName + "In", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction(rackTypeName + "Reset");

            // Passing null marks the LFE gain and mute invalid until a format containing a Sub
            // component arrives.
            UpdateLfeValidity(null);

            // Only the master subscribes to format changes; slaves are updated through the
            // master's loop in UpdateFormat.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                CallWhenFormatInfoReady(OnFormatInfoReady);
            }
        }

        protected override void DisposeMenu()
		{
			// The lock serialises allocation with SaveFunction, UpdateInputFormat and
			// ShowBookmark, which read or replace the same field.
			lock (cancelList)
            {
                RendererProcess = DspEngine.AddCommand.BinauralRenderers.Allocate();
            }
        }
        protected override void SaveFunction()
		{
			lock (cancelList)
            {
                if (RendererProcess != null)
				{
					DspEngine.AddCommand.BinauralRenderers.Free(RendererProcess);
					// Clearing the field makes later updates skip the DSP and stops a second Free
					// of the same renderer.
					RendererProcess = null;
                }
            }
        }

        private void OnFormatInfoReady()
        {
            if (FormatInfo != null)
            {
                // The subscription needs FormatInfo, but UpdateFormat runs either way because it
                // copes with a null FormatInfo.
                FormatInfo.FormatChangedEvent += OnFormatChanged;
            }

            UpdateFormat();
        }

        private void OnFormatChanged(FormatChangeType changeType)
        {
            UpdateFormat();
        }

        private void UpdateFormat()
        {
			// With no FormatInfo or no format, nothing is updated and nothing is traced.
			Format format = FormatInfo?.GetFormat();

			if (format != null)
			{
				BinauralRendererInputFormat? inputFormat = null;
	
				switch (format.DisplayName)
				{
	                case "4.0":
	                    inputFormat = BinauralRendererInputFormat.Standard40;
	                    break;
	                case "4.0.4":
	                    inputFormat = BinauralRendererInputFormat.Standard404;
	                    break;
	                case "5.1":
	                    inputFormat = BinauralRendererInputFormat.Standard51;
	                    break;
	                case "5.1.2":
	                    inputFormat = BinauralRendererInputFormat.Standard512;
	                    break;
	                case "5.1.4":
	                    inputFormat = BinauralRendererInputFormat.Standard514;
	                    break;
	                case "7.1":
	                    inputFormat = BinauralRendererInputFormat.Standard71;
	                    break;
	                case "7.1.2":
	                    inputFormat = BinauralRendererInputFormat.Standard712;
	                    break;
	                case "7.1.4":
	                    inputFormat = BinauralRendererInputFormat.Standard714;
	                    break;
				}
	
				// For example, "7.1.4" becomes Standard714 and is applied to this block, then to
				// each slave. A name outside the eight cases leaves the value null and is only
				// traced.
				if (inputFormat != null)
				{
					UpdateInputFormat(inputFormat.Value);
	                UpdateMeters(format);
	                UpdateLfeValidity(format);

					foreach (ProcessResolver slave in SlaveBlocks)
					{
						slave.UpdateInputFormat(inputFormat.Value);
						slave.UpdateMeters(format);
						slave.UpdateLfeValidity(format);
					}
				}
				else
				{
					trace.TraceEvent(TraceEventType.Error, 0, $"Binaural Renderer {Regularity} {Regular} has been given an unsupported format \"{format.DisplayName}\"");
				}
			}
        }
        private Format GetFormat()
        {
            // A slave has no format of its own and reads its master's. A missing master, or a
            // master without FormatInfo, gives null.
            ProcessResolver blockWithFormatInfo = AssignerRegularityHelper.IsSlaveRegularity(Regularity) ? MasterBlock : this;

            if (blockWithFormatInfo == null)
            {
                return null;
            }
            else
            {
                return blockWithFormatInfo.FormatInfo?.GetFormat();
            }
        }

        public void RemoveIcon()
        {
            // Goes through GetFormat, so a slave refreshes its meters from its master's current
            // format.
            UpdateMeters(GetFormat());
        }

        private void UpdateMeters(Format format)
        {
            // Meters are attached against a slave block: a slave uses itself and a master uses its
            // first slave. A master with no slaves, or a block of neither regularity, attaches
            // nothing.
            ProcessResolver thisBlockWithFormatInfo = AssignerRegularityHelper.IsSlaveRegularity(Regularity) ? this : AssignerRegularityHelper.IsMasterRegularity(Regularity) ? SlaveBlocks.FirstOrDefault() : null;

            if (thisBlockWithFormatInfo != null)
            {
                var processors = format?.FormatComponents;

                // A null format leaves the input meter as it was, while the output meter is always
                // set to the stereo components.
                if (processors != null)
                {
                    inputMeter.AttachPlugin(thisBlockWithFormatInfo, processors);
                }
                outputMeter.AttachPlugin(thisBlockWithFormatInfo, StandardFormats.StereoFormat.FormatComponents);
            }
        }
        private void UpdateLfeValidity(Format format)
        {
            // A null format, or one with no Sub component, marks both LFE controls invalid.
            bool lfeFlag = format != null && format.FormatComponents.Any(component => component.ComponentType == FormatComponentType.Sub);

            lfeGain.GenericAssignerFunction.SetValidity(lfeFlag);
            lfeMute.GenericAssignerFunction.SetValidity(lfeFlag);
        }

    private void UpdateInputFormat(BinauralRendererInputFormat inputFormat)
        {
            // The lock keeps the renderer from being freed between the null check and the write.
            lock (cancelList)
            {
                if (RendererProcess != null)
                {
                    RendererProcess.InputFormat = inputFormat;
                    trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateInputFormat called for \"{Regularity} {Regular}\"." +
                                                                $"Set DSP value InputFormat={RendererProcess.InputFormat}");

                }
            }
        }

        public void ShowBookmark()
        {
            lock (cancelList)
            {
                if (RendererProcess != null)
                {
                    // Mute takes priority and forces a gain of zero. Otherwise the stored dB value
                    // is converted to a linear gain for the DSP.
                    RendererProcess.LfeGain = lfeMute.CurrentBoolValue.BoolValue ? 0.0F : (float)ProcessingBlockUtils.DBToGain(lfeGain.CurrentRealValue.RealValue);
                    trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateLfeGain called for \"{Regularity} {Regular}\"." +
                                                                $"Set DSP value LfeGain={RendererProcess.LfeGain}");
                }
            }
        }

        public override int NumInputs => inputCount;

        public override int NumOutputs => outputCount;

        /// <summary>
        /// Re-queried on every access, keeping only blocks of this class from the grouping
        /// function.
        /// </summary>
        private IEnumerable<ProcessResolver> SlaveBlocks => GroupingAwareFunction.GetSlaveBlocks().OfType<ProcessResolver>();

        /// <summary>
        /// The first grouped master of this class, or null when there is none.
        /// </summary>
        private ProcessResolver MasterBlock => GroupingAwareFunction.GetMasterBlocks().OfType<ProcessResolver>().FirstOrDefault();
    }
}
