using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AudioMetaData;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Implements automation for a signal detector processing block.
    /// </summary>
    internal class EditorSite : ControlInfo, ISwitchableOpChannelList
    {
        #region Constructors, Class Destructors


        /// <summary>
        /// Initializes a new instance of the EditorSite class
        /// with the specified AssignerRegularity and level.
        /// </summary>
        /// <param name="caption">Regularity of the block.</param>
        /// <param name="version">Regular of the block.</param>
        /// <param name="audioProfile">User data.</param>
        public EditorSite(AssignerRegularity caption, int version, AutoSection audioProfile) : base(caption, version, audioProfile)
        {
            // Key for this block in the static association tables; it compares by value, so
            // lookups made from a Regularity and Regular pair still match.
            syncObject = new ActionHelper(this);

            AddGroupAwareFunction();

            uses = new GroupService("SignalDetectorMeter", caption, version, 0, this, null, 0);
            StoreAssignerFunction(uses);

            StoreFunction(mayor = new ConnectionLayout("SignalDetectorThreshold", caption, version, 0, this));
            StoreFunction(form = new AspectFactory("SignalDetectorBypass", caption, version, 0, this));
            StoreAssignerFunction(processor = new ReadonlyLedAssignerFunction("SignalDetectorSignalIsPresentLed", caption, version, 0, LedStatus.Off, null, LedColourType.Red));

            OrderDialog("SignalDetectorIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
            ((AssignerFunction) firstVersion.GenericAssignerFunction).SetInputValidity(InputValidity.Validating, true); // not user validation, because we don't have a designer for it!
            AddResetFunction("SignalDetectorReset");
            // Only slave blocks subscribe to detector messages; the handler is never removed here.
            if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                AudioEngine.Instance.SignalDetectorRxMessageHandler.IsSignalPresentChanged += UpdateBitmap;
            }
        }

        #endregion Constructors

        #region Public Methods


        #endregion Public Methods

        /// <summary>
        /// A reference to the SeverityTraceSource that this block will use to send
        /// warning, error and trace logs.
        /// </summary>
        private static readonly SeverityTraceSource lowPriorityMessageSeverity = new SeverityTraceSource("SignalDetectorBlock");

        /// <summary>
        /// Guards both association tables, which are shared by all detector blocks.
        /// </summary>
        private static readonly object hintHandleWhenAndinputMessage = new object();
        /// <summary>
        /// Block key to its associates; the reverse map below keeps each associate linked to one
        /// block at a time.
        /// </summary>
        private static readonly Dictionary < ActionHelper, List < ISignalDetectorAssociate > > timerWhenAndinputMessage = new Dictionary < ActionHelper, List < ISignalDetectorAssociate > >();
        private static readonly Dictionary < ISignalDetectorAssociate, ActionHelper > guiForAndinputMessage = new Dictionary < ISignalDetectorAssociate, ActionHelper >();

        private static void Result(ActionHelper caption)
        {
            lock (hintHandleWhenAndinputMessage)
            {
                // A key with an empty list counts as having no associates; the lists are not
                // removed when they empty.
                if (timerWhenAndinputMessage.TryGetValue(caption, out List < ISignalDetectorAssociate > associates) && associates?.Count > 0)
                {
                    foreach (var associate in associates)
                    {
                        lowPriorityMessageSeverity.TraceEvent(TraceEventType.Verbose, 0, "SignalDetectorProcessingBlock {0} {1} now associated with {2} {3} {4}", caption.Regularity, caption.Regular, associate.Name, associate.Regularity, associate.Regular);
                    }
                    return;
                }

                lowPriorityMessageSeverity.TraceEvent(TraceEventType.Verbose, 0, "SignalDetectorProcessingBlock {0} {1} now has no Associates", caption.Regularity, caption.Regular);
            }
        }

        /// <summary>
        /// Associates an ISignalDetectorAssociate to a SignalDetectorProcessingBlock.
        /// If the ISignalDetectorAssociate is already associated with another SignalDetectorProcessingBlock,
        /// the association is cleared.
        /// If the ISignalDetectorAssociate is already associated with the SignalDetectorProcessingBlock,
        /// no action is performed.
        /// </summary>
        /// <param name="comp">ISignalDetectorAssociate to be associated.</param>
        /// <param name="caption">Regularity of the SignalDetectorProcessingBlock.</param>
        /// <param name="version">Regular of the SignalDetectorProcessingBlock.</param>
        public static void DetachToolbar(ISignalDetectorAssociate comp, AssignerRegularity caption, int version)
        {
            lock (hintHandleWhenAndinputMessage)
            {
                var updates = new ActionHelper(caption, version);

                // Re-associating with the same block is a no-op. A different block first drops the
                // old link, so the associate is never listed twice.
                if (guiForAndinputMessage.TryGetValue(comp, out var yes))
                {
                    if (updates.Equals(yes))
                    {
                        return;
                    }

                    // Re-entering the same lock is allowed because C# monitors are reentrant.
                    SearchDatabase(comp);
                }

                guiForAndinputMessage[comp] = updates;

                // A null list left in the table is replaced instead of added to.
                if (timerWhenAndinputMessage.TryGetValue(updates, out var associates) && associates != null)
                {
                    associates.Add(comp);
                }
                else
                {
                    timerWhenAndinputMessage[updates] = new List < ISignalDetectorAssociate > { comp };
                }

                lowPriorityMessageSeverity.TraceEvent(TraceEventType.Verbose, 0, "Made new association between {0} {1} {2} and SignalDetectorProcessingBlock {3} {4}", comp.Name, comp.Regularity, comp.Regular, updates.Regularity, updates.Regular);
                Result(updates);
            }
        }


        /// <summary>
        /// Clears the association between an ISignalDetectorAssociate and a SignalDetectorProcessingBlock.
        /// </summary>
        /// <param name="comp">ISignalDetectorAssociate to be unassociated.</param>
        public static void SearchDatabase(ISignalDetectorAssociate comp)
        {
            lock (hintHandleWhenAndinputMessage)
            {
                // An associate that was never linked is ignored without logging.
                if (guiForAndinputMessage.TryGetValue(comp, out var info))
                {
                    if (timerWhenAndinputMessage.TryGetValue(info, out var associates) && associates != null)
                    {
                        associates.Remove(comp);
                    }

                    guiForAndinputMessage.Remove(comp);

                    lowPriorityMessageSeverity.TraceEvent(TraceEventType.Verbose, 0, "Cleared association between {0} {1} {2} and SignalDetectorProcessingBlock {3} {4}", comp.Name, comp.Regularity, comp.Regular, info.Regularity, info.Regular);
                    Result(info);
                }
            }
        }

        #region PerformanceRuntime


        public override int NumInputs
        {
            get { return 1; }
        }

        public override int NumOutputs
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets or sets a reference to the DSP.
        /// </summary>
        private SignalDetectorProcess SignalDetectorProcess
        {
            get { return wrapperEnabled as SignalDetectorProcess; }
            set { wrapperEnabled = value; }
        }

        /// <summary>
        /// Master blocks linked to this one that are also signal detectors.
        /// </summary>
        private IEnumerable<EditorSite> SwitchableChannelInfo => base.GroupingAwareFunction.GetMasterBlocks().OfType<EditorSite>();

        /// <summary>
        /// Handles detector messages for every hardware detector, so it first checks the hardware
        /// id against its own process.
        /// </summary>
        private void UpdateBitmap(int hardwareId, bool signalIsPresent)
        {
            bool thisOneSignalIsPresent;
            lock (previousSession)
            {
                thisOneSignalIsPresent = SignalDetectorProcess != null && SignalDetectorProcess.Num == hardwareId;
            }

            // Read outside the block lock.
            bool bypassButton = form.CurrentBoolValue.BoolValue;

            if (thisOneSignalIsPresent) // or is this ME
            {
                UpdateSignalIsPresent(signalIsPresent);

                if (bypassButton == false)
                {
                    // The associates are copied under the table lock and called after it is
                    // released, so callbacks that re-link do not change the list during iteration.
                    List<ISignalDetectorAssociate> associates = null;
                    lock (hintHandleWhenAndinputMessage)
                    {
                        if (timerWhenAndinputMessage.TryGetValue(syncObject, out var tmp))
                        {
                            associates = new List<ISignalDetectorAssociate>(tmp);
                        }
                    }

                    if (associates != null)
                    {
                        foreach (var associate in associates)
                        {
                            // Associates are not told while bypass is on, but the LED above still
                            // updates.
                            associate?.SignalIsPresentChanged(signalIsPresent);
                        }
                    }
                }
            }
        }

        #endregion

        private class ActionHelper
        {
            private readonly AssignerRegularity caption;
            private readonly int version;

            public ActionHelper(AssignerRegularity caption, int version)
            {
                this.caption = caption;
                this.version = version;
            }

            public ActionHelper(EditorSite opChannel)
            {
                caption = opChannel.Regularity;
                version = opChannel.Regular;
            }

            public AssignerRegularity Regularity => caption;

            public int Regular => version;

            public override bool Equals(object obj)
            {
                // ReferenceEquals and the private typed Equals together give value equality on
                // Regularity and Regular.
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (!(obj is ActionHelper other))
                {
                    return false;
                }

                return Equals(other);
            }

            private bool Equals(ActionHelper other)
            {
                return Regularity == other.Regularity && Regular == other.Regular;
            }

            public override int GetHashCode()
            {
                // Example: Regularity 2 and Regular 5 give (2*397)^5 = 794^5 = 799.
                unchecked { return ((int)Regularity * 397) ^ Regular; }
            }
        }

        /// <summary>
        /// Sends the final results to the node(s).
        /// </summary>
        /// <param name="isPresent">Is signal there?</param>
        private void UpdateSignalIsPresent(bool isPresent)
        {
            // Notifies all clients of this node and the nodes linked to it.
            processor.SendToDisplays(isPresent ? LedValueEventArgs.On : LedValueEventArgs.Off);
            // This sends to our node - so all clients - and all nodes we're linked to.  But no other audio engines,
            // as this is now anomltiple assignable function - so other audio engines have their own instances of us.
            // We're doing the same as a MaximumMeter, so we see the state on our panel - no reason to get a UI
            // reply to ourselves

            if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                // Stereo/Dual links are only one way for signal detectors, so when we get (and send to our node) a result,
                // we also need to send these same results to all our linked nodes. Unlike metering level, this
                // result does not list us as a "remote strip" (or assignment spill), so we can't actually send this info through
                // the uiResponse method. Instead, we have to send it "backwards", back through the link, which is not typical.
                foreach (var opChannel in SwitchableChannelInfo)
                {
                    // Recurses into each linked master; that call only fans out again if the
                    // master is itself a slave.
                    opChannel.UpdateSignalIsPresent(isPresent);
                }
            }
        }

        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                SignalDetectorProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.SignalDetectors.Allocate();
            }
        }


        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                if (SignalDetectorProcess != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.SignalDetectors.Free(SignalDetectorProcess);
                    // The field is only cleared when something was freed.
                    SignalDetectorProcess = null;
                }
            }
        }

        public void PublishQueue()
        {
            uses.UpdateMeterSourceInfo();
        }

        /// <summary>
        /// Sets the signal threshold for the SignalDetectorProcessingBlock.
        /// </summary>
        public void EnableAspect()
        {
            lock (previousSession)
            {
                if (SignalDetectorProcess != null)
                {
                    // The threshold control holds dB; the DSP takes a linear gain as float.
                    double threshold = ProcessingBlockUtils.DBToGain(mayor.CurrentRealValue.RealValue);
                    SignalDetectorProcess.SetThreshold((float)threshold);

                    lowPriorityMessageSeverity.TraceEvent(TraceEventType.Verbose, 0, "UpdateThreshold called for \"{0}{1}\". Set DSP value threshold ={2}", Regularity, Regular, threshold);
                }
            }
        }

        #region Members
        #region UI Components

        private readonly ActionHelper syncObject;
        private readonly GroupAwareMeterAssignerFunction uses;
        private readonly ConnectionLayout mayor;
        private readonly AspectFactory form;
        private readonly ReadonlyLedAssignerFunction processor;

        #endregion
    }

    #endregion
}
