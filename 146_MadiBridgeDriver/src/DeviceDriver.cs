/*
 * Defines a device driver and the parts around it, all exported so a composition container can
 * find them. The container builds MadiBridgeDeviceDriverFactory with an imported classification
 * and resource importer. Each CreateDevice call makes a new MadiBridgeDeviceDriver that shares
 * those resources. When the base driver asks for GPI channels, GpiChannelsBuilder returns four
 * GpiInput or four GpiOutput objects per slot, chosen by the profile's IO style. Separate lookup
 * classes map each parameter id enum to a factory type, and a provider lists parameter id enum
 * types for the snapshot serializer.
 */
namespace MadiBridge.Driver
{
    #region Using directives.

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using JetBrains.Annotations;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;
    using PRIRORA.IODevice.Snapshotting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.MadiBridge;
    using PRIRORA.MadiBridge.Driver;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    #endregion

    #region Device driver class.

    /// <summary>
    ///   <para>
    ///     The device driver class.
    ///   </para>
    /// </summary>
    [DeviceClassification("MADI Bridge", false)]
    [DeviceSpecification(64, 64, 4, 4, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    internal sealed class MadiBridgeDeviceDriver : DanteDeviceDriver<DeviceParameterId>
    {
        #region Private members.

        /// <summary>
        /// One static trace source is shared by every driver instance; the Trace override below
        /// hands it to base-class code so its output goes under this driver's source name.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver", true);
        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }
        #endregion

        #region Public functions.

        /// <summary>
        /// <para>
        /// Initializes a new instance of the<see cref="MadiBridgeDeviceDriver"/>class.
        /// </para>
        /// </summary>
        /// <param name="host">Host device that we are located on.</param>
        /// <param name="indexOnHost">Our index on our host.</param>
        /// <param name="resources">Resources that are required by this device. They are passed to and from other device drivers on the host.</param>
        /// <remarks>
        /// <para>
        /// Constructor is called when the device is created.
        /// </para>
        /// </remarks>
        public MadiBridgeDeviceDriver(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
            // Runs last, so it sees fields the base constructor has already set from host,
            // indexOnHost and resources.
            FinishInit();
        }

        /// <summary>
        /// <para> 
        /// Creates the GPI inputs and outputs of the device.
        /// </para>
        /// </summary>
        /// <param name="resources">The resources passed to the <see cref="DeviceIOBuilder"/>.</param>
        /// <returns>A device I/O builder for the GPI I/O instances.</returns>
        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            // Each call returns a fresh builder that holds the same resource importer this driver
            // was built with, so channel parameters use its ParameterRangeBuilder.
            return new GpiChannelsBuilder(resources);
        }
        #endregion
    }
    #endregion

    #region GpiChannelsBuilder 
    internal sealed class GpiChannelsBuilder : DeviceIOBuilder
    {
        #region Private Fields.

        /// <summary>
        /// Not readonly because Dispose clears it; BuildDeviceIO must therefore be called before
        /// disposal, or resources.ParameterRangeBuilder is read through a null reference.
        /// </summary>
        private ResourceImporter resources;
        #endregion

        #region Public Functions.
        public GpiChannelsBuilder(ResourceImporter resources)
        {
            this.resources = resources;
        }
        #endregion

        #region Private Functions.

        /// <summary>
        /// <para>
        /// 'Builds'  The device IO.
        /// </para>
        /// </summary>
        /// <returns>Array of device IOs.</returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // Rx profiles yield inputs and Tx profiles yield outputs. None is rejected with
            // ArgumentException, and any other enum value gets ArgumentOutOfRangeException.
            switch (ioFamilyProfile.IoStyle)
            {
                case RoutingAssignerArgs.IoStyle.None:
                    throw new ArgumentException();
                case RoutingAssignerArgs.IoStyle.Rx:
                    // Range(1, 4) gives 1-based port numbers 1, 2, 3, 4, so an Rx profile for slot
                    // S yields GpiInput(S,1) through GpiInput(S,4). ToArray<DeviceIO> types the
                    // array as the base class the override must return.
                    return Enumerable.Range(1, 4).Select(port => new GpiInput(ioFamilyProfile.Slot, port, resources.ParameterRangeBuilder)).ToArray<DeviceIO>();
                case RoutingAssignerArgs.IoStyle.Tx:
                    // Mirrors the Rx case with the same four port numbers, but builds GpiOutput
                    // objects.
                    return Enumerable.Range(1, 4).Select(port => new GpiOutput(ioFamilyProfile.Slot, port, resources.ParameterRangeBuilder)).ToArray<DeviceIO>();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The reference is dropped only on the explicit-dispose path; the finalizer path
                // (disposing false) leaves fields alone.
                if (disposing)
                {
                    resources = null;
                }
            }
            finally
            {
                // In finally so base disposal runs whatever happens in the try block.
                base.Dispose(disposing);
            }
        }
        #endregion
    }
    #endregion

    #region GpiInputParameterFactoryLookup 
    /// <summary>
    /// Shared creation means the container keeps one instance. Exporting under the
    /// ParameterFactoryLookup base type lets it be imported together with the other lookups in this
    /// namespace.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
    {
        #region Private Fields.

        /// <summary>
        /// Static, so all instances share one map. GpiState is the only entry and is backed by
        /// SwitchParameterFactory; this map gives no factory for any other GpiInputParameterId.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, Type> parameterFactories = new Dictionary<GpiInputParameterId, Type>
        {
            {GpiInputParameterId.GpiState, typeof(SwitchParameterFactory)}
        };
        #endregion

        #region Protected Functions.

        /// <summary>
        /// <para>
        /// The parameter factories.
        /// </para>
        /// </summary>
        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
        #endregion
    }
    #endregion

    #region GpiOutputParameterFactoryLookup 
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        #region Private Fields.

        /// <summary>
        /// GPI outputs use the same single mapping as inputs, GpiState to SwitchParameterFactory,
        /// but keyed by the output id enum.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories = new Dictionary<GpiOutputParameterId, Type>
        {
            {GpiOutputParameterId.GpiState, typeof(SwitchParameterFactory)}
        };
        #endregion

        #region Protected Functions.

        /// <summary>
        /// <para>
        /// The parameter factories.
        /// </para>
        /// </summary>
        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
        #endregion
    }
    #endregion

    #region DeviceParameterFactoryLookup 
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        #region Private Fields.

        /// <summary>
        /// EnableIp is the only device-level parameter with a factory here, also a
        /// SwitchParameterFactory.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
        {
            {DeviceParameterId.EnableIp, typeof(SwitchParameterFactory)}
        };
        #endregion

        #region Protected Functions.

        /// <summary>
        /// <para>
        /// The parameter factories.
        /// </para>
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
        #endregion
    }
    #endregion

    #region MadiBridgeDeviceDriverFactory 
    /// <summary>
    /// Exported both under its own type and as DeviceDriverFactory, so importers can ask for either
    /// contract and, under Shared creation, get the same single instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(DeviceDriverFactory))]
    internal class MadiBridgeDeviceDriverFactory : DeviceDriverFactory
    {
        #region Private Fields.

        private readonly MadiBridgeDeviceClassification classification;
        private readonly ResourceImporter resources;
        #endregion

        #region Public Functions.
        /// <summary>
        /// The constructor is private, so only the container creates the factory, supplying both
        /// arguments from its own exports.
        /// </summary>
        [ImportingConstructor]
        private MadiBridgeDeviceDriverFactory(MadiBridgeDeviceClassification classification, ResourceImporter resources)
        {
            this.classification = classification;
            this.resources = resources;
        }
        #endregion

        #region Protected Functions.

        /// <summary>
        /// Every call makes a new driver, but all drivers from this factory share the one imported
        /// resources object.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new MadiBridgeDeviceDriver(host, indexOnHost, resources);
        }

        /// <summary>
        /// Returns the imported classification, typed as its DanteDeviceClassification base.
        /// </summary>
        public override DanteDeviceClassification DeviceClassification
        {
            get
            {
                return classification;
            }
        }

        /// <summary>
        /// Reports the concrete driver type that CreateDevice produces.
        /// </summary>
        public override Type DeviceType
        {
            get
            {
                return typeof(MadiBridgeDeviceDriver);
            }
        }
        #endregion
    }
    #endregion

    #region MadiBridgeSnapshottableTypesProvider 
    /// <summary>
    ///   <para>
    ///     This class makes the snapshot serializer aware of all the device I/O and parameter enum types used in the device driver.
    ///   </para>
    /// </summary>
    [SnapshottableTypes(parameterIDTypes: new[] { typeof(GpiOutputParameterId), typeof(DeviceParameterId) })]
    [Export(typeof(SnapshottableTypesProvider))]
    internal sealed class MadiBridgeSnapshottableTypesProvider : SnapshottableTypesProvider
    {
    }
    #endregion

    #region GpiInput 
    /// <summary>
    /// A GPI input channel; its domains are built with the Rx style, the same style that makes
    /// GpiChannelsBuilder create inputs.
    /// </summary>
    internal sealed class GpiInput : DanteDeviceIO<GpiInputParameterId>
    {
        #region Private Fields.

        /// <summary>
        /// Static trace source shared by every GpiInput and exposed through the Trace override.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiInput", true);
        #endregion

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        /// <summary>
        /// The slot and 1-based port index go only into the domain builder; the range builder goes
        /// to the base class to shape parameter ranges.
        /// </summary>
        public GpiInput([NotNull] Slot slot, int index, [NotNull]ParameterRangeBuilder parameterRangeBuilder) : base(new GpiChannelDomainsBuilder(slot, index, RoutingAssignerArgs.IoStyle.Rx), parameterRangeBuilder)
        {
        }
    }
    #endregion

    #region GpiOutput 
    /// <summary>
    /// A GPI output channel, built like GpiInput but with the Tx style and the output parameter id
    /// enum.
    /// </summary>
    internal sealed class GpiOutput : DanteDeviceIO<GpiOutputParameterId>
    {
        #region Private Fields.

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiOutput", true);
        #endregion

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        /// <summary>
        /// The Tx style here matches the builder's Tx case, so the channel's domains agree with the
        /// branch that created it.
        /// </summary>
        public GpiOutput([NotNull] Slot slot, int index, [NotNull]ParameterRangeBuilder parameterRangeBuilder) : base(new GpiChannelDomainsBuilder(slot, index, RoutingAssignerArgs.IoStyle.Tx), parameterRangeBuilder)
        {
        }
    }
    #endregion
}
