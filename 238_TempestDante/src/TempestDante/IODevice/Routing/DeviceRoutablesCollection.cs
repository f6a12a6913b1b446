/*
 * Turns a device's I/O entries into routable audio sources and destinations and registers each one
 * with a DanteIORegistry. Build drops entries with no routing channel and groups the rest by I/O
 * style. It wraps the Icon group's channels as transmit sources and the Group group's channels as
 * receive destinations, then stores the two arrays. The constructor runs Build once, and Dispose
 * only drops the references held.
 */
namespace PRIRORA.TempestDante.IODevice.Routing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing;
    using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    ///     A collection of various DAD signal routables.
    /// </summary>
    internal sealed class DeviceRoutablesCollection : IDisposable
    {
        /// <summary>
        /// Used during Build for registration and set to null by Dispose.
        /// </summary>
        private DanteIORegistry registry;
        #region Fields

        private IDanteAudioSource[] sources;

        private IDanteAudioDest[] dests;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceRoutablesCollection" /> class.
        /// </summary>
        /// <param name="registry">The manager to add the signals to.</param>
        /// <param name="deviceIOs">
        ///     The device IOs to create the DAD signal routables for.
        /// </param>
        public DeviceRoutablesCollection(DanteIORegistry registry, IEnumerable<DanteDeviceIO> deviceIOs)
        {
            this.registry = registry;
            this.Build(deviceIOs);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the produced DAD sources.
        /// </summary>
        public IDanteAudioSource[] Sources
        {
            get
            {
                return this.sources;
            }

            private set
            {
                this.sources = value;
            }
        }

        /// <summary>
        ///     Gets the produced DAD destinations.
        /// </summary>
        public IDanteAudioDest[] Dests
        {
            get
            {
                return this.dests;
            }

            private set
            {
                this.dests = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        public void Build(IEnumerable<DanteDeviceIO> deviceIOs)
        {
            // GroupBy keeps keys in first-appearance order and items in input order, so sources
            // and dests follow the order of deviceIOs. For example, entries styled Icon, Group and
            // Icon, plus one with a null channel, give two sources and one dest. Entries of any
            // other style are dropped.
            var danteDeviceIos = deviceIOs.Where(HasRoutingChannel).GroupBy(GetIoStyle).ToArray();

            // ToArray forces creation here, so each source is created and registered once per
            // Build call. Calling Build again replaces the arrays and registers a new set.
            this.Sources =
                danteDeviceIos.Where(IsSourceGroup)
                    .SelectMany(SelectSourceIOs)
                    .Select(CreateSource)
                    .ToArray();

            this.Dests =
                danteDeviceIos.Where(IsDestGroup).SelectMany(SelectDestIOs).Select(CreateDest).ToArray();
        }

        private IDanteAudioSource CreateSource(DanteDeviceIO deviceIO)
        {
            // The as cast gives null when the channel is not a TxChannel. First throws
            // InvalidOperationException when RebuildIconAndTestStream is empty, and the cast of
            // the registry throws if it is not an AddinFactoryRegistryTree.
            var source = new DanteDeviceAudioSource(deviceIO.RoutingChannel as PRIRORA.DanteDotNet.Routing.TxChannel);
            ((RoutingEngine.AddinFactoryRegistryTree<IDanteAudioSource, IDanteAudioDest>)this.registry).Sources.LoadControl(source, ((global::IODevice.PaneContextRegistryTree)deviceIO).RebuildIconAndTestStream.First());
            return source;
        }

        private IDanteAudioDest CreateDest(DanteDeviceIO deviceIO)
        {
            // Mirrors CreateSource, using RxChannel and the Dests side of the registry.
            var dest = new DanteDeviceAudioDest(deviceIO.RoutingChannel as PRIRORA.DanteDotNet.Routing.RxChannel);
            ((RoutingEngine.AddinFactoryRegistryTree<IDanteAudioSource, IDanteAudioDest>)this.registry).Dests.LoadControl(dest, ((global::IODevice.PaneContextRegistryTree)deviceIO).RebuildIconAndTestStream.First());
            return dest;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion

        /// <summary>
        /// There is no finalizer, so this runs only through Dispose with disposing true; afterwards
        /// Sources and Dests return null.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Sources = null;
                this.Dests = null;
                this.registry = null;
            }
        }

        private static bool HasRoutingChannel(DanteDeviceIO deviceIO)
        {
            return deviceIO.RoutingChannel != null;
        }

        private static RoutingAssignerArgs.IoStyle GetIoStyle(DanteDeviceIO deviceIO)
        {
            return ((global::IODevice.PaneContextRegistryTree)deviceIO).DeleteProcessAndTestStream.IOStyle;
        }

        private static bool IsSourceGroup(IGrouping<RoutingAssignerArgs.IoStyle, DanteDeviceIO> group)
        {
            return group.Key == RoutingAssignerArgs.IoStyle.Icon;
        }

        private static IEnumerable<DanteDeviceIO> SelectSourceIOs(IGrouping<RoutingAssignerArgs.IoStyle, DanteDeviceIO> group)
        {
            return group;
        }

        private static bool IsDestGroup(IGrouping<RoutingAssignerArgs.IoStyle, DanteDeviceIO> group)
        {
            return group.Key == RoutingAssignerArgs.IoStyle.Group;
        }

        private static IEnumerable<DanteDeviceIO> SelectDestIOs(IGrouping<RoutingAssignerArgs.IoStyle, DanteDeviceIO> group)
        {
            return group;
        }
    }
}
