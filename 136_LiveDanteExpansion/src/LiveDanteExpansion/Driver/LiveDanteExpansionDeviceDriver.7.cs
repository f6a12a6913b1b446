using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.Driver
{

    /// <summary>
    /// Attributes are metadata, information about the class that is used
    /// by other components.
    /// Here they give the device's channel specification and its
    /// classification name.
    /// </summary>
    [DeviceSpecification(64, 64)]
    [DeviceClassification("Live Dante Expansion",false)]
    internal sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
    {
        /// <summary>
        /// This is a declaration of this class's tracesource object.  It's
        /// static so that only once instance exists for all the actual instances
        /// of a particular class.  This way, they can share the same tracesource
        /// node.
        /// </summary>

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver");

        /// <summary>
        /// This is an overridden property that exposes the tracesource
        /// of this driver.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            // Every driver instance returns this one static trace source, so output from all slots
            // goes to the same node.
            get { return traceSource; }
        }

        /// <summary>
        /// Creates the driver for a device on the given host and finishes
        /// its initialisation.
        /// </summary>
        /// <param name="activeManager"></param>
        /// <param name="wrapperSet"></param>
        /// <param name="outputDisposed"></param>
        public LiveDanteExpansionDeviceDriver(IHostsDevices activeManager, ushort wrapperSet, ResourceImporter outputDisposed) : base(activeManager, wrapperSet, outputDisposed)
        {
            // FinishInit runs here, after the base constructor has finished, so it can rely on
            // everything the base constructor set up.
            FinishInit();
        }

    }

    /// <summary>
    /// This class is the factory that creates the device drivers. It exports
    /// an instance of itself to MEF, so only one of them is ever created,
    /// and it hands each driver the resource that it's importing.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceDriverFactory))]
    internal class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory
    {
        /// <summary>
        /// Both fields are set once by the importing constructor and never change, because the
        /// factory is a shared part used for every slot.
        /// </summary>
        private readonly LiveDanteExpansionDeviceClassification deviceClassification;
        private readonly ResourceImporter apiStubGenerator;

        /// <summary>
        /// ImportingConstructor is an attribute and in general, an instance of MEF or
        /// composition container/framework passes the resource that is needed after
        /// it's done resolving the imports as a parameter at the time of construction.
        /// In this case, the device classification is passed and assigned to a
        /// local field. apiStubGenerator is passed and assigned to a local field.
        /// </summary>
        /// <param name="deviceClassification"></param>
        /// <param name="apiStubGenerator"></param>
        [ImportingConstructor]
        LiveDanteExpansionDeviceDriverFactory(LiveDanteExpansionDeviceClassification deviceClassification, ResourceImporter apiStubGenerator)
        {
            this.deviceClassification = deviceClassification;
            this.apiStubGenerator = apiStubGenerator;
        }

        /// <summary>
        /// The classification of the devices created by this factory.
        /// </summary>
        public override DanteDeviceClassification DeviceClassification
        {
            get
            {
                // The specific classification is returned through its DanteDeviceClassification
                // base type, the type this override has to declare.
                return deviceClassification;
            }
        }

        /// <summary>
        /// Overridden property that contains the type information, never
        /// an instance of it, for the device driver associated with this
        /// component(factory).
        /// </summary>
        public override Type DeviceType
        {
            get
            {
                // This returns the driver's type, not an instance, so the host can read the
                // DeviceSpecification and DeviceClassification attributes without creating a
                // driver.
                return typeof(LiveDanteExpansionDeviceDriver);
            }
        }

        /// <summary>
        /// Creates a new instance of the driver as a specific device on whatever host.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="indexOnHost"></param>
        /// <returns></returns>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            // Each driver gets the same ResourceImporter that this shared factory received, so all
            // drivers made by it share one importer.
            return new LiveDanteExpansionDeviceDriver(host, indexOnHost, apiStubGenerator);
        }

    }

    /// <summary>
    /// The startup part is exported as a bootstrap component; the importer it derives from collects
    /// the ILiveDanteExpansionInitComponent parts.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LiveDanteExpansionStartup : InitComponentImporter<ILiveDanteExpansionInitComponent>, IServerBootstrapComponent
    {
    }
}
