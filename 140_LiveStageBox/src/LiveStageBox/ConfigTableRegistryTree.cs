/*
 * Exposes, through MEF as one shared instance, a factory that builds StageBox device drivers by
 * type. A static table maps each of four driver types to a constructor delegate. The
 * supported-classification table is built from that table's keys when the type initializes, so the
 * two always list the same driver types. SortForm looks up the requested type and rejects unknown
 * ones with NotSupportedException. Otherwise it invokes the delegate and turns any constructor
 * failure into a traced error and a null result.
 */
namespace LiveStageBox
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using Common = PRIRORA.LiveStageBox;
    using IDevice = IODevice;
    using Objects = PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// DeviceDriver factory for the StageBox driver.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDevice.ConnectionTreeRegistryTree))]
    [Export]
    internal class ConfigTableRegistryTree : IDevice.ConnectionTreeRegistryTree
    {
        /// <summary>
        /// Adding a driver means adding an entry here, which also makes its classification appear
        /// in supportedClassifications.
        /// </summary>
        private static readonly Dictionary<Type, Func<IDevice.ActionCollectionRegistryTree, ushort, MenuFactoryRegistryTree>> driverFactories =
            new Dictionary<Type, Func<IDevice.ActionCollectionRegistryTree, ushort, MenuFactoryRegistryTree>>
            {
                { typeof(Common.D3232DeviceDriver), (handle, id) => new Common.D3232DeviceDriver(handle, id) },
                { typeof(Common.Ml3232DeviceDriver), (handle, id) => new Common.Ml3232DeviceDriver(handle, id) },
                { typeof(Common.MlI32DeviceDriver), (handle, id) => new Common.MlI32DeviceDriver(handle, id) },
                { typeof(Common.MlO32DeviceDriver), (handle, id) => new Common.MlO32DeviceDriver(handle, id) },
            };

        /// <summary>
        /// Dictionary with all supported Classifications.
        /// </summary>
        private static readonly Dictionary<Objects.Classification, Type> supportedClassifications = driverFactories.Keys
            .ToDictionary(
                type => Utils.ContextOptionsStubLoader.ConnectWindow<Objects.DeviceClassificationAttribute>(type, false).Classification,
                type => type);

        /// <summary>
        /// Returns the same static dictionary instance to every caller.
        /// </summary>
        Dictionary<Objects.Classification, Type> IDevice.ConnectionTreeRegistryTree.SupportedClassifications
        {
            get { return supportedClassifications; }
        }

        /// <summary>Creates a DeviceDriver object.</summary>
        /// <param name="connection">Type of connection to create.</param>
        /// <param name="handle">TCP handle.</param>
        /// <param name="id">Device instance identifier.</param>
        /// <returns>DeviceDriver</returns>
        IDevice.ContextLayoutRegistryTree IDevice.ConnectionTreeRegistryTree.SortForm(Type connection, IDevice.ActionCollectionRegistryTree handle, int id)
        {
            // The same trace source records both the verbose request and any construction error.
            TraceSource traceSource = MenuFactoryRegistryTree.userDataMapAndcancelInitialized;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Factory.CreateDeviceDriver \"{0}\" on {1}.", connection, handle.Id);

            // This check sits outside the try block, so the NotSupportedException reaches the
            // caller instead of becoming a null result.
            if (!driverFactories.ContainsKey(connection))
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", connection));

            // Any exception from a driver constructor is traced and reported as a null driver.
            try
            {
                // The int id is narrowed to ushort; in an unchecked context 65537 would become 1.
                return driverFactories[connection](handle, (ushort)id);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Factory.CreateDeviceDriver \"{0}\" on {1} failed: {2}", connection, handle.Id, ex);
                // Callers must handle a null driver, since a failed construction gives null rather
                // than an exception.
                return null;
            }
        }

        public override string ToString()
        {
            return "StageBox driver factory";
        }
    }
}
