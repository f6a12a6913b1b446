/*
 * An abstract device host that keeps two device collections, hosted and conflicting, along with a
 * network status, an attachment-acceptance flag and a set of supported classifications. Changes to
 * the status and to the classifications raise events. An attach request first checks the
 * acceptance flag and the DeviceMayBeAttached hook, then offers the device to the hosted
 * collection and, if refused, to the conflicting one. Purging disposes the devices handed out by
 * both collections for a policy. Under the default policy, purging then runs a conflict check over
 * the devices left in the conflicting collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public abstract class IconStackRegistryTree : ActionCollectionRegistryTree
    {
        protected static readonly SeverityTraceSource userDataID      = new SeverityTraceSource( "IODevice.DevicesHost", true );

        /// <summary>
        /// True only when the process is neither on a console nor pretending to be on one.
        /// </summary>
        public static bool SearchConfig
        {
            get
            {
                return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;
            }
        }

        public RegistrySerializerStubLoader RebuildImage
        {
            get
            {
                return nodeSource;
            }
        }

        /// <summary>
        /// The ProcessInfoRegistryTree is not stored in a field. It stays alive because the
        /// conflicting collection's queryCache event keeps a reference to its handler. The field
        /// initializers have already created that collection when this runs.
        /// </summary>
        protected IconStackRegistryTree()
        {
            new ProcessInfoRegistryTree( HideMethod );
        }

        public abstract int Id { get; }

        public abstract string BuildDeviceName( ContextLayoutRegistryTree deviceDriver );

        public SeverityTraceSource ConfigureBookmark
        {
            get
            {
                return userDataID;
            }
        }

        /// <summary>
        /// The setter raises userDataInitialized only on a real change, so assigning the current
        /// status again is silent.
        /// </summary>
        public NetworkStatus ResolveDockingPane
        {
            get
            {
                return networkStatus;
            }
            protected set
            {
                if( networkStatus == value )
                {
                    return;
                }

                networkStatus = value;

                RaiseStatusChanged();
            }
        }

        private NetworkStatus networkStatus;

        /// <summary>
        /// RefreshAttachedDevices runs only when the flag flips. The base implementation does
        /// nothing.
        /// </summary>
        public bool RemoveResource
        {
            get
            {
                return acceptingAttachments;
            }
            set
            {
                if( acceptingAttachments == value )
                {
                    return;
                }

                acceptingAttachments = value;

                RefreshAttachedDevices();
            }
        }

        private bool acceptingAttachments;

        /// <summary>
        /// Unlike the status, every assignment raises namesLength, even when the new sequence
        /// equals the old one.
        /// </summary>
        public virtual IEnumerable< Classification > SupportedClassifications
        {
            get
            {
                return supportedClassifications;
            }
            set
            {
                supportedClassifications = value;

                FormatDomain();
            }
        }

        /// <summary>
        /// Starts empty rather than null, so FormatDomain can call ToArray before any value is
        /// assigned.
        /// </summary>
        private IEnumerable< Classification > supportedClassifications = Enumerable.Empty< Classification >();


        public ActivatorContextRegistryTree CheckMenuItem
        {
            get
            {
                return hostedDevices;
            }
        }

        public ActivatorContextRegistryTree HideMethod
        {
            get
            {
                return conflictingDevices;
            }
        }

        /// <summary>
        /// Returns false if attachments are closed or the hook refuses. Otherwise it returns true
        /// when the hosted collection's QuoteSymbol accepts the device, or failing that the
        /// conflicting one's. It returns false and traces an error if neither accepts. The Stop
        /// trace is in finally, so it is written after every Start, including on the early returns
        /// inside the try.
        /// </summary>
        public bool DisposeDirectory( ContextLayoutRegistryTree device )
        {
            userDataID.TraceEvent( System.Diagnostics.TraceEventType.Start, 0, "{0} AttachDevice({1})", this, device );

            if( !RemoveResource )
            {
                userDataID.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "{0} AttachDevice({1}) not accepting attachments", this, device );
                return false;
            }

            if( !DeviceMayBeAttached( device ) )
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( System.Diagnostics.TraceEventType.Warning, 0, "Device \"{0}\" is not permitted to be attached", device );

                return false;
            }

            try
            {
                if( hostedDevices.QuoteSymbol( device ) )
                {
                    return true;
                }

                if( conflictingDevices.QuoteSymbol( device ) )
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "Attached conflicting device \"{0}\"", device );
                    return true;
                }

                userDataID.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "{0} AttachDevice(\"{1}\") detected a problem attaching device", this, device );
                return false;
            }
            finally
            {
                userDataID.TraceEvent( System.Diagnostics.TraceEventType.Stop, 0, "{0} AttachDevice({1})", this, device );
            }
        }

        /// <summary>
        /// Hook for subclasses to veto a device; the base allows every device.
        /// </summary>
        protected virtual bool DeviceMayBeAttached( ContextLayoutRegistryTree device )
        {
            return true;
        }

        /// <summary>
        /// Looks only in the hosted collection; conflicting devices are never found by index here.
        /// </summary>
        public ContextLayoutRegistryTree ExtractBuilder( int index )
        {
            return hostedDevices.SortForm( index );
        }

        public virtual void RefreshAttachedDevices()
        {
        }

        public void TestMethod( ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree policy = ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree.urlList )
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "{0} purging all devices (policy: {1})", this, policy );

            // Devices in the conflicting collection are disposed before the hosted ones.
            foreach( var device in HideMethod.CheckMenuItem( policy ) )
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "Purging conflicting device \"{0}\"", device );

                device.Dispose();
            }

            foreach( var device in CheckMenuItem.CheckMenuItem( policy ) )
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "Purging hosted device \"{0}\"", device );

                device.Dispose();
            }

            // The conflict pass runs only for the default policy; any other policy only disposes.
            if( policy == ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree.urlList )
            {
                ResolveConflicts();
            }
        }

        /// <summary>
        /// Iterates a ToArray snapshot of the conflicting collection. Each device gets its own
        /// monitor, which is disposed before the next device. The three known statuses all move on,
        /// and any other status throws ArgumentOutOfRangeException.
        /// </summary>
        private void ResolveConflicts()
        {
            foreach( var device in HideMethod.ToArray() )
            {
                using( var monitor = new ProjectEditorRegistryTree( this, device.IndexOnHost ) )
                {
                    switch( monitor.NavigateSolution() )
                    {
                        case Conflict.Status.urlList:
                        {
                            continue;
                        }

                        case Conflict.Status.cancelInitialized:
                        {
                            continue;
                        }

                        case Conflict.Status.parentVersion:
                        {
                            continue;
                        }

                        default:
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no subscribers the null-conditional call does nothing. Subscribers receive an array
        /// copy of the current classifications, read through the virtual getter.
        /// </summary>
        protected void FormatDomain()
        {
            namesLength?.Invoke
            (
                this,
                new DeviceClassificationsEventArgs( SupportedClassifications.ToArray() )
            );
        }




        public event EventHandler< DeviceClassificationsEventArgs > namesLength;
        public event EventHandler userDataInitialized;
        private void RaiseStatusChanged()
        {
            userDataInitialized?.Invoke( this, EventArgs.Empty );
        }



        private readonly ActivatorContextRegistryTree hostedDevices  = new ActivatorContextRegistryTree();
        private readonly ActivatorContextRegistryTree conflictingDevices    = new ActivatorContextRegistryTree();
        private readonly RegistrySerializerStubLoader nodeSource  = new RegistrySerializerStubLoader();
    }
}
