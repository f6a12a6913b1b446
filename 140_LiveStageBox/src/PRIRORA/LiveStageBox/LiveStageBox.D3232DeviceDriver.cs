using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.Madi;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.UtilsLib;
using LiveStageBox;

namespace PRIRORA.LiveStageBox
{
	/// <summary>
	/// Driver for the D 32.32 box; the classification name doubles as the key the factory uses to
	/// list supported models.
	/// </summary>
	[DeviceClassification("Live I/O D 32.32", true)]
	internal sealed class D3232DeviceDriver : StageBoxDeviceDriver
	{
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LiveStageBox.D3232DeviceDriver");

		private static readonly SeverityTraceSource s_infoTrace =
			new SeverityTraceSource("LiveStageBox.D3232DeviceDriver(info)", SourceLevels.Information);

		private DeviceIOCollection m_bulkIOCollection;

		/// <summary>
		/// Two 053 I/O cards behind the router card; this configuration is also the key the
		/// detector matches memory against, so it must differ from every other model's.
		/// </summary>
		public static readonly PRIRORA.RouterCard.Configuration RouterCardConfiguration = new PRIRORA.RouterCard.Configuration(
			new[] {PRIRORA.IOCard.Configuration.Standard053, PRIRORA.IOCard.Configuration.Standard053});

		internal D3232DeviceDriver(IHostsDevices host, ushort indexOnHost) :
			base(host, indexOnHost, RouterCardConfiguration)
		{
			FinishInit();
		}

		/// <summary>
		/// Built fresh on each read, so callers get a snapshot; the RENSAVIA pair settings come from the
		/// router card after the common fields are filled.
		/// </summary>
		public override DeviceSettings Settings
		{
			get
			{
				var settings = new D3232Settings();
				FillDeviceSettings(settings);
				settings.RensaviaInputs = RouterCard041.RensaviaInputPairSettings().ToArray();
				settings.RensaviaOutputs = RouterCard041.RensaviaOutputPairSettings().ToArray();
				return settings;
			}
		}

		public override SeverityTraceSource Trace { get { return s_trace; } }

		public override SeverityTraceSource InfoTrace { get { return s_infoTrace; } }

		protected override DeviceIOCollection BulkDeviceIO { get { return m_bulkIOCollection; } }

		/// <summary>
		/// The bulk sub-host must exist before the collection that hangs off it, and the collection
		/// must be attached before the router card binds RENSAVIA I/O to it.
		/// </summary>
		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);

			BuildBulkIOSubHost(netHost);
			// 16 inputs and 16 outputs of digital audio, grouped in pairs of 2 for RENSAVIA labelling.
			m_bulkIOCollection = new DeviceIOCollection(
				BulkIOSubHost, 16, 16, Signals.Audio, 2, new RensaviaComponentLabeller(), new PairedDeviceIOLabeller());

			AttachIO(m_bulkIOCollection, true);
			RouterCard041.BuildRensaviaIO(m_bulkIOCollection.Inputs.GetEnumerator(), m_bulkIOCollection.Outputs.GetEnumerator());
		}
	}
}
