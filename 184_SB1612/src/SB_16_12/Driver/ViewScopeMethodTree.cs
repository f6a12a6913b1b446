using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolteRen;
using PRIRORA.SolteRen.StaticRouting;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Messages;
using PRIRORA.SolraLor.Packages;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Protocol;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Protocol;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    using System.Diagnostics;

    /// <summary>
    ///   <para>
    ///   Device driver for the SB 16.12 B device.
    ///</para>
    /// </summary>
    [SB_16_12_Specification(16 /* max audio output channel count */, 0 /* max audio output bundle count */, 0 /* max protocol channel count */,
      0 /* max clock frequency */, 0 /* static routing ownership slots */, 0 /* static routing transmit device count */, 0 /* static routing sample rate device count */,
                          ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 16.12 B", false)]
    [DeviceContracts]
    internal sealed class ViewScopeMethodTree : ServerDictionaryMethodTree<CompensatedDeviceParameterId>
    {
        #region Class Data
        /// <summary>
        /// The B model has its own trace source names, so its output can be told apart from model A
        /// in logs.
        /// </summary>
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver");
        private static readonly SeverityTraceSource InfoSeverity = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver(info)", System.Diagnostics.SourceLevels.Information);
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the SB_16_12_B_DeviceDriver class.
        /// </summary>
        ///
        /// <param name="host">   The device host.</param>
        /// <param name="indexOnHost">         The device index.</param>
        public ViewScopeMethodTree(IHostsDevices host, ushort indexOnHost)
          : base(host, indexOnHost)
        {}
        #endregion

        #region DriverBase Overrides

        /// <summary>
        /// Gets the severity trace source used by this device.
        /// <note>
        /// Should <b>not</b> be hosted on the device itself as this
        /// property could be get and set by another thread.
        /// </note>
        /// </summary>
        /// <value>
        /// The trace source.
        /// </value>
        public override SeverityTraceSource Trace
        {
            get { return Severity; }
        }

        /// <summary>
        /// Gets the information level severity trace source used by this device.
        /// <note>
        /// Should not be hosted on the device itself.
        /// </note>
        /// </summary>
        /// <value>
        /// The trace source.
        /// </value>
        public override SeverityTraceSource InfoTrace
        {
            get { return InfoSeverity; }
        }

        /// <summary>
        /// Gets a audio device builder.
        /// Called by Device constructor.
        /// </summary>
        /// <returns>
        /// A reference to the IO driver builder.
        /// </returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // The inputs from this builder are cast to CommandTokenMethodTree, so the builder must
            // create that type.
            return new TreeNodeTokenMethodTree();
        }
        #endregion

        #region DeviceDriverBase Overrides

        /// <summary>
        /// Creates root level io point containers that delegate to netHost. The containers
        /// are root in the sense that they have no parent IO point container, but each has
        /// an sub collection containing various devices. subs that connect to point containers are also created,
        /// by calling DanteDevice.IO.BuildAndRegisterIO(netHost) for each point container.
        /// The device types depend on the specification of the Device.
        /// Called by DanteDevice constructor.
        /// </summary>
        ///
        /// <param name="netHost">   The net host.</param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base builds the collections first. This model skips mute, compensation and
            // sample rate wiring, and its specification lists no bundles or static routing slots.
            base.BuildAndRegisterIO(netHost);

            // A local is used rather than a field because nothing after construction reads the
            // collection.
            var deviceIOCollection = GetDeviceIOCollection(SubHostId.OutputDeviceIOCollection);
            SplitToolbarAndPublishLine(deviceIOCollection);

            ResolveDirectoryAndPublishLine(deviceIOCollection);
        }

        protected override PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter DisableAspectAndPublishLine()
        {
            // This uses the B parameter id set, CompensatedDeviceParameterId. The
            // DeviceParameterId values of model A do not apply here.
            return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.DeviceLocalOwnershipState);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Connect aggregate parameter to toolbar if aggregate has one.
        /// </summary>
        ///
        /// <param name="deviceIOCollection">   The device IO collection.</param>
        public void SplitToolbarAndPublishLine(DeviceIOCollection deviceIOCollection)
        {
            PriroraAssert.Assert(null != deviceIOCollection);

            // The aggregate format comes from the NetworkServices id. The "as" cast leaves it null
            // if the type differs, and every input then receives null.
            PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter aggregateFormatParameter = ParametersById[CompensatedDeviceParameterId.NetworkServices] as IntDeviceParameter;

            foreach (var input in deviceIOCollection.Inputs.Cast<CommandTokenMethodTree>())
            {
                input.DeploySelectionAndPublishLine(aggregateFormatParameter);
            }
        }

        /// <summary>
        /// Adds the inputs' disable parameters to the disable state parameter.
        /// </summary>
        ///
        /// <param name="deviceIOCollection">   The device IO collection.</param>
        public void ResolveDirectoryAndPublishLine(DeviceIOCollection deviceIOCollection)
        {
            PriroraAssert.Assert(null != deviceIOCollection);

            // Disable state
            PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>[] disableParameters = deviceIOCollection.Inputs.Cast<CommandTokenMethodTree>().SelectMany(i => i.CloseStubAndPublishLine).ToArray();
            // Registration is additive with no clear first, so this must run only once per build.
            GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.DisableState).RegisterSwitchParameters(disableParameters);
        }
        #endregion

        /// <summary>
        ///  A driver factory for the SB 16.12 B device.
        /// </summary>
        internal sealed class NodeProviderMethodTree : ActivityEditorMethodTree<ViewScopeMethodTree>
        {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the factory for the given
        /// SB_16_12_B_DeviceClassification.
        /// </summary>
        internal NodeProviderMethodTree(SB_16_12_B_DeviceClassification classification)
            : base(classification)
        {}
        #endregion

        #region ActivityEditorMethodTree Overrides
        /// <summary>
        /// Creates a new ViewScopeMethodTree object.
        /// This function can be overridden in derived classes to allow specification of a derived driver.
        /// </summary>
        ///
        /// <param name="host">        The host.</param>
        /// <param name="indexOnHost"> Zero-based index of the on host.</param>
        ///
        /// <returns>
        /// A reference to a new device object.
        /// </returns>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            // The factory always returns the B driver for the host index it is given.
            return new ViewScopeMethodTree(host, indexOnHost);
        }
        #endregion
      }
    }
}
