using System;
using System.Xml.Serialization;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TalbeVik;

namespace AudioServer
{
    /// <summary>
    /// AutoGain processing block with 24 fixed channel slots, each with a pre-gain, an in switch, a
    /// mute and a meter, plus one post gain, attack and release. All writes to the DSP happen under
    /// previousSession and are skipped while no DSP object exists.
    /// </summary>
    internal class EmulatorDictionary : ControlInfo, PackageStack
    {
        private PRIRORA.AudioEngineLib.AutoGainProcess ProcessNode
        {
            get
            {
                // The `as` cast returns null if the stored object is not an AutoGainProcess, and
                // every writer treats null as "no DSP object".
                return wrapperEnabled as PRIRORA.AudioEngineLib.AutoGainProcess;
            }
            set
            {
                wrapperEnabled = value;
            }
        }
        public override int NumOutputs
        {
            // The input and output counts both come from the constructor's channel count, not from
            // the 24 slots in the arrays.
            get => colorList;
        }
        public override int NumInputs
        {
            get => colorList;
        }
        /// <summary>
        /// Create the DSP object in a thread-safe manner.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                // EditBookmark is called right after allocation while the lock is still held, so
                // the new object gets its channel count before any other write can reach it.
                ProcessNode = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AutoGains.Allocate();
                EditBookmark();
            }
        }

        /// <summary>
        /// Destroy the DSP object in a thread-safe manner.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                // Free is only called for an allocated object, so destroying twice is harmless.
                // After that, every writer sees null and skips.
                if (ProcessNode != null)
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AutoGains.Free(ProcessNode);
                ProcessNode = null;
            }
        }

        /// <summary>
        /// An implementation of the interface method of the same name to support meter source updates.
        /// </summary>
        void PackageStack.DisableDatabase()
        {
            // Covers all 24 meter slots, even when fewer channels are in use.
            for (int i = 0; i < 24; i++)
                currentUri[i].UpdateMeterSourceInfo();
        }

        /// <summary>
        /// Provide a handler to receive sample rate updates.
        /// </summary>
        private void ReduceDatabase(object sender, EventArgs e)
        {
            // Fires when the system sample rate changes, and pushes the new rate to the DSP if one
            // is allocated.
            FindProject();
        }
        protected double BuildBuilder()
        {
            // The rate is read on every call, so the value written is the one current at that
            // moment.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }
        public void FindProject()
        {
            lock (previousSession)
            {
                if (ProcessNode != null)
                    if (ProcessNode != null)
                    {
                        double rate = BuildBuilder();
                        ((ISampleRateAwareProcess)ProcessNode).SampleRate = rate;
        
                        queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                            string.Format("AutoGainProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}",
                            Regularity, Regular, rate));
                    }
            }
        }

        /// <summary>
        /// Send an input channel in-state setting to the DSP object in a thread-safe manner.
        /// </summary>
        /// <param name="queryHeader">
        /// the channel number for which to commit a hardware update.
        /// </param>
        public void DisablePane(int queryHeader)
        {
            lock (previousSession)
            {
                if (ProcessNode != null)
                {
                    bool channelInState = lastLine[queryHeader].CurrentBoolValue.BoolValue;
                    ProcessNode.SetChannelInState(queryHeader, channelInState);

                    EmulatorDictionary.queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("AutoGainProcessingBlock.UpdateChannelInState(channel={0}) called for \"{1} {2}\". Written DSP value channelInState={3}",
                        queryHeader, Regularity, Regular, channelInState));
                }
            }
        }

        /// <summary>
        /// Send an input channel mute setting to the DSP object in a thread-safe manner.
        /// </summary>
        /// <param name="queryHeader">
        /// the channel number for which to commit a hardware update.
        /// </param>
        public void IncreaseConfig(int queryHeader)
        {
            lock (previousSession)
            {
                if (ProcessNode != null)
                {
                    bool channelMute = pathCollection[queryHeader].CurrentBoolValue.BoolValue;
                    ProcessNode.SetChannelMute(queryHeader, channelMute);

                    EmulatorDictionary.queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("AutoGainProcessingBlock.UpdateChannelMute(channel={0}) called for \"{1} {2}\". Written DSP value channelMute={3}",
                        queryHeader, Regularity, Regular, channelMute));
                }
            }
        }

        /// <summary>
        /// Send a pre-gain setting to the DSP object in a thread-safe manner.
        /// </summary>
        /// <param name="queryHeader">
        /// the channel number for which to commit a hardware update.
        /// </param>
        public void FindTreeNode(int queryHeader)
        {
            lock (previousSession)
            {
                if (ProcessNode != null)
                {
                    // The knob holds decibels, and the DSP gets a linear factor. For example, 0 dB
                    // becomes 1.0, and about -6 dB becomes about 0.5.
                    float preGain = (float)ProcessingBlockUtils.DBToGain(keywordsHandle[queryHeader].CurrentRealValue.RealValue);
                    ProcessNode.SetPreGain(queryHeader, preGain);

                    EmulatorDictionary.queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("AutoGainProcessingBlock.UpdatePreGain(channel={0}) called for \"{1} {2}\". Written DSP value preGain={3}",
                        queryHeader, Regularity, Regular, preGain));
                }
            }
        }

        /// <summary>
        /// Send a post-gain setting to the DSP object in a thread-safe manner.
        /// </summary>
        public void RebuildStream()
        {
            lock (previousSession)
            {
                if (ProcessNode != null)
                {
                    // Post gain is also converted from decibels to a linear factor before it is
                    // written.
                    float postGain = (float)ProcessingBlockUtils.DBToGain(idID.CurrentRealValue.RealValue);
                    ProcessNode.PostGain = postGain;

                    queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("AutoGainProcessingBlock.UpdatePostGain() called for \"{0} {1}\". Written DSP value postGain={2}",
                        Regularity, Regular, postGain));
                }
            }
        }

        /// Send the number of used channels value to the DSP object in a thread-safe manner.
        public void EditBookmark()
        {
            lock (previousSession)
            {
                if (ProcessNode != null)
                {
                    // This writes the channel count from the constructor, not 24. The DSP should
                    // only process this many channels.
                    ProcessNode.NumUsedChans = colorList;

                    queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("AutoGainProcessingBlock.UpdateNumUsedChans() called for \"{0} {1}\". Written DSP value numUsedChans={2}",
                        Regularity, Regular, colorList));
                }
            }
        }

        /// <summary>
        /// Send a attack setting to the DSP object in a thread-safe manner.
        /// </summary>
        public void DeployDevice()
        {
            lock (previousSession)
            {
                if (ProcessNode != null)
                {
                    // Milliseconds pass straight through, only narrowed to float.
                    float attackMs = (float)logEnabled.CurrentRealValue.RealValue;
                    ProcessNode.AttackMs = attackMs;

                    queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("AutoGainProcessingBlock.UpdateAttack() called for \"{0} {1}\". Written DSP value AttackMs={2}",
                        Regularity, Regular, attackMs));
                }
            }
        }

        /// <summary>
        /// Send a release setting to the DSP object in a thread-safe manner.
        /// </summary>
        public void ReduceDeployment()
        {
            lock (previousSession)
            {
                if (ProcessNode != null)
                {
                    float releaseMs = (float)nextLog.CurrentRealValue.RealValue;
                    ProcessNode.ReleaseMs = releaseMs;

                    queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("AutoGainProcessingBlock.UpdateRelease() called for \"{0} {1}\". Written DSP value ReleaseMs={2}",
                        Regularity, Regular, releaseMs));
                }
            }
        }
        public static readonly SeverityTraceSource queryHeader = new SeverityTraceSource("AutoGainBlock");
        private readonly PartitionType idID; // A single real function for the post gain.
        private readonly AssemblyInfo[] keywordsHandle;
        private readonly AssemblyConverter[] lastLine; // A list of boolean functions for disabling each input channel.
        private readonly AddinProvider[] pathCollection; // A list of boolean functions to mute each input channel.
        private readonly GroupAwareMeterAssignerFunction[] currentUri; // A list of meters.
        private readonly AspectTree logEnabled; // A single real function for the attack of the AGC.
        private readonly IconDictionary nextLog; // A single real function for the release of the AGC.
        private readonly int colorList; // The number of physical input channels.
        /// <summary>
        /// nodeLength is the number of channels in use and defaults to 24. The arrays below are
        /// always 24 long, so a value above 24 would point past the functions that exist.
        /// nextReason is the prefix for every function name, for example "AutoGainPreGain".
        /// </summary>
        public EmulatorDictionary(PRIRORA.NetworkTypes.AssignerRegularity queryHeader, int currentKeywords, PRIRORA.NetworkTypes.AutoSection firstUserData, PRIRORA.NetworkTypes.LedColourType timerMap = PRIRORA.NetworkTypes.LedColourType.Green, int nodeLength = 24, string nextReason = "AutoGain") : base(queryHeader, currentKeywords, firstUserData, timerMap)
        {
            colorList = nodeLength;
            keywordsHandle = new AssemblyInfo[24]; // Instantiate the pre-gain functions.
            lastLine = new AssemblyConverter[24]; // Instantiate the boolean array functions.
            pathCollection = new AddinProvider[24]; // Instantiate the boolean array functions.
            currentUri = new GroupAwareMeterAssignerFunction[24]; // Instantiate the meter functions.
            for (int i = 0; i < 24; i++)
            {
                // The channel index goes in twice. The function keeps the second copy as the
                // channel it updates, and the first is used by the assigner.
                StoreFunction(keywordsHandle[i] = new AssemblyInfo(nextReason + "PreGain", currentKeywords, queryHeader, i, i, this), null);
                StoreFunction(lastLine[i] = new AssemblyConverter(nextReason + "ChannelIn", currentKeywords, queryHeader, i, i, this), null);
                StoreFunction(pathCollection[i] = new AddinProvider(nextReason + "ChannelMute", currentKeywords, queryHeader, i, i, this), null);
            }
            // Instantiate the post gain function and attach it to this module.
            StoreFunction(idID = new PartitionType(nextReason + "PostGain", currentKeywords, queryHeader, 0, this), null);

            // Instantiate the Attack function and attach it to this module.
            StoreFunction(logEnabled = new AspectTree(nextReason + "Attack", currentKeywords, queryHeader, 0, this), null);

            // Instantiate the Release function and attach it to this module.
            StoreFunction(nextLog = new IconDictionary(nextReason + "Release", currentKeywords, queryHeader, 0, this), null);

            // Instantiate the In switch function and attach it to the module.
            OrderDialog(nextReason + "In", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);

            // Instantiate the Reset function and attach it to the module.
            AddResetFunction(nextReason + "Reset");
            // The meters are registered after all the settings functions have been stored.
            AddGroupAwareFunction();

            // Stream data to the meter values.
            for (int i = 0; i < 24; i++)
                StoreAssignerFunction(currentUri[i] = new GroupService(nextReason + "Meter", queryHeader, currentKeywords, i, this, null, i, DisplayAs.PortMeter), null);
            // Handle sample rate events.
            PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += new System.EventHandler(this.ReduceDatabase);
        }
    }
}
