/*
 * Provides the driver base shared by two ZenleLin device models, plus the two sealed models. The
 * models differ in their classification and specification attributes and trace sources, and only
 * the standard model supplies a diagnostic events builder. Once the device IO is built and
 * registered, the base hooks the C1 control switch and hands ownership contexts to up to three
 * ownership macros, then runs the inherited handling. Switch events keep the C1Control sub-host's
 * IsConnected in step, and Dispose removes those handlers. AttachDeviceParameters attaches the
 * inherited parameters first and then each non-null entry of additionalParameters.
 */
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenleLin.Driver
{
    // ReSharper disable once InconsistentNaming
    internal abstract class ZenleLinDeviceDriverBase : PriroraDanteDeviceDriver, IOwnable
    {
        #region Fields
        private LocalOwnershipEnforcer ownershipEnforcer;
        /// <summary>
        /// Holds extra parameters that are attached after the inherited ones; null entries are
        /// allowed and are skipped.
        /// </summary>
        private List<DeviceParameter> additionalParameters = new List<DeviceParameter>();
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
        private SwitchDeviceParameter c1ControlSwitch;
        private OwnershipMacroDeviceParameter firstOwnershipMacro;
        private OwnershipMacroDeviceParameter secondOwnershipMacro;
        private OwnershipMacroDeviceParameter thirdOwnershipMacro;
        private LocalOwnershipStateDeviceParameter localOwnershipState;
        #endregion

        #region Constructors
        internal ZenleLinDeviceDriverBase(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
            PriroraAssert.Assert(host != null);
        }
        #endregion

        #region IOwnable
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;
        #endregion

        #region PriroraDanteDeviceDriver
        public override string ParameterNamePrefix => "ZenleLin.Device.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }
        #endregion

        #region DanteDeviceDriver
        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter => localOwnershipState;

        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new GpiChannelsBuilder();
        }

        protected override void HandleBuiltAndRegisteredIO()
        {
            // Handlers and ownership contexts are set up before base.HandleBuiltAndRegisteredIO,
            // so both are in place when the inherited handling runs.
            AttachC1ControlHandlers();

            RegisterOwnershipContexts();

            base.HandleBuiltAndRegisteredIO();
        }

        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            foreach (var parameter in additionalParameters.WhereNotNull())
            {
                AttachParameter(parameter);
            }
        }
        #endregion

        #region Instance Methods
        /// <summary>
        /// Each macro present is given the contexts of every IO in the ZenleLin ownership domain.
        /// With no macros, or no matching IO, nothing is registered.
        /// </summary>
        private void RegisterOwnershipContexts()
        {
            // Unset macros are dropped, so if none is set the loop below does nothing. For
            // example, if only the first and third macros are set, both receive the same contexts
            // array.
            var ownershipMacroParams = new[] {firstOwnershipMacro, secondOwnershipMacro, thirdOwnershipMacro}.WhereNotNull().ToArray();
            // Only IO that is in the ZenleLin ownership domain and also implements IOwnable
            // contributes a context. GpiOutput can qualify, while GpiInput is always dropped by
            // OfType because it does not implement IOwnable.
            var ownershipContexts = DanteDeviceIO.Where(io => io.OwnershipDomainId == DomainId.ZenleLin).OfType<IOwnable>().Select(ownable => ownable.OwnershipContext).ToArray();

            foreach (var parameter in ownershipMacroParams)
                parameter.RegisterOwnershipContexts(ownershipContexts);
        }

        private void AttachC1ControlHandlers()
        {
            // The switch is copied to a local so the null check and both subscriptions use the
            // same reference.
            var c1SubControl = c1ControlSwitch;

            if (c1SubControl == null)
                return;

            c1SubControl.ValueUpdated += OnC1ControlValueUpdated;
            c1SubControl.IsEnabledChanged += OnC1ControlEnabledChanged;
        }

        private void DetachC1ControlHandlers()
        {
            var controlPanel = c1ControlSwitch;
            
            if (controlPanel == null)
                return;

            // Removes the same two handlers that AttachC1ControlHandlers adds; with no switch,
            // this method does nothing.
            controlPanel.ValueUpdated -= OnC1ControlValueUpdated;
            controlPanel.IsEnabledChanged -= OnC1ControlEnabledChanged;
        }

        private void UpdateC1ControlConnection()
        {
            var c1SubControl = c1ControlSwitch;
            // Both the switch and the C1Control collection must exist; if either is missing, the
            // sub-host's state is left as it is.
            var deviceIOCollection = GetDeviceIOCollection(SubHostId.C1Control);

            if (c1SubControl == null || deviceIOCollection == null)
                return;

            // A disabled switch always leaves the sub-host connected, and an enabled one sets the
            // connection to its value: disabled gives true, enabled with true gives true, and
            // enabled with false gives false.
            deviceIOCollection.SubHost.IsConnected = !c1SubControl.IsEnabled || c1SubControl.FormattedValue;
        }

        /// <summary>
        /// Value changes and enable changes both re-run the same computation, because either one
        /// can change the result.
        /// </summary>
        private void OnC1ControlValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateC1ControlConnection();
        }

        private void OnC1ControlEnabledChanged(object sender, EventArgs e)
        {
            UpdateC1ControlConnection();
        }
        #endregion
        

        #region Disposable
        /// <summary>
        /// Handlers are removed only on the disposing path, and the finally makes base.Dispose run
        /// even if detaching throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    DetachC1ControlHandlers();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }

    #region Device Driver
    /// <summary>
    /// The GPI and GPO maxima here are 512 each, twice the SRC model's 256, while the DSI, DSO and
    /// PSU counts are the same.
    /// </summary>
    [DeviceClassificationAttribute("ZenleLin", false)]
    [DeviceSpecificationAttribute(maxGpiChannel: 512, maxGpoChannel: 512, maxDsiChannel: 12, maxDsoChannel: 12, maxMetasourceChannel: 0, maxMetadestinationChannel: 0, PsuCount = 2, ImplementsRenraTroProtocol = true)]
    [ZenleLinDeviceContracts]
    internal sealed class ZenleLinDeviceDriver : ZenleLinDeviceDriverBase
    {
        internal ZenleLinDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        #region PriroraDanteDeviceDriver
        private static readonly SeverityTraceSource SourceTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");
        public override SeverityTraceSource Trace => SourceTrace;

        private static readonly SeverityTraceSource SourceInfoTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver(info)", System.Diagnostics.SourceLevels.Information);
        public override SeverityTraceSource InfoTrace => SourceInfoTrace;
        #endregion

        #region DanteDeviceDriver

        /// <summary>
        /// Only this model overrides the diagnostic events builder; the SRC model keeps the
        /// inherited one.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new ZenleLinDiagnosticEventsBuilder();
        }
        #endregion
    }

    [DeviceClassificationAttribute("ZenleLin SRC", false)]
    [DeviceSpecificationAttribute(maxGpiChannel: 256, maxGpoChannel: 256, maxDsiChannel: 12, maxDsoChannel: 12, maxMetasourceChannel: 0, maxMetadestinationChannel: 0, PsuCount = 2, ImplementsRenraTroProtocol = true)]
    [ZenleLinDeviceContracts]
    internal sealed class ZenleLinSrcDeviceDriver : ZenleLinDeviceDriverBase
    {
        /// <summary>
        /// This constructor is public, unlike ZenleLinDeviceDriver's internal one.
        /// </summary>
        public ZenleLinSrcDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        #region PriroraDanteDeviceDriver
        private static readonly SeverityTraceSource SourceTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");
        public override SeverityTraceSource Trace => SourceTrace;

        private static readonly SeverityTraceSource SourceInfoTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)", System.Diagnostics.SourceLevels.Information);
        public override SeverityTraceSource InfoTrace => SourceInfoTrace;
        #endregion
    }
    #endregion
}
