/*
 * Builds the control side of a BBC PPM meter block with two inputs and two outputs, plus two LFE
 * gain and mute functions owned by ProcessResolver. AddinTable creates one meter function for each
 * metered value of the process, an S+20 switch, two M/S view switches and a read-only leg count.
 * It allocates and frees the DSP process under cancelList. The M3 gain comes from the default
 * fold-down panner. It is read at construction, whenever the default gains change, and right after
 * allocation, and it is written only when a process exists. Once format information is available,
 * format changes update the leg count and the output validity of the switches and meters.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// Meter block. Its process is reached through BbcPpm, which wraps messageList, and every use
    /// of the process is guarded by cancelList.
    /// </summary>
    class AddinTable : BitmapSettings, MemoryQueue
    {
        public AddinTable(AssignerRegularity regularity, int regular, AutoSection autoSection)
            :
            base(regularity, regular, autoSection, LedColourType.NotSet | LedColourType.Yellow,
               false, false)
        {
            // Meter i is given i both as its function index and as its metered-value index. The
            // count follows the BbcPpmMeteredValue enum, so adding an enum member adds a meter.
            this.meterFunctions = new List<SingleSlaveGroupAwareMeterAssignerFunction>();
            // Must come before the loop, because each meter is constructed with
            // GroupingAwareFunction.
            base.AddGroupAwareFunction();
            for (int i = 0; i < NumMeteredValues; i++)
            {
                meterFunctions.Add(new SingleSlaveGroupAwareMeterAssignerFunction("BbcPpmMeter", regularity, regular,
                                                        i, this, GroupingAwareFunction, i));
            }

            foreach (SingleSlaveGroupAwareMeterAssignerFunction meterFunction in this.meterFunctions)
            {
                StoreAssignerFunction(meterFunction);
            }

            StoreFunction(s20Function = new TemplateStack("BbcPpmS20", regularity, regular, 0, this));
            StoreFunction(meterBridgeShowMsFunction = new CommandScope("BbcPpmMeterBridgeShowMS", regularity, regular, 0, this));
            StoreFunction(smallScreenShowMsFunction = new CommandScope("BbcPpmSmallScreenShowMS", regularity, regular, 0, this));

            // The leg count starts at 0 and is set to the real value by UpdateNumLegs.
            StoreAssignerFunction(numLegsFunction = new ReadonlyIntAssignerFunction("BbcPpmNumLegs", regularity, regular, 0, 0));

            // The InvertSwitch instance is not kept. Its L/R legends are the inverted labels of
            // the M/S meter bridge switch.
            new InvertSwitch(meterBridgeShowMsFunction.GenericAssignerFunction.Id, "BbcPpmMeterBridgeShowMS.invert",
                             new[] { "L/R", "View L/R" }, false);

            // Links the S+20 switch and the small-screen M/S switch under the combined id
            // BbcPpmS20.SmallScreen.
            new TwoToOneSwitch(new NetworkFunctionId(CommonFunctionIds.NoFunctionId),
                               new NetworkFunctionId("BbcPpmS20", regularity, regular, 0, AssignerFunctionLocation.Here),
                               new FunctionId("BbcPpmS20.SmallScreen", regularity, regular, 0),
                               new NetworkFunctionId("BbcPpmSmallScreenShowMS", regularity, regular, 0, AssignerFunctionLocation.Here));

            Singleton<DefaultFolddownDefaultXyPanner>.Instance.DefaultGainsChanged += OnDefaultGainsChanged;
            // The M3 gain is read once here and then again on every default gains change. No
            // process is allocated yet at this point, so the initial write is made when the
            // process is allocated.
            UpdateM3Gain();

            AddResetFunction("BbcPpmReset");

            SelectDrive("BbcPpmIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            windowToken.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid);

            // OnFormatInfoReady is deferred until format info exists, because it subscribes to
            // FormatChangedEvent on that object.
            CallWhenFormatInfoReady(OnFormatInfoReady);
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("BbcPpmBlock");

        BbcPpmProcess BbcPpm
        {
            get { return messageList as BbcPpmProcess; }
            set { messageList = value; }
        }
        /// <summary>
        /// Counts the enum's names, so the count is one per enum member.
        /// </summary>
        static readonly int NumMeteredValues = Enum.GetNames(typeof(BbcPpmProcess.BbcPpmMeteredValue)).Length;
        readonly List<SingleSlaveGroupAwareMeterAssignerFunction> meterFunctions;
        readonly TemplateStack s20Function;

        readonly ReadonlyIntAssignerFunction numLegsFunction;

        readonly CommandScope meterBridgeShowMsFunction;
        readonly CommandScope smallScreenShowMsFunction;

        /// <summary>
        /// M3 is written after the lock is released, because UpdateM3Gain takes cancelList itself.
        /// This first write is needed because the gain read during construction found no process to
        /// write to.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                BbcPpm = DspEngine.AddCommand.BbcPpms.Allocate();
            }
            UpdateM3Gain();
        }

        /// <summary>
        /// Only an allocated process is returned to the pool. The field is then set to null, so
        /// CleanImage and UpdateM3Gain stop writing.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (BbcPpm != null)
                {
                    DspEngine.AddCommand.BbcPpms.Free(BbcPpm);
                    BbcPpm = null;
                }
            }
        }


        /// <summary>
        /// Asks every meter function to refresh its meter source information.
        /// </summary>
        public void RemoveIcon()
        {
            foreach (SingleSlaveGroupAwareMeterAssignerFunction meterFunction in meterFunctions)
            {
                meterFunction.UpdateMeterSourceInfo();
            }
        }

        void OnDefaultGainsChanged(object sender, EventArgs e)
        {
            UpdateM3Gain();
        }

        /// <summary>
        /// Subscribes to format changes and also calls UpdateNumLegs at once, so the leg count and
        /// validity are set before the first change.
        /// </summary>
        void OnFormatInfoReady()
        {
            var formatInfo = FormatInfo;
            if (formatInfo != null)
            {
                formatInfo.FormatChangedEvent += OnFormatChanged;
                UpdateNumLegs();
            }
        }

        void OnFormatChanged(FormatChangeType changeType)
        {
            UpdateNumLegs();
        }

        /// <summary>
        /// Sends the format's leg count to the read-only function, then applies the matching output
        /// validity.
        /// </summary>
        void UpdateNumLegs()
        {
            var formatInfo = FormatInfo;
            if (formatInfo != null)
            {
                int numLegs = formatInfo.NumLegs;
                numLegsFunction.SendValue(numLegs);

                UpdateOutputValidity(numLegs);
            }
        }


        /// <summary>
        /// Writes the S+20 switch state to the process. Both M/S switches call this as well, so
        /// changing either one rewrites S20.
        /// </summary>
        public void CleanImage()
        {
            lock (cancelList)
            {
                if (BbcPpm != null)
                {
                    bool s20 = s20Function.CurrentBoolValue.BoolValue;
                    BbcPpm.SetS20(s20);

                    trace.TraceEvent(TraceEventType.Verbose, 0,
                                                           "UpdateS20 called for \"{0} {1}\". Set DSP value S20={2}",
                                                           Regularity, Regular,
                                                           s20);
                }
            }
        }

        /// <summary>
        /// The gain is the default panner gain from the first stereo component to the first mono
        /// component. It is computed outside the lock, and only the write is guarded.
        /// </summary>
        void UpdateM3Gain()
        {
            double m3Gain = Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(StandardFormats.StereoFormat.FormatComponents.FirstOrDefault(),
                                                                                       StandardFormats.MonoFormat.FormatComponents.FirstOrDefault());

            lock (cancelList)
            {
                if (BbcPpm != null)
                {
                    BbcPpm.SetM3(m3Gain);
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                                                           "UpdateM3Gain called for \"{0} {1}\". Set DSP value M3={2}",
                                                           Regularity, Regular,
                                                           m3Gain);
                }
            }
        }

        /// <summary>
        /// Only 1 or 2 legs are expected, as the assert requires.
        /// </summary>
        void UpdateOutputValidity(int numLegs)
        {
            PriroraAssert.Assert(numLegs == 2 || numLegs == 1);

            OutputValidity outputValidity = numLegs == 1 ? OutputValidity.OutputValid : OutputValidity.OutputValid;
            s20Function.GenericAssignerFunction.SetOutputValidity(outputValidity);
            meterBridgeShowMsFunction.GenericAssignerFunction.SetOutputValidity(outputValidity);
            smallScreenShowMsFunction.GenericAssignerFunction.SetOutputValidity(outputValidity);

            // The loop starts at 1, so meter function 0 keeps its validity while every later meter
            // receives the new one.
            for (int i = 1; i < meterFunctions.Count; i++)
            {
                meterFunctions[i].SetOutputValidity(outputValidity);
            }
        }
    }

    /// <summary>
    /// S+20 switch, off by default. It stores snapshots in the block's AutoSection and links to the
    /// master in a group.
    /// </summary>
    class TemplateStack : BoolGenericFunction
    {
        private static readonly string[] Legends = { "S+20", "S +20dB", "Side +20dB" };
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        readonly AddinTable owner;

        public TemplateStack(string name, AssignerRegularity regularity, int regular,
                                               int index, AddinTable bbcPpm)
            : base(DefaultValue, false)
        {
            owner = bbcPpm;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular,
                                         index,
                                             Legends, this),
                                                        new SnapshotStorageGenericStorage(this, bbcPpm.AutoSection),
                                                        new LinkToMasterSlaveGenericGrouping(this));

        }

        protected override void UpdateHardware()
        {
            owner.CleanImage();
        }
    }

    /// <summary>
    /// M/S view switch, off by default. The block creates two of them: one for the meter bridge and
    /// one for the small screen.
    /// </summary>
    class CommandScope : BoolGenericFunction
    {
        private static readonly string[] Legends = { "M/S", "View M/S" };
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        readonly AddinTable owner;

        public CommandScope(string name, AssignerRegularity regularity, int regular,
                                               int index, AddinTable bbcPpm)
            : base(DefaultValue, false)
        {
            owner = bbcPpm;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular,
                                         index,
                                             Legends, this),
                                                        new SnapshotStorageGenericStorage(this, bbcPpm.AutoSection),
                                                        new LinkToMasterSlaveGenericGrouping(this));


        }

        protected override void UpdateHardware()
        {
            owner.CleanImage();
        }
    }

    /// <summary>
    /// LFE gain knob with a default of -6, shown as a gain. Each change calls ShowBookmark on the
    /// owning ProcessResolver.
    /// </summary>
    class BuilderSettings : RealGenericFunction
    {
        private static readonly string[] Legends = { "Gain", "LFE Gain" };
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(-6);
        readonly ProcessResolver owner;

        public BuilderSettings(string name, AssignerRegularity regularity, int regular, int index,
                                           ProcessResolver block)
            : base(DefaultValue, -10000, 0, -85, double.NaN, false)      
        {
            owner = block;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular,
                                         index, DisplayAs.DisplayAsGain, Legends, this, false), new OffsetRealSnapshotStorageGenericStorage(
                                                      this, owner.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }



        protected override void UpdateHardware()
        {
            owner.ShowBookmark();
        }
    }

    /// <summary>
    /// LFE mute switch, off by default. Its base colour is cleared to NotSet after the assigner
    /// function exists, and each change calls ShowBookmark on the owning ProcessResolver.
    /// </summary>
    class TextFileQueue : BoolGenericFunction
    {
        private static readonly string[] Legends = { "Mute", "LFE Mute" };
        readonly ProcessResolver owner;

        public TextFileQueue(string name, AssignerRegularity regularity, int regular,
                                           int index, ProcessResolver block)
            : base(BoolValueEventArgs.False, false)      
        {
            owner = block;

            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular,
                                         index, Legends, this), new SnapshotStorageGenericStorage(this, owner.AutoSection),
                                                        new LinkToMasterSlaveGenericGrouping(this));

            (GenericAssignerFunction).SetBaseColour(LedColourType.NotSet);
        }

        protected override void UpdateHardware()
        {
            owner.ShowBookmark();
        }
    }
}
