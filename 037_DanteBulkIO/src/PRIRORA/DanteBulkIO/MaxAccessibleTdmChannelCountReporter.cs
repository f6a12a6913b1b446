using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteBulkIO
{
	/// <summary>Abstract base reporter that surfaces the maximum number of accessible TDM channels.</summary>
	public abstract class MaxAccessibleTdmChannelCountReporter
	{
		/// <summary>
		/// This is a hard spec value to be assumed for the SoftFrame sample-rate of the "minimum wants" path.
		/// </summary>
		private const SampleRate HardSpec_MinimumWantsSoftFrameSampleRate = SampleRate.Rate48000;

		/// <summary>The maximum accessible TDM channel count most recently computed and stored by this reporter.</summary>
		private ushort maxAccessibleTdmChannels;

		/// <summary>Trace source for this class.</summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MaxAccessibleTdmChannelCountReporter");

		/// <summary>
		/// Provides backing for dependency tracking on the primary TDM stream's sample rate.
		/// </summary>
		private readonly SampleRateStatus primaryTdmStreamSampleRateStatus;

        /// <summary>
        /// Provides backing for dependency tracking on the Dante soft-frame card's sample rate.
        /// </summary>
        private readonly SampleRateStatus danteSoftFrameSampleRateStatus;

		/// <summary>Abstract interface to the TDM sample rate source controller.</summary>
        private readonly IControlsSrc srcControllerWrapper;

		/// <summary>Raised when the maximum accessible TDM channel count changes.</summary>
		public event EventHandler MaximumAccessibleTdmChannelsChanged;

		/// <summary>Raises the MaximumAccessibleTdmChannelsChanged event.</summary>
		private void OnMaximumAccessibleTdmChannelsChanged()
		{
			EventHandler handlers = this.MaximumAccessibleTdmChannelsChanged;
			if (handlers != null)
			{
				handlers(this, EventArgs.Empty);
			}
		}

		/// <summary>Gets the sample rate of the primary TDM stream.</summary>
		private SampleRate PrimaryTdmStreamSampleRate
		{
			get
			{
				// Throws if the status holds no rate, or if the primary status could not be
				// obtained in the constructor.
				return this.primaryTdmStreamSampleRateStatus.SampleRate.Value;
			}
		}

		/// <summary>
		/// Gets the governing sample rate between the primary TDM <see cref="SampleRate"/> and the Dante soft-frame <see cref="SampleRate"/>.
		/// </summary>
		protected SampleRate GetLimitingSampleRate()
		{
			// The soft-frame rate is only taken into account once the SRC input state has reached
			// the hardware; without a controller, only the primary TDM rate applies.
			if (this.srcControllerWrapper?.LastInStateAppliedToHardware == true)
            {
				// An unknown soft-frame rate counts as 48 kHz, so the result is never below 48 kHz
				// on this path.
				var danteSrcStateSampleRate = this.danteSoftFrameSampleRateStatus.SampleRate ?? SampleRate.Rate48000;
				// The higher of the two rates limits the channel count. For example, a 48 kHz
				// primary with a 96 kHz soft frame gives 96 kHz.
				var limitingSampleRate = SampleRateHelper.ConvertToSampleRate(
					Math.Max(
						SampleRateHelper.Rate(this.PrimaryTdmStreamSampleRate),
						SampleRateHelper.Rate(danteSrcStateSampleRate)));	// allow for a SoftFrame-limiting scenario, but require 48kHz when PrimaryTdmSampleRate == None
				return limitingSampleRate.Value;
			}

			return this.PrimaryTdmStreamSampleRate;
		}

		/// <summary>
		/// Initializes a new instance of the MaxAccessibleTdmChannelCountReporter class.
		/// </summary>
		/// <param name="rangeIndex">the index of the MADI port range from which to fetch the SampleRateStatus and associated IControlsSrc instances.</param>
		/// <param name="tdmResourcesProvider">provides access to the SampleRateStatus and SrcController instances to listen to.</param>
		protected MaxAccessibleTdmChannelCountReporter(int rangeIndex, IProvidesDualDomainMadiResources tdmResourcesProvider)
		{
			// A missing connector gives null here, which is only traced; later reads of
			// PrimaryTdmStreamSampleRate will then fail.
			this.primaryTdmStreamSampleRateStatus = tdmResourcesProvider.GetMadiConnectors(rangeIndex).FirstOrDefault()?.SampleRateStatus;
			if (this.primaryTdmStreamSampleRateStatus != null)
			{
                this.primaryTdmStreamSampleRateStatus.SampleRateChanged += this.OnMadiPrimaryPortRangeSampleRateChanged;    // primary TDM frame Rate changed.
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Could not get a SampleRateStatus");
			}

			// If we have one, listen for changes of LastInStateAppliedToHardware.
			this.srcControllerWrapper = tdmResourcesProvider.SrcController;
            // The controller is optional; without it, GetLimitingSampleRate never uses the
            // soft-frame rate.
            if (this.srcControllerWrapper != null)
            {
				this.srcControllerWrapper.LastInStateAppliedToHardwareChanged += this.OnSrcControllerLastInStateAppliedToHardwareChanged;
			}

			// Unlike the primary status, this one is not checked for null before subscribing.
			this.danteSoftFrameSampleRateStatus = tdmResourcesProvider.GetDanteSampleRateStatus(rangeIndex);

			// Listen to the Soft-Frame Dante sample-rate status changes.
            this.danteSoftFrameSampleRateStatus.SampleRateChanged += this.OnDanteSoftFrameSampleRateChanged;
		}

		/// <summary>
		/// Called by derived types to ask for the maximum accessible TDM channels to be recomputed.
		/// </summary>
		protected abstract void RefreshMaximumAccessibleTdmChannels();

		/// <summary>
		/// Gets the maximum accessible TDM channel count last computed by this instance.
		/// </summary>
		public ushort MaximumAccessibleTdmChannels
		{
			get
			{
				return this.maxAccessibleTdmChannels;
			}

			protected set
			{
				// The event is raised only on a real change, so recomputing after each sample rate
				// event does not notify listeners repeatedly.
				if (this.maxAccessibleTdmChannels == value)
				{
					return;
				}

				this.maxAccessibleTdmChannels = value;

				this.OnMaximumAccessibleTdmChannelsChanged();
			}
		}

		/// <summary>Called when the primary MADI sample-rate changes.</summary>
		/// <param name="sender">the event source.</param>
		/// <param name="e">the sample-rate event arguments.</param>
		private void OnMadiPrimaryPortRangeSampleRateChanged(object sender, SampleRateEventArgs e)
		{
			// All three triggers lead to the same recompute, so a derived type reads both rates
			// and the SRC state fresh each time.
			this.RefreshMaximumAccessibleTdmChannels();
		}

		/// <summary>Called when the Dante soft-frame sample-rate changes.</summary>
		/// <param name="sender">the event source.</param>
		/// <param name="e">the sample-rate event arguments.</param>
		private void OnDanteSoftFrameSampleRateChanged(object sender, SampleRateEventArgs e)
		{
			this.RefreshMaximumAccessibleTdmChannels();
		}

		/// <summary>Called when the Src-Controller's LastInStateAppliedToHardware value changes.</summary>
		/// <param name="sender">the event source.</param>
		/// <param name="e">the event arguments.</param>
		private void OnSrcControllerLastInStateAppliedToHardwareChanged(object sender, EventArgs e)
		{
			this.RefreshMaximumAccessibleTdmChannels();
		}
	}
}
