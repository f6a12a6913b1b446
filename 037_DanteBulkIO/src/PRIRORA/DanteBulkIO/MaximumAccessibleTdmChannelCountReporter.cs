/*
 * Tracks how many TDM channels fit over the MADI connection and publishes that count through a
 * property that raises an event when it changes. In its constructor it subscribes to three
 * sources: the MADI connector's sample rate, the Dante network sample rate and the sample-rate
 * converter's last applied state. A change in any of them recomputes the count. The count is
 * derived from an effective rate, which is the MADI rate when the converter is not applied and
 * otherwise the higher of the MADI and Dante rates. The first computation runs after every
 * subscription is in place, so the value is set from construction on.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DanteBulkIO
{
    /// <summary>
    /// Single purpose class that monitors key inputs to <see cref="SampleRateExtensions.MadiConnectionChannelCount"/> and
    /// updates a single value when these key inputs change.    
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class MaximumAccessibleTdmChannelCountReporter
    {
        /// <summary>
        /// Used for the Dante side when its status reports no rate, and only while the converter is
        /// applied.
        /// </summary>
        private const SampleRate DefaultDanteSampleRate = SampleRate.R44100;

        private readonly SampleRateStatus madiSampleRateStatus;
        private readonly SampleRateStatus danteSampleRateStatus;
        private readonly IControlsSrc srcController;
        private ushort maximumAccessibleTdmChannels;

        /// <summary>
        /// The maximum number of channels that can be communicated over the MADI connection using 
        /// <see cref="PortionID.TdmRENSAVIA3"/> for the current sample rate state.
        /// </summary>
        public ushort MaximumAccessibleTdmChannels
        {
            get { return maximumAccessibleTdmChannels; }
            private set
            {
                // Equal values return early, so the three triggers can recompute freely while
                // listeners hear only about real changes.
                if (maximumAccessibleTdmChannels == value)
                {
                    return;
                }

                maximumAccessibleTdmChannels = value;
                OnMaximumAccessibleTdmChannelsChanged();
            }
        }

        /// <summary>
        /// The constructor is private, so only the composition container builds this class, and the
        /// Shared policy gives the same instance to each importer.
        /// </summary>
        [ImportingConstructor]
        private MaximumAccessibleTdmChannelCountReporter(IProvidesDanteExpansionMadiResources resources)
        {
            this.madiSampleRateStatus = resources.MadiConnector.SampleRateStatus;
            this.madiSampleRateStatus.SampleRateChanged += OnMadiSampleRateChanged;

            this.srcController = resources.SrcController;
            srcController.LastInStateAppliedToHardwareChanged += OnLastInStateAppliedToHardwareChanged;

            this.danteSampleRateStatus = resources.DanteSampleRateStatus;
            danteSampleRateStatus.SampleRateChanged += OnDanteSampleRateChanged;

            UpdateMaximumAccessibleTdmChannels();
        }

        /// <summary>
        /// Occurs when <see cref="MaximumAccessibleTdmChannels"/> changes.
        /// </summary>
        public event EventHandler MaximumAccessibleTdmChannelsChanged;

        private void OnMaximumAccessibleTdmChannelsChanged()
        {
            EventHandler channelsChanged = MaximumAccessibleTdmChannelsChanged;
            if (channelsChanged != null)
            {
                channelsChanged(this, EventArgs.Empty);
            }
        }

        private SampleRate MadiSampleRate
        {
            get { return this.madiSampleRateStatus.SampleRate.Value; }
        }

        private SampleRate GetEffectiveSampleRate()
        {
            // A null applied state counts as not applied, so the MADI rate alone decides.
            if (!(srcController.LastInStateAppliedToHardware ?? false))
            {
                return MadiSampleRate;
            }

            SampleRate hostSpecifiedAudioRate = danteSampleRateStatus.SampleRate ?? DefaultDanteSampleRate;
            // Rates are compared as numbers and the result is converted back to the enum. For
            // example, MADI at 48 kHz with Dante at 96 kHz picks 96 kHz, so the channel count
            // follows the faster side.
            double higherSampleRateAsValue = Math.Max(SampleRateHelper.Rate(MadiSampleRate), SampleRateHelper.Rate(hostSpecifiedAudioRate));
            SampleRate higherRate = SampleRateHelper.ConvertToSampleRate(higherSampleRateAsValue).Value;
            return higherRate;
        }

        private void UpdateMaximumAccessibleTdmChannels()
        {
            // Assigning through the setter, not the field, lets the change check decide whether
            // the event fires.
            MaximumAccessibleTdmChannels = GetEffectiveSampleRate().MadiConnectionChannelCount();
        }

        private void OnMadiSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            UpdateMaximumAccessibleTdmChannels();
        }

        private void OnDanteSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            UpdateMaximumAccessibleTdmChannels();
        }

        private void OnLastInStateAppliedToHardwareChanged(object sender, EventArgs e)
        {
            UpdateMaximumAccessibleTdmChannels();
        }
    }
}
