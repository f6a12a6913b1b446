/*
 * Adapts a SampleRateStatus into a sample-rate source that is also a diagnostic component. The
 * constructor subscribes to the status's change event, and each change is raised again as this
 * object's own SampleRateChanged, with this adapter as sender and the new rate wrapped in
 * EnumValueEventArgs. Both diagnostic names return the same fixed label.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace DanteBulkIO
{
	internal sealed class LiveDanteExpansionSampleRate : IHasSampleRate, PRIRORA.IODevice.IDiagnosticComponent
	{
		private const string DiagnosticName = "Live Dante Expansion";
		private readonly SampleRateStatus sampleRateStatus;

		public LiveDanteExpansionSampleRate(SampleRateStatus sampleRateStatus)
		{
			this.sampleRateStatus = sampleRateStatus;
			this.sampleRateStatus.SampleRateChanged += SampleRateStatusOnSampleRateChanged;
		}

		public SampleRate SampleRate
		{
			// A status with no rate yet reports Unknown rather than null.
			get { return sampleRateStatus.SampleRate ?? SampleRate.Unknown; }
		}

		public event EventHandler<EnumValueEventArgs<SampleRate>> SampleRateChanged;

		private void OnSampleRateChanged(EnumValueEventArgs<SampleRate> e)
		{
			// Copying the delegate to a local keeps a handler that unsubscribes between the null
			// check and the call from causing a null invocation.
			EventHandler<EnumValueEventArgs<SampleRate>> handler = SampleRateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void SampleRateStatusOnSampleRateChanged(object sender, SampleRateEventArgs e)
		{
			OnSampleRateChanged(new EnumValueEventArgs<SampleRate>(e.SampleRate));
		}

		public string SystemName
		{
			get { return DiagnosticName; }
		}

		public string UserFriendlyName
		{
			get { return DiagnosticName; }
		}
	}
}
