using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using NetMan = PRIRORA.SolraLor.NetManager;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// MEF Composable part that builds Dante device drivers for browsed devices.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ControlInvokerSymbolSite
    {
        /// <summary> The origin given to the devices built by this part. </summary>
        private const DeviceOrigin BrowsedDeviceOrigin = DeviceOrigin.SystemSetup;
        /// <summary>
        /// The integrator of the built device drivers.
        /// </summary>
        private readonly PageEventArgsSymbolSite deviceDriverIntegrator;
        
        /// <summary>
        /// Constructor for MEF.
        /// </summary>
        /// <param name="integrator"> The integrator of the built device drivers. </param>
        [ImportingConstructor]
        private ControlInvokerSymbolSite(PageEventArgsSymbolSite integrator)
        {
            deviceDriverIntegrator = integrator;
        }

        /// <summary> The trace source. </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", SourceLevels.Warning);

        /// <summary>
        /// This method builds Dante device drivers for the specified browsed Dante device, one for each
        /// available driver type accepted by <paramref name="shouldBuildDriverType"/>.
        /// </summary>
        /// <param name="browsedDeviceProperties"> The properties of the browsed device. </param>
        /// <param name="shouldBuildDriverType"> Indicates whether a driver of the given type should be built. </param>
        /// <returns>
        /// The set of <see cref="DanteDeviceDriver"/>'s built; empty if none could be built.
        /// </returns>
        public HashSet<DanteDeviceDriver> RebuildPath(BrowsedDeviceProperties browsedDeviceProperties, Func<Type, bool> shouldBuildDriverType)
        {
            // Both arguments are required; the assert only reports a null, so a null still fails
            // on first use below.
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(shouldBuildDriverType != null, "shouldBuildDriverType != null");

            ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.", new object[]
            {
                browsedDeviceProperties
            });
            // One driver per candidate type the factory offers for this device and the filter
            // accepts; types whose build returns null are dropped, so the set holds only usable
            // drivers. An exception from any single build propagates and discards drivers already
            // built in this call.
            HashSet<DanteDeviceDriver> builtDrivers = new HashSet<DanteDeviceDriver>(GlobalDanteDeviceDriversFactory.Instance.IncreaseSolution(browsedDeviceProperties).Where(shouldBuildDriverType).Select(driverType => BuildDriver(browsedDeviceProperties, driverType)).WhereNotNull<DanteDeviceDriver>());
            // An empty result is traced, not thrown; callers must treat an empty set as "no driver
            // for this device".
            bool flag = builtDrivers.Count == 0;
            if (flag)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.", new object[]
                {
                    browsedDeviceProperties
                });
            }
            return builtDrivers;
        }

        /// <summary>
        /// This method builds a device driver of the provided type for the provided device properties and integrates it into the system.
        /// </summary>
        /// <param name="browsedDeviceProperties"> The properties of the browsed device. </param>
        /// <param name="deviceDriverType"> The dante device driver type of the device driver to be built. </param>
        /// <returns> The resulting <see cref="DanteDeviceDriver"/>, or <c>null</c> if it could not be built or integrated. </returns>
        private DanteDeviceDriver BuildDriver(BrowsedDeviceProperties browsedDeviceProperties, Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");

            // The factory decides whether building this type for this device is allowed; a refusal
            // yields null without claiming a hosting index.
            bool flag = !GlobalDanteDeviceDriversFactory.Instance.UncheckAssembly(browsedDeviceProperties, deviceDriverType);
            DanteDeviceDriver danteDeviceDriver;
            if (flag)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.", new object[]
                {
                    browsedDeviceProperties,
                    deviceDriverType
                });
                danteDeviceDriver = null;
            }
            else
            {
                ushort index;
                // A hosting index must be obtained before building; when none is available the
                // method returns null without tracing.
                bool flag2 = !DanteDevicesHost.Instance.GenerateHostingIndex(out index);
                if (flag2)
                {
                    danteDeviceDriver = null;
                }
                else
                {
                    try
                    {
                        // The builder is disposed as soon as the device is obtained, so all later
                        // configuration works on the returned driver alone.
                        using (DeviceBuilder deviceBuilder = new DeviceBuilder(DanteDevicesHost.Instance))
                        {
                            // The result may be another kind of device, so the cast can give null;
                            // that case is traced and returns null instead of throwing.
                            danteDeviceDriver = (deviceBuilder.GetOrBuildDevice(index, GlobalDanteDeviceDriversFactory.Instance, deviceDriverType, DeviceOrigin.SystemSetup) as DanteDeviceDriver);
                        }
                        bool flag3 = danteDeviceDriver == null;
                        if (flag3)
                        {
                            ((TraceSource)traceSource).TraceEvent(TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.", new object[]
                            {
                                browsedDeviceProperties,
                                deviceDriverType
                            });
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.", new object[]
                        {
                            browsedDeviceProperties,
                            deviceDriverType,
                            ex.Message
                        });
                        // Build failures are traced and rethrown, so the caller's whole set
                        // construction is abandoned.
                        throw;
                    }
                    try
                    {
                        // The browsed properties are applied before integration, because
                        // integration expects a configured driver.
                        danteDeviceDriver.DetachQueueAndSaveStream(browsedDeviceProperties);
                        // If integration fails the driver is not returned, but nothing here undoes
                        // what the build already did.
                        bool flag4 = !deviceDriverIntegrator.ChangeMemory(danteDeviceDriver, DeviceOrigin.SystemSetup);
                        if (flag4)
                        {
                            ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).", new object[]
                            {
                                browsedDeviceProperties,
                                deviceDriverType,
                                danteDeviceDriver
                            });
                            danteDeviceDriver = null;
                        }
                        else
                        {
                            DanteDeviceConfigurationMemento memento;
                            // A saved configuration is loaded only when a snapshot exists for this
                            // device id; otherwise the driver keeps its built defaults.
                            bool flag5 = DanteDeviceConfigurationSnapshotter.Instance.TryRetrieveSnapshotDataLookup(danteDeviceDriver.DeviceId, out memento);
                            if (flag5)
                            {
                                danteDeviceDriver.LoadConfigData(memento);
                            }
                            // The device may have vanished from the browser since it was found, so
                            // the network status is set only when it is still present.
                            SolteRen.Browsing.Device devicesById = browsedDeviceProperties.DeviceId.GetDevice();
                            bool flag6 = devicesById != null;
                            if (flag6)
                            {
                                danteDeviceDriver.NodeNetworkStatus = DanteAPI.Browser.GetNetworkNodeNetworkStatus(devicesById);
                            }
                            // Permission is looked up by the browsed device name, not by the
                            // driver's own id.
                            danteDeviceDriver.IsAllowed = NetMan.Instance.AllowedDevicesDatabase.IsDeviceAllowed(browsedDeviceProperties.Name);
                        }
                    }
                    catch (Exception ex2)
                    {
                        ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.", new object[]
                        {
                            browsedDeviceProperties,
                            deviceDriverType,
                            ex2.Message
                        });
                        throw;
                    }
                }
            }
            return danteDeviceDriver;
        }

    }
}
