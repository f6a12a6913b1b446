using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Component that builds remote audio device information coming from a <see cref="DevicesBrowser"/>.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class RoutingDeviceBuilder : ServerBootstrapComponent
    {
        #region Constants
        const string TraceObjectName = "TempestDante.RoutingDeviceBuilder";
        #endregion

        #region Attributes

        /// <summary>
        /// Helper object in our parent component, that builds instances of
        /// <see cref="RemoteDevice"/>.
        /// </summary>
        readonly DeviceFactory _deviceFactory;

        /// <summary>
        /// Object used for synchronizing calls to handler methods.
        /// </summary>
        readonly object _synchSyncRoot = new object();

        /// <summary>
        /// Set containing information about devices currently being built.
        /// </summary>
        readonly HashSet<string> _buildingRemoteDevices = new HashSet<string>();
        #endregion

        #region Construction/destruction
        /// <summary>
        /// MEF creates this one shared instance through the private constructor. The handlers are
        /// subscribed last, after the factory and device tracing are set, so a notification never
        /// finds them unset.
        /// </summary>
        RoutingDeviceBuilder()
        {
            _deviceFactory = FunctionFactoryDatabaseEditor.InsertXmlFile.DeviceFactory;
            SolteRen.Routing.Device.SetTrace(_trace);
            LineSetDatabaseEditor.InsertXmlFile.JoinCondition.AllocatedIndicesChanged += OnAllocatedIndicesChanged;
            LineSetDatabaseEditor.InsertXmlFile.SortStream.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;
        }
        #endregion

        #region Tracing
        /// <summary>
        /// The <see cref="TraceSource"/> that provides context-specific tracing for the RoutingDeviceBuilder.
        /// </summary>
        static readonly TraceSource _trace = DiagnosticResources.Trace;

        #endregion

        /// <summary>
        /// Make sure that there is a remote device for each browsed device.
        /// </summary>
        void ValidateRoutingDevices()
        {
            _trace.TraceEvent(TraceEventType.Start, 0, "ValidateRoutingDevices");
            try
            {
                // The whole reconcile pass runs under one lock, so two index-change notifications
                // cannot interleave their build and dispose decisions.
                lock (_synchSyncRoot)
                {
                    // A copy of the registered keys is taken here. The dispose loop then never
                    // enumerates a collection it is changing. Builds started in the first loop
                    // register later and asynchronously, so they are not counted here.
                    var registeredIndices = new HashSet<int>(RoutingDeviceRegistry.Instance.DevicesById.Keys);

                    // Make sure that there a RoutingDevice object for each browsed device.
                    int[] browsedDeviceIDs = LineSetDatabaseEditor.InsertXmlFile.JoinCondition.AllocatedIndices;
                    // Only unregistered indices are built. A build already in flight for the same
                    // device name is filtered out later, by name, in BuildRoutingDevice.
                    foreach (var browsedDeviceID in browsedDeviceIDs.Where(index => !registeredIndices.Contains(index)))
                        BuildRoutingDevice(browsedDeviceID);

                    // For each RoutingDevice that does not have a matching browsed device, dispose it.
                    foreach (var registeredIndex in registeredIndices.Where(index => !browsedDeviceIDs.Contains(index)))
                        DisposeRoutingDevice(registeredIndex);
                }
            }
            finally
            {
                _trace.TraceEvent(TraceEventType.Stop, 0, "ValidateRoutingDevices");
            }
        }

        /// <summary>
        /// Kick off the creation of a remote device object for a given browsed device ID, if a browsed device object exists for it.
        /// </summary>
        /// <param name="browsedDeviceIndex">Browsing index of a browsed device whose RoutingDevice we want to create if possible.</param>
        void BuildRoutingDevice(int browsedDeviceIndex)
        {
            _trace.TraceEvent(TraceEventType.Start, 0, "BuildRoutingDevice({0})", browsedDeviceIndex);
            try
            {
                // This is null when the index no longer maps to a browsed device, for example when
                // the device vanished between the notification and this call. Nothing is built
                // then.
                SolteRen.DeviceId deviceId = LineSetDatabaseEditor.InsertXmlFile.JoinCondition.GetDeviceIdByIndex(browsedDeviceIndex);
                if (deviceId == null)
                {
                    _trace.TraceEvent(TraceEventType.Warning, 0,
                        "BuildRoutingDevice({0}): failed to recover browsed device ID for provided browsing device index.", browsedDeviceIndex);
                    return;
                }

                // Pending builds are tracked by this name, not by index. One name therefore has at
                // most one build in flight.
                string browsedDeviceName = deviceId.ResolveIdToName();
                if (browsedDeviceName == null)
                {
                    _trace.TraceEvent(TraceEventType.Warning, 0,
                        "BuildRoutingDevice({0}): failed to recover device name for provided browsing device index (browsed ID: {1}).",
                        browsedDeviceIndex, deviceId);
                    return;
                }

                // The completion continuation takes this same lock. The registry check, the
                // tracking and the later untracking and registration therefore cannot interleave.
                lock (_buildingRemoteDevices)
                {
                    RoutingDevice existingDevice = RoutingDeviceRegistry.Instance.GetDeviceById(browsedDeviceIndex);
                    if (existingDevice != null)
                    {
                        _trace.TraceEvent(TraceEventType.Warning, 0,
                            "BuildRoutingDevice({0}) for {1}: browsing index is already registered against \"{2}\".",
                            browsedDeviceIndex, browsedDeviceName, existingDevice.DebugName);
                        return;
                    }

                    // Starting to build a RoutingDevice, track it.
                    if (!_buildingRemoteDevices.Add(browsedDeviceName))
                        return;

                    // The build runs asynchronously, and this lock only covers starting it. The
                    // continuation registers the result under the index captured here, even if
                    // indices have changed since.
                    _deviceFactory.BuildRemoteDeviceAsync(browsedDeviceName,
                        new TaskCallbacks
                        {
                            BeginTaskCallback = () => ThreadManager.AddAndSetDebugName(TraceObjectName + "build \"" + browsedDeviceName + '\"'),
                            EndTaskCallback = () => ThreadManager.ClearDebugName()
                        })
                        .ContinueWith(buildTask =>
                        {
                            try
                            {
                                ThreadManager.AddAndSetDebugName(TraceObjectName + " register \"" + browsedDeviceName + '\"');

                                // A faulted build rethrows here when Result is read. The catch
                                // below traces it and untracks the name.
                                var newDevice = buildTask.Result;

                                lock (_buildingRemoteDevices)
                                {
                                    // The name is untracked whether the device came back null or
                                    // not, so a later validation can try that name again.
                                    _buildingRemoteDevices.Remove(browsedDeviceName);

                                    if (newDevice == null)
                                    {
                                        _trace.TraceEvent(TraceEventType.Warning, 0,
                                            "BuildRoutingDevice({0}).Register: failed to build routing device.", browsedDeviceIndex);
                                    }
                                    else if (!RoutingDeviceRegistry.Instance.Register(browsedDeviceIndex, newDevice))
                                    {
                                        // When Register refuses the device, it stays built but
                                        // unregistered, and it is only traced.
                                        _trace.TraceEvent(TraceEventType.Error, 0,
                                            "BuildRoutingDevice({0}).Register: built routing device \"{1}\" but failed to register.",
                                            browsedDeviceIndex, newDevice.DebugName);
                                    }
                                }
                            }
                            catch (Exception except)
                            {
                                _trace.TraceEvent(TraceEventType.Error, 0,
                                    "BuildRoutingDevice({0}).Register: failed with {1}", browsedDeviceIndex, except);
                                lock (_buildingRemoteDevices)
                                {
                                    _buildingRemoteDevices.Remove(browsedDeviceName);
                                }
                            }
                            finally
                            {
                                // This clears the debug name set above on every path, including
                                // failure.
                                ThreadManager.ClearDebugName();
                            }
                        });
                }
            }
            finally
            {
                _trace.TraceEvent(TraceEventType.Stop, 0, "BuildRoutingDevice({0})", browsedDeviceIndex);
            }
        }

        /// <summary>
        /// Kick off the disposal of a remote device object for a given device ID.
        /// </summary>
        /// <param name="registeredIndex">ID under which a remote device object was previously registered.</param>
        void DisposeRoutingDevice(int registeredIndex)
        {
            _trace.TraceEvent(TraceEventType.Start, 0, "DisposeRoutingDevice({0})", registeredIndex);
            try
            {
                // A missing device raises ArgumentException. It propagates out through
                // ValidateRoutingDevices after the Stop event is traced.
                var deviceToDispose = RoutingDeviceRegistry.Instance.GetDeviceById(registeredIndex);
                if (deviceToDispose == null)
                    throw new ArgumentException(string.Format("No known {0} for ID {1}", typeof(RoutingDevice), registeredIndex));

                // The device is deregistered before disposal starts. The registry then never
                // returns a device being disposed, and the next validation will not try to dispose
                // it again.
                RoutingDeviceRegistry.Instance.Deregister(registeredIndex);

                _deviceFactory.DisposeRoutingDeviceAsync(deviceToDispose, new TaskCallbacks {
                    BeginTaskCallback = () => ThreadManager.AddAndSetDebugName(TraceObjectName + "dispose \"" + deviceToDispose.DebugName + '\"'),
                    EndTaskCallback   = () => ThreadManager.ClearDebugName ()
                });
            }
            finally
            {
                _trace.TraceEvent (TraceEventType.Stop, 0, "DisposeRoutingDevice({0})", registeredIndex);
            }
        }
        #region Event handling

        /// <summary>
        /// Called when device enumeration has changed.
        /// </summary>
        /// <param name="sender">Who sent the notification.</param>
        /// <param name="e">Notification information.</param>
        void OnAllocatedIndicesChanged(object sender, EventArgs e)
        {
            // Any enumeration change re-runs the full reconcile, not just the changed entry.
            ValidateRoutingDevices();
        }
        /// <summary>
        /// Called when the name of a browsed device has changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="NodeEventArgs"/> that contains the event data.</param>
        void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs e)
        {
        }
        #endregion
    }
}
