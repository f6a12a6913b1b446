/*
 * Declares a Dante device driver for the Live Dante Expansion, a factory that builds it, and an
 * importer exported to MEF as IServerBootstrapComponent that is built on InitComponentImporter for
 * ILiveDanteExpansionInitComponent. The factory reports the classification it was given and the
 * driver type, and its CreateDevice builds a driver from a host and an index on that host. The
 * driver hands its own static trace sources to the base class and calls FinishInit once the base
 * constructor has returned.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Composition;

namespace LiveDanteExpansion.Driver
{
    [DeviceSpecification(64, 64, 0, 0, 0, 0)]
    [DeviceClassification("Live Dante Expansion", false)]
    internal sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
    {
        /// <summary>
        /// Static, so all driver instances share one trace source for each name.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver");
        /// <summary>
        /// Unlike the other source, this one is given SourceLevels.Information explicitly.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)", SourceLevels.Information);
        public override SeverityTraceSource Trace => trace;

        public override SeverityTraceSource InfoTrace => infoTrace;

        public LiveDanteExpansionDeviceDriver(IHostsDevices outputID, ushort firstLog)
            : base(outputID, firstLog)
        {
            // Placed in the derived constructor body, so it runs only after base(outputID,
            // firstLog) has returned.
            FinishInit();
        }
    }

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LiveDanteExpansionInitComponentImporter
        : InitComponentImporter<ILiveDanteExpansionInitComponent>, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF can call this private constructor because of ImportingConstructor, while outside
        /// code cannot create the importer with new.
        /// </summary>
        [ImportingConstructor]
        private LiveDanteExpansionInitComponentImporter()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            ((IServerBootstrapComponent)this).TraceConstructionExtension();
        }
    }

    internal class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly LiveDanteExpansionDeviceClassification outputID;

        internal LiveDanteExpansionDeviceDriverFactory(LiveDanteExpansionDeviceClassification outputID)
        {
            // Stored once, and DeviceClassification returns this same instance as its
            // DanteDeviceClassification base type.
            this.outputID = outputID;
        }

        public override DanteDeviceClassification DeviceClassification => outputID;

        public override Type DeviceType => typeof(LiveDanteExpansionDeviceDriver);

        /// <summary>
        /// Factory method for the <see cref="LiveDanteExpansionDeviceDriver"/>
        /// </summary>
        /// <param name="host">The <see cref="IHostsDevices"/> this device is attached to.</param>
        /// <param name="indexOnHost">This device's index on its <paramref name="host"/>.</param>
        /// <returns></returns>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            // indexOnHost is passed through as the driver's firstLog argument.
            return new LiveDanteExpansionDeviceDriver(host, indexOnHost);
        }
    }
}
