/*
 * Abstract base for a location that hosts device drivers, keeping them in two collections: hosted
 * devices and conflicting devices that don't match the host's classifications. AttachDevice first
 * checks AcceptsAttachments and the overridable DeviceMayBeAttached, then offers the device to the
 * hosted collection and falls back to the conflicting one. PurgeDevices removes and disposes the
 * devices in both collections, and with the Try policy it then runs a ConflictResolver over
 * whatever conflicting devices remain. Property setters and classification changes raise
 * NetworkStatusChanged or SupportedClassificationsChanged, or refresh attachments, so subclasses
 * and listeners can react.
 */
namespace PRIRORA.IODevice;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

public abstract class DevicesHost : IHostsDevices {
    public abstract int Id { get; }
    public abstract string BuildDeviceName(DeviceDriverBase deviceDriver);

    /// <summary>List of classifications that this host supports.</summary>
    private readonly List<Classification> supportedClassifications = new List<Classification>();

    /// <summary>Devices which are hosted at this location.</summary>
    private readonly DeviceCollection hostedDevices = new DeviceCollection();

    /// <summary>Devices which are attached here but not matching parent device classification(s).</summary>
    private readonly DeviceCollection conflictingDevices = new DeviceCollection();

    /// <summary>Storage for any data stored by the container.</summary>
    private readonly Container services = new Container();

    /// <summary>
    /// Trace source for logging messages concerning devices hosts.
    /// </summary>
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("IODevice.DevicesHost");

    /// <summary>
    /// Trace source for informational messages concerning devices hosts.
    /// </summary>
    private static readonly SeverityTraceSource infoTrace =
        new SeverityTraceSource("IODevice.DevicesHost(Info)",
                                ProcessUtil.IsInDevelopmentMode
                                    ? SourceLevels.Information | SourceLevels.Warning
                                    : SourceLevels.Verbose);

    /// <summary>
    /// True only when the process is neither on a console nor set to pretend it is on one.
    /// </summary>
    public static bool InOfflineSetup => !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;

    protected static SeverityTraceSource Trace => trace;

    protected static SeverityTraceSource InfoTrace => infoTrace;
    /// <summary>
    /// Hands the conflicting-device collection to a DevicesAutoDisposer before any device can be
    /// attached; this class does not keep a reference to the disposer.
    /// </summary>
    protected DevicesHost() {
        new DevicesAutoDisposer(ConflictingDevices);
    }

    /// <summary>status of entity on network.</summary>
    private NetworkStatus networkStatus;
    public NetworkStatus NetworkStatus {
        get => networkStatus;
        protected set {
            // Assigning the current value again is ignored, so NetworkStatusChanged fires only on
            // a real change.
            if (networkStatus == value) {
                return;
            }
            networkStatus = value;
            OnNetworkStatusChanged();
        }
    }

    public virtual AssignerRegularity Regularity => AssignerRegularity.NotSet;

    public virtual int Regular => 0;

    public virtual int Index => 0;

    /// <summary>Indicates whether host will accept attachment of additional devices.</summary>
    private bool acceptsAttachments;
    public bool AcceptsAttachments {
        get => acceptsAttachments;
        set {
            // RefreshAttachedDevices runs only when the flag actually flips; the base
            // implementation does nothing, so any refresh behaviour comes from subclasses.
            if (acceptsAttachments == value) {
                return;
            }
            acceptsAttachments = value;
            RefreshAttachedDevices();
        }
    }

    /// <summary>Storage for any data stored by the container.</summary>
    public Container Services => services;

    /// <summary>List of classifications that this host supports.</summary>
    public virtual IEnumerable<Classification> SupportedClassifications => supportedClassifications;

    /// <summary>
    /// Replaces the whole list and raises a single change event, even if the new set equals the old
    /// one or is empty.
    /// </summary>
    public void SetSupportedClassifications(IEnumerable<Classification> classifications) {
        supportedClassifications.Clear();
        supportedClassifications.AddRange(classifications);
        OnSupportedClassificationsChanged();
    }

    /// <summary>
    /// Appends without checking for duplicates and raises the change event once per call.
    /// </summary>
    protected void AddSupportedClassification(Classification classification) {
        supportedClassifications.Add(classification);
        OnSupportedClassificationsChanged();
    }

    public DeviceCollection HostedDevices => hostedDevices;

    public DeviceCollection ConflictingDevices => conflictingDevices;

    /// <summary>
    /// Returns true when either collection takes the device. It returns false when attachments are
    /// closed, when DeviceMayBeAttached refuses, or when both collections refuse.
    /// </summary>
    public bool AttachDevice(DeviceDriverBase newDevice) {
        Trace.TraceEvent(TraceEventType.Start, 0, "{0} AttachDevice({1})", this, newDevice);
        if (!AcceptsAttachments) {
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "{0} AttachDevice({1}) not accepting attachments", this, newDevice);
            return false;
        }
        if (!DeviceMayBeAttached(newDevice)) {
            InfoTrace.TraceEvent(TraceEventType.Warning, 0,
                                 "Device \"{0}\" is not permitted to be attached", newDevice);
            return false;
        }
        try {
            // The hosted collection gets the first chance; only when its Add returns false is the
            // device offered to the conflicting collection.
            if (hostedDevices.Add(newDevice, false)) {
                return true;
            }
            if (conflictingDevices.Add(newDevice, true)) {
                InfoTrace.TraceEvent(TraceEventType.Information, 0,
                                     "Attached conflicting device \"{0}\"", newDevice);
                return true;
            }
            // Reached only when both collections refused the device.
            Trace.TraceEvent(TraceEventType.Error, 0,
                             "{0} AttachDevice(\"{1}\") detected a problem attaching device", this, newDevice);
            return false;
        } finally {
            // Runs on every return path, so each Start trace gets a matching Stop trace.
            Trace.TraceEvent(TraceEventType.Stop, 0, "{0} AttachDevice({1})", this, newDevice);
        }
    }

    protected virtual bool DeviceMayBeAttached(DeviceDriverBase device) {
        return true;
    }

    public DeviceDriverBase GetDeviceAtIndex(int index) {
        return hostedDevices.GetDevice(index);
    }

    public virtual void RefreshAttachedDevices() {
    }

    /// <summary>
    /// Conflicting devices are cleared before hosted ones. Only the devices that RemoveAll returns
    /// are disposed, so anything the policy leaves in place stays alive.
    /// </summary>
    public void PurgeDevices(DeviceCollection.RemovalPolicy removalPolicy = DeviceCollection.RemovalPolicy.Try) {
        InfoTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} purging all devices (policy: {1})", this,
                             removalPolicy);
        foreach (var device in ConflictingDevices.RemoveAll(removalPolicy)) {
            DevicesHost.InfoTrace.TraceEvent(TraceEventType.Information, 0,
                                             "Purging conflicting device \"{0}\"", device);
            device.Dispose();
        }
        foreach (var device in HostedDevices.RemoveAll(removalPolicy)) {
            DevicesHost.InfoTrace.TraceEvent(TraceEventType.Information, 0,
                                             "Purging hosted device \"{0}\"", device);
            device.Dispose();
        }
        // Only with the Try policy do the remaining conflicting devices get a chance to be
        // resolved.
        if (removalPolicy == DeviceCollection.RemovalPolicy.Try) {
            ResolveConflictingDevices();
        }
    }

    /// <summary>
    /// Check each conflicting device to see whether it should be made
    /// a hosted device.
    /// </summary>
    private void ResolveConflictingDevices() {
        // Loops over a ToArray copy, so changes the resolver makes to ConflictingDevices don't
        // disturb the iteration.
        foreach (var device in ConflictingDevices.ToArray()) {
            using (var conflict = new ConflictResolver(this, device.IndexOnHost)) {
                switch (conflict.AcceptConflictingDevice()) {
                // Any status other than the three listed throws; the three known outcomes simply
                // move on to the next device.
                default:
                    throw new ArgumentOutOfRangeException();
                case Conflict.Status.HasConflict:
                case Conflict.Status.Resolved:
                case Conflict.Status.NoConflicts:
                    break;
                }
            }
        }
    }

    public event EventHandler<DeviceClassificationsEventArgs> SupportedClassificationsChanged;

    protected void OnSupportedClassificationsChanged() {
        // Passes a ToArray snapshot of the virtual SupportedClassifications, so an override's list
        // is what listeners receive.
        SupportedClassificationsChanged?.Invoke(this, new DeviceClassificationsEventArgs(SupportedClassifications.ToArray()));
    }

    public event EventHandler NetworkStatusChanged;

    private void OnNetworkStatusChanged() {
        NetworkStatusChanged?.Invoke(this, EventArgs.Empty);
    }
}
