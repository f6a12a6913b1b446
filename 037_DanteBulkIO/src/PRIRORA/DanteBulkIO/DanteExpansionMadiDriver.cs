using System;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteBulkIO
{
	/// <summary>MEF-exported audio card for the Dante expansion port in the console, hosted on the audio engine.</summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public sealed class DanteExpansionMadiDriver : MadiPortRangeDriver
	{
		/// <summary>Index of the MADI port range within the owning LocalMadiDspIO.</summary>
		public const int MadiPortRangeIndex = 0;

		/// <summary>Fixed slot index of the Dante expansion port on the audio engine.</summary>
		public const ushort DanteFixedSlotIndex = 15;

		/// <summary>Provides access to the Dante expansion MADI/TDM resource set.</summary>
		private readonly IProvidesDanteExpansionMadiResources madiResourcesProvider;
		/// <summary>
		/// Initializes a new DanteExpansionMadiDriver instance.
		/// </summary>
		/// <param name="localMadiDspIOConfigurer">Configures the DSP IO at the driver's primary MADI ports.</param>
		[ImportingConstructor]
		private DanteExpansionMadiDriver(LocalMadiDspIOConfigurer localMadiDspIOConfigurer)
			: base(
			MadiPortRangeIndex, new PrimaryMadiPortDriver[] { ConnectConfigAndAddCommand(DanteExpansionMadiResourcesBuilder.Instance()) },
			PRIRORA.NetworkTypes.Redundancy.RedundancyRank.Main)
		{
			// Stored again from the same Instance() call that fed the base constructor, so the
			// port driver and this property refer to one provider only if Instance() returns a
			// single object.
			this.madiResourcesProvider = DanteExpansionMadiResourcesBuilder.Instance();

			this.Name = "Dante Expander";

			this.Regularity = DanteExpansionRecorderConfiguration.Regularity;
			// Runs after the base constructor, so PrimaryMadiPortDrivers already holds the one
			// driver built by ConnectConfigAndAddCommand.
			localMadiDspIOConfigurer.ConfigureDspIOAtPorts(this.PrimaryMadiPortDrivers);
		}

		#region Reporters / Traces

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DanteBulkIO.DanteExpansionMadiDriver");

		#endregion // Reporters

		/// <summary>
		/// Creates and configures the primary MADI port driver with the MADI connector,
		/// host attachments, and peripheral sample rate provider.
		/// </summary>
		/// <param name="danteExpansionMadiResourcesProvider">The <see cref="IProvidesDanteExpansionMadiResources"/> instance containing MADI connectors and sample rate status.</param>
		/// <returns>A configured <see cref="MainDspCorePrimaryMadiPortDriver"/> for the Dante expansion port.</returns>
		private static PrimaryMadiPortDriver ConnectConfigAndAddCommand(IProvidesDanteExpansionMadiResources danteExpansionMadiResourcesProvider)
		{
			// Runs inside the base-constructor argument list, before any instance state exists; a
			// null provider would otherwise fail on the next call.
			PriroraAssert.Assert(danteExpansionMadiResourcesProvider != null, "danteExpansionMadiResourcesProvider != null");

			// Only the first connector of range 0 is used; an empty sequence yields null rather
			// than throwing.
			var madiConnector = danteExpansionMadiResourcesProvider.GetMadiConnectors(DanteExpansionMadiDriver.MadiPortRangeIndex).FirstOrDefault();
			var sampleRateStatus = danteExpansionMadiResourcesProvider.GetDanteSampleRateStatus(DanteExpansionMadiDriver.MadiPortRangeIndex);

			// A missing connector is only traced here; the port driver is still built, so the
			// failure shows on first use rather than during MEF composition.
			if (madiConnector == null)
			{
				DanteExpansionMadiDriver.traceSource.TraceEvent(TraceEventType.Error, 0, "There was a problem with the MadiConnector.");
				// Continue with crash-on-access instead of at object construction.
			}

			if (sampleRateStatus == null)
			{
				DanteExpansionMadiDriver.traceSource.TraceEvent(TraceEventType.Error, 0, "There was a problem with the SampleRateStatus.");
				// Continue with crash-on-access instead of at object construction.
			}

			// The connector is fetched a second time instead of reusing madiConnector; both
			// lookups must return the same connector for the check above to mean anything.
			var portDriver = new MainDspCorePrimaryMadiPortDriver(
				new MadiPortNetDomains(
					danteExpansionMadiResourcesProvider.GetMadiConnectors(DanteExpansionMadiDriver.MadiPortRangeIndex).FirstOrDefault(),
					DanteExpansionMadiDriver.DanteFixedSlotIndex),
				null);

			// The port is the first on its host and is deliberately not linked to a host or a
			// group.
			portDriver.IndexOnHost = 0;
			portDriver.AssociateWithHost = false;
			portDriver.AssociateWithGroup = false;

			// The sample rate status is also fetched again; if it was null above, the provider is
			// created around null.
			portDriver.PeripheralSampleRateProvider = new SampleRateStatusProvider(
				danteExpansionMadiResourcesProvider.GetDanteSampleRateStatus(DanteExpansionMadiDriver.MadiPortRangeIndex),
				"Live Dante Expansion");

			return portDriver;
		}

		/// <summary>Short human-readable classification of this driver, e.g. "Dante".</summary>
		public override string ShortClassification
		{
			get
			{
				return "Dante";
			}
		}

		/// <summary>Trace source used by this driver for diagnostic logging.</summary>
		public override SeverityTraceSource Trace
		{
			get
			{
				return DanteExpansionMadiDriver.traceSource;
			}
		}

		/// <summary>The Dante expansion MADI/TDM resource set provider used for hardware I/O.</summary>
		public IProvidesDanteExpansionMadiResources MadiResourcesProvider
		{
			get
			{
				return this.madiResourcesProvider;
			}
		}
	}
}
