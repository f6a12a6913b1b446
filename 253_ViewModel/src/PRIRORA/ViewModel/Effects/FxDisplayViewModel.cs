/*
 * Shows the effect currently loaded in one effects rack slot and sends requests to change it.
 * Device values arrive through HandlePrepare and HandleDisplay; while the output is valid,
 * HandleDisplay turns them into a rack type, display text, slave regularity, slave/label pairs,
 * DSP usage and a secondary input count. When the output is not valid, HandlePrepare clears the
 * rack type, text and count. Setting RackEffectType does not change the stored rack type. It only
 * sends a change request through the event assigner control, and the stored value changes when the
 * device reports back through HandleDisplay.
 */
namespace PRIRORA.ViewModel.Effects
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;

    public class FxDisplayViewModel : AssignerControlViewModel
    {
        /// <summary>
        /// One trace source shared by every instance, used to log rejected rack type requests.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(@"FxDisplayVM", true);

        private double m_fxDspUsage;

        private const string m_FxEmpty = "";

        private string m_fxDisplayText = m_FxEmpty;

        private List<Tuple<int, string>> m_fxSlaveRegularsAndLabelsChanged;

        private RackEffect m_rackType = new RackEffect();

        private AssignerRegularity m_fxSlaveRegularity;

        public FxDisplayViewModel()
        {
        }

        public double FxDspUsage
        {
            get
            {
                return this.m_fxDspUsage;
            }

            private set
            {
                this.m_fxDspUsage = value;
                this.OnPropertyChanged("FxDspUsage");
            }
        }

        public string FxDisplayText
        {
            get
            {
                return this.m_fxDisplayText;
            }

            set
            {
                this.m_fxDisplayText = value;
                this.OnPropertyChanged("FxDisplayText");
                this.OnPropertyChanged("RackEffectType");
            }
        }

        public RackEffect RackEffectType
        {
            get
            {
                return this.m_rackType;
            }

            // The incoming value is only forwarded to the device; m_rackType, and so the getter,
            // keeps the last reported type until HandleDisplay brings the new one.
            set
            {
                RackEffect rackAndBlocks = value;
                // A real rack type with zero blocks is logged as an error and sent with one block
                // instead; NoType may go through with zero blocks.
                if (rackAndBlocks.RackType != EffectsRackType.NoType && rackAndBlocks.NumBlocks == 0)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "FxDisplayViewModel: request to set type {0} with 0 blocks", rackAndBlocks.RackType);
                    rackAndBlocks.NumBlocks = 1;
                }

                // With no event assigner control attached, the request is dropped without notice.
                if (this.EventAssignerControl != null)
                {
                    this.EventAssignerControl.Send(new SetEffectsRackSlotValueEventArgs(rackAndBlocks.RackType, rackAndBlocks.NumBlocks, rackAndBlocks.GetNumLegsPerBlock(), rackAndBlocks.FormatId));
                }
            }
        }

        public List<Tuple<int, string>> FxSlaveRegularsAndLabels
        {
            get
            {
                return this.m_fxSlaveRegularsAndLabelsChanged;
            }

            // There is no equality check here, so every assignment raises both PropertyChanged and
            // RackSlavesAndLabelsChanged, even if the list holds the same pairs.
            private set
            {
                this.m_fxSlaveRegularsAndLabelsChanged = value;
                this.OnPropertyChanged("FxSlaveRegularsAndLabels");
                this.InvokeRackSlavesAndLabelsChanged();
            }
        }

        public AssignerRegularity FxSlaveRegularity
        {
            get
            {
                return this.m_fxSlaveRegularity;
            }

            // An unchanged value returns early, so no PropertyChanged is raised for it.
            private set
            {
                if (value == this.m_fxSlaveRegularity)
                {
                    return;
                }

                this.m_fxSlaveRegularity = value;
                this.OnPropertyChanged("FxSlaveRegularity");
            }
        }

        private int m_numSecondaryInputElements;

        public int NumSecondaryInputElements
        {
            get
            {
                return this.m_numSecondaryInputElements;
            }

            private set
            {
                if (this.m_numSecondaryInputElements == value)
                {
                    return;
                }

                this.m_numSecondaryInputElements = value;
                this.OnPropertyChanged("NumSecondaryInputElements");
                this.InvokeNumSecondaryInputElementsChanged();
            }
        }

        /// <summary>
        /// Raised after NumSecondaryInputElements changes (written from its caller, 109's EffectsView).
        /// </summary>
        public event EventHandler NumSecondaryInputElementsChanged;

        private void InvokeNumSecondaryInputElementsChanged()
        {
            var handler = this.NumSecondaryInputElementsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This is the only place m_rackType changes. PropertyChanged is raised before
        /// RackTypeChanged, so bound views are notified before the event's handlers run.
        /// </summary>
        private void ReportChangedRackType(RackEffect channelChangeType)
        {
            this.m_rackType = channelChangeType;
            this.OnPropertyChanged("RackEffectType");
            this.InvokeRackTypeChanged();
        }

        /// <summary>
        /// When the output is not valid, the display is reset to a freshly constructed RackEffect,
        /// empty text and zero secondary inputs; other fields keep their last values.
        /// </summary>
        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            if (this.OutputValid != OutputValidity.OutputValid)
            {
                this.ReportChangedRackType(new RackEffect());
                this.FxDisplayText = m_FxEmpty;
                this.NumSecondaryInputElements = 0;
            }
        }

        /// <summary>
        /// Value events of any other type are ignored.
        /// </summary>
        protected override void HandleDisplay(ValueEventArgs e)
        {
            var rackEffectContentValueEventArgs = e as EffectsRackSlotContentValueEventArgs;

            if (rackEffectContentValueEventArgs != null)
            {
                // NoType shows as an empty string; any other type shows its full display name.
                var fxDisplayText = rackEffectContentValueEventArgs.EffectsRackType == EffectsRackType.NoType
                                        ? string.Empty : rackEffectContentValueEventArgs.EffectsRackType.FullDisplayName();
                // The channel mode is derived from the slot's format name together with its
                // element count.
                var rackType = new RackEffect
                                   {
                                       RackType = rackEffectContentValueEventArgs.EffectsRackType,
                                       ChannelMode = ChannelModesUtilities.GetChannelMode(rackEffectContentValueEventArgs.FormatName, rackEffectContentValueEventArgs.NumElements)
                                   };
                // Zip pairs each slave regular with the label at the same position and stops at
                // the shorter sequence, so extra regulars or labels are dropped.
                var rackSlaveRegularsAndLabels = rackEffectContentValueEventArgs.SlaveRegulars.Zip(rackEffectContentValueEventArgs.ElementComponentLabels, Tuple.Create).ToList();

                // The values above are computed every time but applied only while the output is
                // valid, so an invalid output leaves the reset state from HandlePrepare in place.
                if (this.OutputValid == OutputValidity.OutputValid)
                {
                    // The rack type is reported first. The FxDisplayText setter that follows
                    // raises PropertyChanged for RackEffectType a second time, after the text is
                    // set.
                    this.ReportChangedRackType(rackType);
                    this.FxDisplayText = fxDisplayText;
                    this.FxSlaveRegularity = rackEffectContentValueEventArgs.SlaveRegularity;
                    this.FxSlaveRegularsAndLabels = rackSlaveRegularsAndLabels;
                    this.FxDspUsage = rackEffectContentValueEventArgs.PercentageDspUsage;
                    this.NumSecondaryInputElements = rackEffectContentValueEventArgs.NumSecondaryInputElements;
                }
            }
        }

        public event RackTypeChangedHandler RackTypeChanged;

        public delegate void RackTypeChangedHandler(RackEffect rackType);

        /// <summary>
        /// Handlers receive the current RackEffectType, which is the value just stored by
        /// ReportChangedRackType.
        /// </summary>
        private void InvokeRackTypeChanged()
        {
            var handler = this.RackTypeChanged;
            if (handler != null)
            {
                handler.Invoke(this.RackEffectType);
            }
        }

        public event RackSlavesAndLabelsChangedHandler RackSlavesAndLabelsChanged;

        public delegate void RackSlavesAndLabelsChangedHandler(List<Tuple<int, string>> rackSlavesAndLabels);

        private void InvokeRackSlavesAndLabelsChanged()
        {
            var handler = this.RackSlavesAndLabelsChanged;
            if (handler != null)
            {
                handler(this.FxSlaveRegularsAndLabels);
            }
        }
    }
}
