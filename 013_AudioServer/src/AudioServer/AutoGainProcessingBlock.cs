/*
 * Exposes a multi-channel automatic gain stage as a set of assignable control functions and
 * forwards their values to a DSP process object. Each control function holds a reference to the
 * block. When its value must reach hardware, its UpdateHardware calls the matching Update method
 * on the block, which reads the function's current value and writes it to the process. The block
 * allocates that process in DisposeMenu and frees it in SaveFunction. Every write checks for a
 * null process under the lock on cancelList, so values changed while no process exists stay only
 * in the functions. Sample-rate changes reach the process through a ValueChanged subscription on
 * the settings viewer.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.RalneRen.Platform.SettingsViewer;


namespace AudioServer
{
    #region ProcessingBlockFunction

    #region BoolGenericFunctionsForAutoGainChannel

    /// <summary>
    /// Per-channel on/off switch with the single legend "In". Its value is kept in snapshots of the
    /// block's AutoSection and grouped through a relative master/slave grouping.
    /// </summary>
    class AutoGainChannelInStateFunction : BoolGenericFunction
    {
        /// <summary>
        /// Shared static default, so every instance starts from the False value.
        /// </summary>
        private readonly static BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        public AutoGainChannelInStateFunction(string name, int regular, AssignerRegularity regularity, int index, int channel, AutoGainProcessingBlock block)
            : base(DefaultValue)
        {
            // The assigner, storage and grouping parts are installed together, and each receives
            // this function as its owner; the storage reads block.AutoSection, so the block must
            // already hold its AutoSection when this constructor runs.
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, InLegends, this),
                         new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                         new BoolRelativeMasterSlaveGenericGrouping(this));
            _block = block;
            _channel = channel;
        }
        private readonly AutoGainProcessingBlock _block;
        private readonly int _channel;
        private readonly static String[] InLegends = { "In" };
        /// <summary>
        /// The block reads CurrentBoolValue itself rather than taking it as an argument, so only
        /// the channel number is passed.
        /// </summary>
        protected override void UpdateHardware()
        {
            AutoGainProcessingBlock.Log.TraceEvent(TraceEventType.Verbose, 0, "AutoGainChannelInStateFunction: Update Hardware called with value {0}", CurrentBoolValue);
            _block.UpdateChannelInState(_channel);
        }
    }
    #endregion

    #region BoolGenericFunctionsForAutoGainMute

    /// <summary>
    /// Per-channel mute switch; unlike the in-state switch it uses the standard mute legends and a
    /// link-to-master grouping instead of a relative one.
    /// </summary>
    class AutoGainChannelMuteFunction : BoolGenericFunction
    {
        public AutoGainChannelMuteFunction(string name, int regular, AssignerRegularity regularity, int index, int channel, AutoGainProcessingBlock block)
            : base(BoolValueEventArgs.False)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, StandardLegends.MuteLegends, this),
                         new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                         new LinkToMasterSlaveGenericGrouping(this));
            _block = block;
            _channel = channel;
        }
        private readonly AutoGainProcessingBlock _block;
        private readonly int _channel;
        protected override void UpdateHardware()
        {
            AutoGainProcessingBlock.Log.TraceEvent(TraceEventType.Verbose, 0, "AutoGainChannelMuteFunction: Update Hardware called with value {0}", CurrentBoolValue);
            _block.UpdateChannelMute(_channel);
        }
    }

    #endregion

    #region RealGenericFunctionsForAutoGainPostGain

    /// <summary>
    /// One output gain knob for the whole block, so it carries no channel number and its
    /// UpdateHardware calls the parameterless UpdatePostGain.
    /// </summary>
    class AutoGainPostGainFunction : RealGenericFunction
    {
        private readonly static RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);
        private readonly AutoGainProcessingBlock _block;
        /// <summary>
        /// Default 0.0 and the pair -24.0, 24.0 go to the base constructor; UpdatePostGain treats
        /// the current value as decibels.
        /// </summary>
        public AutoGainPostGainFunction(string name, int regular, AssignerRegularity regularity, int index, AutoGainProcessingBlock block)
            : base(DefaultValue, -24.0, 24.0, Double.NaN, Double.NaN, false)
        {
            _block = block;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsGain, StandardLegends.FxOutputGainLegends, this),
                         new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection, null),
                         new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        protected override void UpdateHardware()
        {
            AutoGainProcessingBlock.Log.TraceEvent(TraceEventType.Verbose, 0, "AutoGainPostGainFunction: Update Hardware called with value {0}", CurrentRealValue);
            _block.UpdatePostGain();
        }
    }

    #endregion

    #region RealGenericFunctionsForAutoGainPreGain

    /// <summary>
    /// Per-channel input gain knob with the same default and pair as the post gain, shown with the
    /// weight legends and using offset snapshot storage and offset relative grouping.
    /// </summary>
    class AutoGainPreGainFunction : RealGenericFunction
    {
        private readonly static RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);
        public AutoGainPreGainFunction(string name, int regular, AssignerRegularity regularity, int index, int channel, AutoGainProcessingBlock block)
            : base(DefaultValue, -24.0, 24.0, Double.NaN, Double.NaN, false)
        {
            _block = block;
            _channel = channel;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsGain, StandardLegends.FxWeightLegends, this),
                        new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection, null),
            new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        private readonly AutoGainProcessingBlock _block;
        private readonly int _channel;
        protected override void UpdateHardware()
        {
            AutoGainProcessingBlock.Log.TraceEvent(TraceEventType.Verbose, 0, "AutoGainPreGainFunction: Update Hardware called with value {0}", CurrentRealValue);
            _block.UpdatePreGain(_channel);
        }
    }
    #endregion

    #endregion

    /// <summary>
    /// Owns the per-channel and block-wide functions plus 24 meters, and turns their values into
    /// writes on the allocated AutoGainProcess.
    /// </summary>
    class AutoGainProcessingBlock : BitmapSettings , MemoryQueue
    {
        /// <summary>
        /// Creates 24 of each per-channel function whatever numChannels is; numChannels only feeds
        /// NumInputs, NumOutputs and NumUsedChans. With the default prefix, the 24 pre-gain
        /// functions all share the name "AutoGainPreGain" and differ by index 0 to 23. The
        /// constructor ends by subscribing OnSampleRateChanged.
        /// </summary>
        public AutoGainProcessingBlock(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.Orange, int numChannels = 24, String prefix = "AutoGain")
            : base(regularity, regular, autoSection, ledColour, false, false)
        {
            _preGainFunctions = new AutoGainPreGainFunction[24];
            _channelInFunctions = new AutoGainChannelInStateFunction[24];
            _channelMuteFunctions = new AutoGainChannelMuteFunction[24];
            _meterFunctions = new GroupAwareMeterAssignerFunction[24];
            _numChannels = numChannels;
            for (int i = 0; i < 24; i++)
            {
                // Index and channel are both i, so a function's assigner index equals the array
                // slot its Update method later reads.
                StoreFunction(_preGainFunctions[i] = new AutoGainPreGainFunction(prefix + "PreGain", regular, regularity, i, i, this));
                StoreFunction(_channelInFunctions[i] = new AutoGainChannelInStateFunction(prefix + "ChannelIn", regular, regularity, i, i, this));
                StoreFunction(_channelMuteFunctions[i] = new AutoGainChannelMuteFunction(prefix + "ChannelMute", regular, regularity, i, i, this));
            }
            // The block-wide post gain, attack and release functions each take index 0.
            StoreFunction(_postGainFunction = new AutoGainPostGainFunction(prefix + "PostGain", regular, regularity, 0, this));
            StoreFunction(_attackFunction = new AspectTree(prefix + "Attack", regular, regularity, 0, this));
            StoreFunction(_releaseFunction = new AutoGainReleaseFunction(prefix + "Release", regular, regularity, 0, this));
            SelectDrive(prefix + "In", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction(prefix + "Reset");
            AddGroupAwareFunction();
            // Meters are registered through StoreAssignerFunction after every other function, each
            // bound to its own channel i.
            for (int i = 0; i < 24; i++)
            {
                StoreAssignerFunction(_meterFunctions[i] = new SolutionList(prefix + "Meter", regularity, regular, i, this, null, i, DisplayAs.DisplayAsMeter));
            }
            ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += this.OnSampleRateChanged;
        }
        public static readonly SeverityTraceSource Log = new SeverityTraceSource("AutoGainBlock");
        /// <summary>
        /// Views messageList as an AutoGainProcess; if messageList holds another type the getter
        /// yields null and every Update method skips its write.
        /// </summary>
        private AutoGainProcess TheProcess { get { return messageList as AutoGainProcess; } set { messageList = value; } }
        private readonly AutoGainPreGainFunction[] _preGainFunctions;
        private readonly AutoGainChannelInStateFunction[] _channelInFunctions;
        private readonly AutoGainChannelMuteFunction[] _channelMuteFunctions;
        private readonly AutoGainPostGainFunction _postGainFunction;
        private readonly AspectTree _attackFunction;
        private readonly AutoGainReleaseFunction _releaseFunction;
        private readonly GroupAwareMeterAssignerFunction[] _meterFunctions;
        /// <summary>
        /// Both counts report the constructor's numChannels, not the fixed 24 function slots.
        /// </summary>
        public override int NumOutputs { get { return _numChannels; } }
        public override int NumInputs { get { return _numChannels; } }
        /// <summary>
        /// Allocates a fresh process and writes the channel count, all under the lock that guards
        /// every DSP write. The handler is removed and then added, so it stays subscribed exactly
        /// once even though the constructor already subscribed it.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                TheProcess = DspEngine.AddCommand.AutoGains.Allocate();
                UpdateNumUsedChans();
                ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged -= this.OnSampleRateChanged;
                ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += this.OnSampleRateChanged;
            }
        }
        /// <summary>
        /// Frees the process if one is held and clears the reference, so later Update calls find
        /// null and do nothing. It also drops the sample-rate subscription.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (TheProcess != null)
                    DspEngine.AddCommand.AutoGains.Free(TheProcess);
                TheProcess = null;
                ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged -= this.OnSampleRateChanged;
            }
        }
        /// <summary>
        /// Asks each of the 24 meters to refresh its source information.
        /// </summary>
        void MemoryQueue.RemoveIcon()
        {
            for (int c = 0; c < 24; ++c)
                _meterFunctions[c].UpdateMeterSourceInfo();
        }
        //Methods for updating DSP
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            SampleRateAware_OnChanged();
        }
        private readonly int _numChannels;
        /// <summary>
        /// Reads the rate from the same settings object whose ValueChanged event drives
        /// OnSampleRateChanged.
        /// </summary>
        protected double GetSampleRate() { return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate(); }
        /// <summary>
        /// Writes only the sample rate, through the ISampleRateAwareProcess view of the process; no
        /// gain or timing parameters are re-sent here.
        /// </summary>
        public void SampleRateAware_OnChanged()
        {
            lock (cancelList)
            {
                // TheProcess is derived from messageList, so it is null whenever messageList is
                // null; the second test also excludes a messageList of another type.
                if ((messageList != null) && (TheProcess != null))
                {
                    double sampleRate = GetSampleRate();
                    ((ISampleRateAwareProcess)this.TheProcess).SampleRate = sampleRate;
                    Log.TraceEvent(TraceEventType.Verbose, 0, String.Format(
                        "AutoGainProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}",
                        Regularity, Regular, sampleRate));
                }
            }
        }
        /// <summary>
        /// Pushes the current in-state of one channel. The channel must be 0 to 23, because it
        /// indexes the fixed 24-slot array.
        /// </summary>
        public void UpdateChannelInState(int channel)
        {
            lock (cancelList)
            {
                if (TheProcess != null)
                {
                    bool channelInState = this._channelInFunctions[channel].CurrentBoolValue.BoolValue;
                    this.TheProcess.SetChannelInState(channel, channelInState);
                    AutoGainProcessingBlock.Log.TraceEvent(TraceEventType.Verbose, 0, string.Format("AutoGainProcessingBlock.UpdateChannelInState(channel={0}) called for \"{1} {2}\". Written DSP value channelInState={3}", channel, this.Regularity, this.Regular, channelInState));
                }
            }
        }
        /// <summary>
        /// Same pattern as UpdateChannelInState, using the mute function of the given channel.
        /// </summary>
        public void UpdateChannelMute(int channel)
        {
            lock (cancelList)
            {
                if (TheProcess != null)
                {
                    bool channelMute = _channelMuteFunctions[channel].CurrentBoolValue.BoolValue;
                    this.TheProcess.SetChannelMute(channel, channelMute);
                    AutoGainProcessingBlock.Log.TraceEvent(TraceEventType.Verbose, 0, string.Format("AutoGainProcessingBlock.UpdateChannelMute(channel={0}) called for \"{1} {2}\". Written DSP value channelMute={3}", channel, this.Regularity, this.Regular, channelMute));
                }
            }
        }
        /// <summary>
        /// Converts the knob's decibel value to a gain factor with DBToGain and narrows it to float
        /// before writing it for that channel.
        /// </summary>
        public void UpdatePreGain(int channel)
        {
            lock (cancelList)
            {
                if (TheProcess != null)
                {
                    float preGain = (float)ProcessingBlockUtils.DBToGain(this._preGainFunctions[channel].CurrentRealValue.RealValue);
                    this.TheProcess.SetPreGain(channel, preGain);
                    AutoGainProcessingBlock.Log.TraceEvent(TraceEventType.Verbose, 0, string.Format("AutoGainProcessingBlock.UpdatePreGain(channel={0}) called for \"{1} {2}\". Written DSP value preGain={3}", channel, this.Regularity, this.Regular, preGain));
                }
            }
        }
        /// <summary>
        /// Same conversion as UpdatePreGain, applied to the single post-gain function and written
        /// to the block-wide PostGain property.
        /// </summary>
        public void UpdatePostGain()
        {
            lock (cancelList)
            {
                if (TheProcess != null)
                {
                    float postGain = (float)ProcessingBlockUtils.DBToGain(this._postGainFunction.CurrentRealValue.RealValue);
                    this.TheProcess.PostGain = postGain;
                    Log.TraceEvent(TraceEventType.Verbose, 0, String.Format(
                        "AutoGainProcessingBlock.UpdatePostGain() called for \"{0} {1}\". Written DSP value postGain={2}",
                        Regularity, Regular, postGain));
                }
            }
        }
        /// <summary>
        /// Writes the constructor's channel count; for example a block built with numChannels 8
        /// reports 8 used channels while still holding 24 functions of each kind.
        /// </summary>
        public void UpdateNumUsedChans()
        {
            lock (cancelList)
            {
                if (TheProcess != null)
                {
                    this.TheProcess.NumUsedChans = _numChannels;
                    Log.TraceEvent(TraceEventType.Verbose, 0, String.Format(
                        "AutoGainProcessingBlock.UpdateNumUsedChans() called for \"{0} {1}\". Written DSP value numUsedChans={2}",
                        Regularity, Regular, _numChannels));
                }
            }
        }
        /// <summary>
        /// The attack value is written as milliseconds without conversion, only narrowed from
        /// double to float.
        /// </summary>
        public void UpdateAttack()
        {
            lock (cancelList)
            {
                if (TheProcess != null)
                {
                    float attackMs = (float)this._attackFunction.CurrentRealValue.RealValue;
                    this.TheProcess.AttackMs = attackMs;
                    Log.TraceEvent(TraceEventType.Verbose, 0, String.Format(
                        "AutoGainProcessingBlock.UpdateAttack() called for \"{0} {1}\". Written DSP value AttackMs={2}",
                        Regularity, Regular, attackMs));
                }
            }
        }
        /// <summary>
        /// Like UpdateAttack, the release value goes to ReleaseMs as a float with no unit
        /// conversion.
        /// </summary>
        public void UpdateRelease()
        {
            lock (cancelList)
            {
                if (TheProcess != null)
                {
                    float releaseMs = (float)this._releaseFunction.CurrentRealValue.RealValue;
                    this.TheProcess.ReleaseMs = releaseMs;
                    Log.TraceEvent(TraceEventType.Verbose, 0, String.Format(
                        "AutoGainProcessingBlock.UpdateRelease() called for \"{0} {1}\". Written DSP value ReleaseMs={2}",
                        Regularity, Regular, releaseMs));
                }
            }
        }
    }

    #region RealGenericFunctionsForAutoGainRelease

    /// <summary>
    /// Block-wide release time knob, displayed as time with the dynamics release legends. It uses
    /// offset snapshot storage and link-to-master grouping.
    /// </summary>
    class AutoGainReleaseFunction : RealGenericFunction
    {
        /// <summary>
        /// Default of 250.0, which UpdateRelease writes as milliseconds.
        /// </summary>
        private readonly static RealValueEventArgs DefaultValue = new RealValueEventArgs(250.0);

        /// <summary>
        /// The pair 10.0 and 1200.0 is handed to the base constructor along with the default.
        /// </summary>
        public AutoGainReleaseFunction(string name, int regular, AssignerRegularity regularity, int index, AutoGainProcessingBlock block)
            : base(DefaultValue, 10.0, 1200.0, Double.NaN, Double.NaN, false)
        {
            _block = block;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsTime, StandardLegends.DynReleaseLegends, this),
                         new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection, null),
                         new LinkToMasterSlaveGenericGrouping(this));
        }
        private readonly AutoGainProcessingBlock _block;
        /// <summary>
        /// Unlike the other functions it writes no trace itself; UpdateRelease logs the value once
        /// it is written.
        /// </summary>
        protected override void UpdateHardware()
        {
            _block.UpdateRelease();
        }
    }
    #endregion
}
