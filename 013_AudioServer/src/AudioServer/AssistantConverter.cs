using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{

    /// <summary>
    /// Controls one Lt/Rt decoder block with six legs in and six legs out. Only a master allocates
    /// a decoder process and subscribes to format changes. Slaves share the master's format and
    /// receive speaker, leg-label and meter-label updates pushed from it.
    /// </summary>
    class AssistantConverter : ControlInfo, PackageStack
    {
        #region Private class members

        /// <summary>
        /// A meter intended to show the level of signal coming out from the decoder.
        /// </summary>
        private readonly MenuCollection m_outputMeter;

        /// <summary>
        /// Used to inform the GUI of the actual format that the decoder supports.
        /// </summary>
        private readonly ReadonlyStringListAssignerFunction m_formatLegLabels;

        /// <summary>
        /// Trace source for my decoder class messages.
        /// </summary>
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("LtRtDecoderBlock");

        /// <summary>
        /// Speaker positions in degrees, keyed by the format component position they apply to.
        /// </summary>
        private static readonly Dictionary<FormatComponent, float> s_speakerPositions = new Dictionary<FormatComponent, float>()
        {
            {new FormatComponent("", "", "", FormatComponentType.Ctr, -1, 0, 0 ), -30},
            {new FormatComponent("", "", "", FormatComponentType.Ctr, +1, 0, 0 ), 30},
            {new FormatComponent("", "", "", FormatComponentType.Ctr, 0, 0, 0 ), 0},
            {new FormatComponent("", "", "", FormatComponentType.Ctr, -1, +1, 0 ), -110},
            {new FormatComponent("", "", "", FormatComponentType.Ctr, +1, +1, 0 ), +110},
        };

        /// <summary>
        /// In some cases we will wish to display a value that does not correspond to any of the available options; in the current situation this is "N/A".
        /// </summary>
        private static readonly string s_notApplicable = "N/A";

        /// <summary>
        /// A list of the short text leg names corresponding to the decoder's 6 inputs (2 real Lt/Rt plus 4 "N/A").
        /// </summary>
        private static readonly StringListValueEventArgs s_inputLegNames = new StringListValueEventArgs(new List<string>()     { "Lt", "Rt", s_notApplicable, s_notApplicable, s_notApplicable, s_notApplicable});
        #endregion // Private class members


        #region PackageStack Properties
        /// <summary>
        /// The leg count is fixed at six, so any format with more components than this is rejected
        /// by SendFormatInfoToDsp and every speaker is disabled.
        /// </summary>
        public override int NumInputs { get { return 6; } }
        public override int NumOutputs { get { return 6; } }
        #endregion // PackageStack Properties


        /// <summary>
        /// Constructor; with three compulsory arguments.
        /// </summary>

        public AssistantConverter(AssignerRegularity regularity, int index, AutoSection autoSection) : base(regularity, index, autoSection, LedColourType.Input, false, false)
        {
            #region Create Assigner Functions

            // N.B. It is important that the creation of meters comes before the creation of non-metering functions - see EventManagementLib.ListeningState.Receive()
            StoreAssignerFunction(m_outputMeter = new MenuCollection("LtRtDecoderOutputMeter", regularity, index, 0, 0, NumOutputs));
            // Starts with one empty label per output, so the GUI has six blank labels until
            // SendLegLabels sends the labels of the real format.
            m_formatLegLabels = new ReadonlyStringListAssignerFunction("LtRtDecoderFormatLegLabels", regularity, index, 0, new StringListValueEventArgs(Enumerable.Range(0, NumOutputs).Select(legIdx => "").ToList()));
            // The input legends never change: only the first two inputs carry Lt and Rt, and the
            // other four always show "N/A".
            new ReadonlyStringListAssignerFunction("LtRtDecoderInputLegLabels", regularity, index, 0, s_inputLegNames);
            OrderDialog("LtRtDecoderIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);

            // Reset and group-aware functions are added after the meter and the other functions,
            // which keeps the meter-first ordering noted above.
            AddResetFunction("LtRtDecoderReset");
            AddGroupAwareFunction();
            #endregion // Create Assigner Functions

            // Only a master waits for format information. A slave gets its updates when its master
            // iterates over Slaves.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                base.CallWhenFormatInfoReady(new Action(OnFormatInfoReady));
            }
        }

        /// <summary>
        /// The LtRtDecoderProcess that this assigner class is controlling; null if the decoder is a slave.
        /// </summary>
        private LtRtDecoderProcess DecoderProcess
        {
            // The "as" cast gives null whenever no decoder process is allocated. Every DSP call
            // checks for that null, so a slave, or a master after ChangeConnection, sends nothing
            // to the DSP.
            get { return wrapperEnabled as LtRtDecoderProcess; }
            set { wrapperEnabled = value; }
        }

        /// <summary>
        /// IEnumerable to enable enumeration of slaves.
        /// </summary>
        private IEnumerable<AssistantConverter> Slaves
        {
            // OfType drops any grouped blocks that are not decoders, so only decoder slaves get
            // format and label pushes.
            get { return GroupingAwareFunction.GetSlaveBlocks().OfType<AssistantConverter>(); }
        }

        /// <summary>
        /// IEnumerable to allow enumeration of masters.
        /// </summary>
        private IEnumerable<AssistantConverter> Masters
        {
            get { return GroupingAwareFunction.GetMasterBlocks().OfType<AssistantConverter>(); }
        }




        #region ControlInfo Methods

        /// <summary>
        /// ControlInfo invokes this function when it is time to initialise member AudioEngine process object.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            // The lock is the same one that SendFormatInfoToDsp and ChangeConnection take, so
            // allocation cannot interleave with a speaker update or a free.
            lock (previousSession)
            {
                // Allocate a LtRtDecoderProcess if we are a master
                DecoderProcess = DspEngine.AddCommand.LtRtDecoders.Allocate();
            }
        }

        /// <summary>
        /// ControlInfo invokes this function when we no longer require our AudioEngine process object.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                // The process is freed at most once: the null check and the reset to null happen
                // under the same lock.
                if (DecoderProcess != null)
                {
                    // Free our DSP resource
                    DspEngine.AddCommand.LtRtDecoders.Free(DecoderProcess);
                    // Clearing the reference makes later SendFormatInfoToDsp calls skip the DSP
                    // until a new process is allocated.
                    DecoderProcess = null;
                }
            }
        }
        #endregion // ControlInfo Methods


        /// <summary>
        /// This method returns a reference to the format object of the current master of this block.
        /// </summary>
        /// <returns>A Format object describing the format of the current master, or null if there is no master.</returns>
        public Format SearchMethod()
        {
            // This block's own format source wins. Otherwise the first master whose source is
            // format-aware supplies the format, and if none does the result is null and callers
            // skip their updates.
            if (FormatInfo is IFormatAware)
            {
                return ((IFormatAware)FormatInfo).GetFormat();
            }
            else
            {
                if (Masters != null)
                {
                    foreach (AssistantConverter proc in Masters)
                    {
                        if (proc.FormatInfo is IFormatAware)
                        {
                            return ((IFormatAware)proc.FormatInfo).GetFormat();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This method will be invoked some time after the constructor has returned.  Now is a good time to talk to the overall system to find out things like what format we are working with.
        /// </summary>
        private void OnFormatInfoReady()
        {

            // Remember to monitor for changes in format
            if (FormatInfo is IFormatAware)
            {
                ((IFormatAware)FormatInfo).FormatChangedEvent += new System.Action<FormatChangeType>(OnFormatChanged);
            }

            // Configure ourself for the current format
            this.UpdateSpeakerConfiguration();
            // Leg and meter labels come after the speaker update and use the same format, so the
            // GUI and the DSP stay consistent.
            UpdateLegLabels();
            UpdateMeterLabels();
        }

        /// <summary>
        /// This function will be called when the overall audio format changes.  For instance, a master processor may receive a message
        /// from an input processor that its format has changed; because inputs are informed of formats en route at the moment.
        /// </summary>
        /// <param name="changeType">The kind of format change that happened upstream from this processor.</param>
        private void OnFormatChanged(FormatChangeType changeType)
        {
            // Configure ourself for the current format
            UpdateSpeakerConfiguration();
            // Every change type is handled the same way, with speakers, leg labels and meter
            // labels all rebuilt, whatever changeType says.
            UpdateLegLabels();
            UpdateMeterLabels();
        }

        /// <summary>
        /// Call this method in order to make sure busing is updated.
        /// </summary>
        public void DisableDatabase()
        {
            // This only refreshes the meter labels of this block and its slaves. Speaker positions
            // and leg labels are left as they are.
            this.UpdateMeterLabels();
        }

        /// <summary>
        /// Only Ctr components with a ZPos of exactly 0.0 are supported. Every other component gets
        /// no speaker and a "N/A" meter label.
        /// </summary>
        private bool IsSupportedComponent(FormatComponent component)
        {
            if (component.ComponentType == FormatComponentType.Ctr)
            {
                // Only have to compare leg position here, since format has already matched our own
                return component.ZPos.Equals(0.0);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Call this function when some overall format has changed.
        /// </summary>
        private void UpdateSpeakerConfiguration()
        {
            // Do this first, as otherwise we will be updating a lot of nothing while our slaves fix their references to us
            this.SendFormatInfoToDsp();

            // only required when leg positions change
            foreach (AssistantConverter slave in this.Slaves)
            {
                // A slave's DecoderProcess is null, so this call does nothing on the DSP unless
                // that slave has a process of its own.
                slave.SendFormatInfoToDsp();
            }
        }

        /// <summary>
        /// Call this function if the overall format has updated.
        /// </summary>
        private void SendFormatInfoToDsp()
        {
            // The lock keeps DecoderProcess from being freed partway through the six per-leg
            // updates.
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    Format currentFormat = this.SearchMethod();

                    // A missing format, or one wider than six legs, disables all six speakers.
                    // Only the too-wide case is traced, because a null format has no name to
                    // report.
                    if (currentFormat == null || currentFormat.NumComponents > NumInputs)
                    {
                        if (currentFormat != null)
                        {
                            s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unsupported ProcessingBlock format \"" + currentFormat.DisplayName + "\"");
                        }

                        // Disable all speakers
                        for (int speakerLegIdx = 0; speakerLegIdx < NumInputs; speakerLegIdx++)
                        {
                            DecoderProcess.SetSpeakerEnabled(speakerLegIdx, false);
                            // A disabled speaker is also set to position 0, so no stale angle is
                            // left behind for a later enable.
                            DecoderProcess.SetSpeakerPositionDegs(speakerLegIdx, 0);
                        }
                    }
                    else
                    {
                        // Every one of the six legs is written every time. Legs beyond the
                        // format's component count are left disabled at 0 degrees.
                        for (int legIdx = 0; legIdx < NumInputs; ++legIdx)
                        {
                            bool enabled = false;
                            float position = 0f;

                            // Find the position for each real leg
                            // Just set the rest to zero for now.
                            if (legIdx < currentFormat.NumComponents)
                            {
                                FormatComponent component = currentFormat.FormatComponents[legIdx];

                                if (component != null)
                                {
                                    // Find all speaker positions equivalent to this component's position; exactly one is expected
                                    if (this.IsSupportedComponent(component))
                                    {
                                        // Matching is positional against the table: for example, a
                                        // component at X=+1, Y=+1 maps to +110 degrees. Zero
                                        // matches or more than one match asserts and leaves the
                                        // leg disabled.
                                        float[] speakerPositions = s_speakerPositions.Where(entry => component.IsPositionallyEquivalentTo(entry.Key)).Select(entry => entry.Value).ToArray();
                                        if (speakerPositions.Length < 1)
                                        {
                                            PriroraAssert.Assert(false, "Failed to find speaker position for format component \"" + component.Name + "\"");
                                        }
                                        else if (speakerPositions.Length > 1)
                                        {
                                            PriroraAssert.Assert(false, "Non-unique speaker positions for format component \"" + component.Name + "\"");
                                        }
                                        else
                                        {
                                            enabled = true;
                                            position = speakerPositions[0];
                                        }
                                    }
                                }
                                else
                                {
                                    PriroraAssert.Assert(false, "Null format component!");
                                }
                            }

                            // The Verbose trace records each leg's final enabled flag and
                            // position, including legs that were disabled.
                            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("{0} for \"{1} {2}\"; leg {3} enabled={4} position={5}", "SendFormatInfoToDsp", Regularity, Regular, legIdx, enabled, position));

                            DecoderProcess.SetSpeakerEnabled(legIdx, enabled);
                            DecoderProcess.SetSpeakerPositionDegs(legIdx, position);
                        }
                    }
                }
            }
        }

        private void UpdateLegLabels()
        {
            // Do first so that slaves won't have to wait as long when we share the value to them
            SendLegLabels();

            // Do for each slave
            foreach (AssistantConverter slave in Slaves)
            {
                slave.SendLegLabels();
            }
        }

        /// <summary>
        /// With no format, the labels already sent stay in place. The list holds one label per
        /// format component, so it can be shorter than six.
        /// </summary>
        private void SendLegLabels()
        {
            Format ourFormat = SearchMethod();

            if (ourFormat != null)
            {
                // Set the names of our 6 inputs from those that the overall format dictates that we should have
                m_formatLegLabels.SendValue(ourFormat.FormatComponents.Select(component => component.Label).ToList());
            }
        }

        private void UpdateMeterLabels()
        {
            // Do first so that slaves won't have to wait as long when we share the value to them
            SendMeterLabels();

            // Do for each slave
            foreach (AssistantConverter slave in Slaves)
            {
                slave.SendMeterLabels();
            }
        }

        private void SendMeterLabels()
        {
            AssistantConverter meterOwner = null;
            // The meter belongs to the slave. A slave names itself as the owner, and a master
            // passes its only slave. A master with no slave sends nothing.
            if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                meterOwner = this;
            }
            else if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                AssistantConverter[] slaves = Slaves.ToArray();
                int numSlaves = slaves.Length;
                // More than one slave trips the assert and then sends nothing, because only the
                // case of exactly one slave picks an owner.
                PriroraAssert.Assert((numSlaves == 0) || (numSlaves == 1), "We're expecting to have no more than 1 slave; m_outputMeterAssFn is of type SingleSlaveMeterAssignerFunction");
                if (numSlaves == 1)
                {
                    meterOwner = slaves[0];
                }
            }

            if (meterOwner != null)
            {
                Format ourFormat = SearchMethod();
                if (ourFormat != null)
                {
                    // Set the labels of all the meters
                    IEnumerable<FormatComponent> legLabels = ourFormat.FormatComponents.Select(GetMeterComponent);
                    m_outputMeter.SearchNode(meterOwner, legLabels.ToArray());
                }
            }
        }

        /// <summary>
        /// Unsupported legs keep their type and position but have every name replaced with "N/A",
        /// so their meter position still lines up with the leg.
        /// </summary>
        private FormatComponent GetMeterComponent(FormatComponent component)
        {
            if (!IsSupportedComponent(component))
            {
                return new FormatComponent(s_notApplicable, s_notApplicable, s_notApplicable, component.ComponentType, component.XPos, component.YPos, component.ZPos);
            }

            return component;
        }
    }
}
