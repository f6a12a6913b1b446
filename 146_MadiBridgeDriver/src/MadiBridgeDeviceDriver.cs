using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.MadiBridge.Driver
{
	/// <summary>
	/// Specification of the unit: 64 and 64 channels, 4 and 4 general-purpose inputs and outputs,
	/// two power supplies, and support for the RenraTro protocol.
	/// </summary>
	[DeviceClassification("MADI Bridge", false)]
	[MadiBridgeDeviceContracts]
	[DeviceSpecification(
		64,
		64,
		4,
		4,
		0,
		0,
		PsuCount = 2,
		ImplementsRenraTroProtocol = true)] // special 'DeviceSpecification' attribute. 
	internal sealed class MadiBridgeDeviceDriver : PriroraDanteDeviceDriver, IOwnable
	{
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver");

		private static readonly SeverityTraceSource infoTraceSource =
			new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver(info)", System.Diagnostics.SourceLevels.Information);

		public MadiBridgeDeviceDriver(IHostsDevices host, ushort indexOnHost)
			: base(host, indexOnHost)
		{
			FinishInit();
		}

		IOwnershipContext IOwnable.OwnershipContext
		{
			// Unlike the GPI output, this does not check for a missing enforcer and throws if it
			// is null.
			get { return ownershipEnforcer.OwnershipContext; }
		}

		public override string ParameterNamePrefix
		{
			get { return "MadiBridge.Device."; }
		}

		public override SeverityTraceSource Trace
		{
			get { return traceSource; }
		}

		public override SeverityTraceSource InfoTrace
		{
			get { return infoTraceSource; }
		}

		/// <summary>
		/// Links every ownership context in the GPO domain to each ownership macro that is present,
		/// so a macro acts on all those parts together.
		/// </summary>
		private void LinkOwnershipMacroContexts()
		{
			// Register a linked ownership context between Ownership Macros
			OwnershipMacroDeviceParameter[] macros = new[]
			                        {
				                        firstOwnershipMacro,
				                        secondOwnershipMacro,
				                        thirdOwnershipMacro,
			                        }
			                        .WhereNotNull()
			                        .ToArray();

			// Only IO whose ownership domain is Gpo and that implements IOwnable contributes. A
			// GPI output with no enforcer gives a null context here.
			IOwnershipContext[] contexts = DanteDeviceIO.Where(io => io.OwnershipDomainId.HasValue && io.OwnershipDomainId.Value == DomainId.Gpo).OfType<IOwnable>().Select(ownable => ownable.OwnershipContext).ToArray();

			foreach (OwnershipMacroDeviceParameter macro in macros)
				macro.RegisterOwnershipContexts(contexts);
		}

		protected override DeviceIOBuilder GetGpiChannelsBuilder()
		{
			return new GpiChannelsBuilder();
		}

		protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
		{
			return new MadiBridgeDiagnosticEventsBuilder();
		}

		/// <summary>
		/// Builds the device parameters through the registered factories and picks the ones the
		/// driver handles by id: the local ownership state, which the device-level ownership context
		/// reads, and the three GPO ownership macros.
		/// </summary>
		protected override void BuildDeviceParameters()
		{
			enumeratedParameters = ParameterRangeBuilder.Instance.BuildParameters<DeviceParameterId>(this);
			deviceParameters = enumeratedParameters.Values.ToList();
			deviceParameters.WhereNotNull().ConfigureStatePropagationPolicy();
			renraTroParametersBuilder = new RenraTroDeviceParametersBuilder<DeviceParameterId>(enumeratedParameters);

			localOwnershipState = enumeratedParameters[DeviceParameterId.LocalOwnership] as LocalOwnershipStateDeviceParameter;
			firstOwnershipMacro = enumeratedParameters[DeviceParameterId.OwnAllUnownedGpos] as OwnershipMacroDeviceParameter;
			secondOwnershipMacro = enumeratedParameters[DeviceParameterId.OwnOrTakeAllGpos] as OwnershipMacroDeviceParameter;
			thirdOwnershipMacro = enumeratedParameters[DeviceParameterId.ReleaseAllOwnedGpos] as OwnershipMacroDeviceParameter;

			// The device-level context gates the device parameters marked SubjectToOwnership.
			ownershipEnforcer = new LocalOwnershipEnforcer<DeviceParameterId>(
				new OwnershipContext<DeviceParameterId>(Enumerable.Empty<PRIRORA.SolraLor.Domains.Domain>(), id => enumeratedParameters[id]));

			base.BuildDeviceParameters();
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return renraTroParametersBuilder;
		}

		protected override void HandleBuiltAndRegisteredIO()
		{
			// The contexts are linked before the base handler runs, because it needs every IO to
			// be built and registered first.
			LinkOwnershipMacroContexts();

			base.HandleBuiltAndRegisteredIO();
		}

		protected override void AttachDeviceParameters(Host netHost)
		{
			// Base parameters are attached first, then this device's own parameters, skipping null
			// entries.
			base.AttachDeviceParameters(netHost);

			foreach (DeviceParameter parameter in deviceParameters.WhereNotNull())
				AttachParameter(parameter);
		}

		#region Private Fields

		private LocalOwnershipEnforcer ownershipEnforcer;
		private List<DeviceParameter> deviceParameters;
		private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
		private EnumeratedParametersCollection<DeviceParameterId> enumeratedParameters;
		private OwnershipMacroDeviceParameter firstOwnershipMacro;
		private OwnershipMacroDeviceParameter secondOwnershipMacro;
		private OwnershipMacroDeviceParameter thirdOwnershipMacro;
		private LocalOwnershipStateDeviceParameter localOwnershipState;

		#endregion
	}
}
