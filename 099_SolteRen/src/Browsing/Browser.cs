using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SolteRen.Browsing
{
    /// <summary>
    /// Discoveries and monitors nodes present on a Dante network.
    /// </summary>
    public abstract class Browser : IDisposable
    {
        /// <summary>
        /// TraceSource for logging low-level diagnostic information.
        /// </summary>
        private static TraceSource s_traceSource = null;

        /// <summary>
        /// Dante node browser resource identifier/handle.
        /// </summary>
        private IntPtr m_dapiResourceId = IntPtr.Zero;

        /// <summary>
        /// Whether to browse for Dante node SDPs.
        /// </summary>
        /// <see cref="GetBrowseTypes"/>
        private bool m_browseForSdps = false;

        /// <summary>
        /// Dante network interface names.
        /// </summary>
        private string[] m_interfaceNames;

        /// <summary>
        /// Called when a Dante network change has occurred.
        /// </summary>
        protected abstract void OnNetworkChanged();

        /// <summary>
        /// Called when a node of interest is discovered on the Dante network.
        /// </summary>
        protected abstract void OnNodeAdded(NetworkNode node);

        /// <summary>
        /// Called when a node of interest has changed.
        /// </summary>
        protected abstract void OnNodeModified(NetworkNode node);

        /// <summary>
        /// Called when a node of interest is removed from the Dante network.
        /// </summary>
        protected abstract void OnNodeRemoved(NetworkNode node);

        /// <summary>
        /// Releases all resources, including those allocated by Dante.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseResources();
        }

        /// <summary>
        /// Releases all resources, including those allocated by Dante.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources, including those allocated by Dante.
        /// </summary>
        private void ReleaseResources()
        {
            ReleaseBrowserResource();
        }

        /// <summary>
        /// Halts operation of the browser previously initiated by the owner.
        /// </summary>
        /// <seealso cref="SolteRen.Browsing.Browser.Restart"/>
        public unsafe void Stop()
        {
            // Every valid device is reported as removed before it is invalidated, so the owner
            // still sees a usable device in the callback.
            foreach (var device in Device.GetAllValidDevices())
            {
                OnNodeRemoved(device);

                device.Invalidate();
            }

            // Native browsing stops only after all devices have been reported and invalidated.
            Module1.db_browse_stop((db_browse*)m_dapiResourceId.ToPointer());
            // Keeps this browser reachable until the native call returns, so a finalizer cannot
            // release the handle mid-call.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Gets the Dante network interface names.
        /// </summary>
        public string[] InterfaceNames
        {
            get
            {
                return m_interfaceNames;
            }
        }

        /// <summary>
        /// Gets whether this browser is browsing the local host.
        /// </summary>
        public unsafe bool IsBrowsingLocalHost
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The native call returns 1 for true; any other value counts as false.
                var isBrowsingLocalHost =
                    (Module1.db_browse_using_localhost((db_browse*)m_dapiResourceId.ToPointer()) == 1);

                GC.KeepAlive(this);

                return isBrowsingLocalHost;
            }
        }

        /// <summary>
        /// Gets a human-reable summary of the browser.
        /// </summary>
        public override string ToString()
        {
            StringBuilder description = new StringBuilder("Dante network Browser");
            // Reading this property calls into the native browser, so ToString needs a live
            // browser handle.
            if (IsBrowsingLocalHost)
            {
                description.Append("[browsing localhost]");
            }

            // The interface list is printed only when names have been set; a null array leaves it
            // out.
            if (m_interfaceNames != null)
            {
                description.AppendLine();
                description.Append("Interfaces: ");
                for (int i = 0; i < m_interfaceNames.Length; ++i)
                {
                    description.Append("[").Append(i).Append(": ").Append(m_interfaceNames[i]).Append("]");
                }
                description.AppendLine();
            }

            return description.ToString();
        }

        /// <summary>
        /// Gets the trace source to which Dante DAPI tracing information is recorded.
        /// </summary>
        public static TraceSource Trace
        {
            get
            {
                return s_traceSource;
            }
        }

        /// <summary>
        /// Sets the trace source to which Dante DAPI tracing information is recorded.
        /// </summary>
        /// <param name="traceSource">The trace source to which to write Dante DAPI tracing information.</param>
        protected static void SetTrace(TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }

        /// <summary>
        /// Rediscovers network nodes on the network.
        /// </summary>
        /// <param name="blankRequest">An action to perform when the request has been handled.</param>
        /// <remarks>
        /// Rediscovery does not involve removing transient resources from memory, contraily to restarts.
        /// </remarks>
        protected unsafe void Rediscover(BlankRequest blankRequest)
        {
            // The browse capabilities are the same two values GetBrowseTypes picks; enabling SDP
            // browsing adds bits to the base set.
            uint caps = (m_browseForSdps ? 141u : 13u);

            uint resultCode = Module1.db_browse_rediscover((db_browse*)m_dapiResourceId.ToPointer(), caps);
            // The native result code is handed to the request as is, including failure codes.
            blankRequest.ProcessResponse((Result)resultCode);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Restarts all network node resolution on the network.
        /// </summary>
        /// <param name="blankRequest">An action to perform when the request has been handled.</param>
        protected unsafe void Restart(BlankRequest blankRequest)
        {
            // Restart drops all managed devices first, reporting each removal, because the native
            // restart resolves every node again from scratch.
            foreach (var device in Device.GetAllValidDevices())
            {
                OnNodeRemoved(device);

                device.Invalidate();
            }

            uint resultCode = Module1.db_browse_restart((db_browse*)m_dapiResourceId.ToPointer());
            blankRequest.ProcessResponse((Result)resultCode);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reconfirms the whereabouts of a network node.
        /// </summary>
        /// <param name="reconfirmRequest">An action to perform when the request has been handled.</param>
        protected static void Reconfirm(ReconfirmRequest reconfirmRequest)
        {
            Device deviceForReconfirm = null;

            foreach (var device in Device.GetAllValidDevices())
            {
                // Matching is by exact, case-sensitive device name, and the first match wins.
                if (device.Name.Equals(reconfirmRequest.DeviceName))
                {
                    deviceForReconfirm = device;
                    break;
                }
            }

            if (deviceForReconfirm != null)
            {
                // Only the first device with a matching name is reconfirmed, even if several share
                // that name.
                uint resultCode = deviceForReconfirm.Reconfirm();
                reconfirmRequest.ProcessResponse((Result)resultCode);
            }
            else
            {
                // An unknown device name is reported as invalid data rather than thrown as an
                // exception.
                reconfirmRequest.ProcessResponse(Result.AUD_ERR_INVALIDDATA);
            }
        }

        /// <summary>
        /// Re-resolves a network node.
        /// </summary>
        /// <param name="reresolveRequest">An action to perform when the request has been handled.</param>
        protected static void Reresolve(ReresolveRequest reresolveRequest)
        {
            Device deviceForReresolve = null;

            foreach (var device in Device.GetAllValidDevices())
            {
                if (device.Name.Equals(reresolveRequest.DeviceName))
                {
                    deviceForReresolve = device;
                    break;
                }
            }

            if (deviceForReresolve != null)
            {
                uint resultCode = deviceForReresolve.Reresolve();
                reresolveRequest.ProcessResponse((Result)resultCode);
            }
            else
            {
                // An unknown device name is reported as invalid data, the same way as in
                // Reconfirm.
                reresolveRequest.ProcessResponse(Result.AUD_ERR_INVALIDDATA);
            }
        }

        /// <summary>
        /// Releases the associated Dante node browser's resources.
        /// </summary>
        private unsafe void ReleaseBrowserResource()
        {
            // A zero handle means the resource is already released, so calling this more than once
            // is harmless.
            if (m_dapiResourceId != IntPtr.Zero)
            {
                Module1.db_browse_delete(
                    (db_browse*)m_dapiResourceId.ToPointer());

                // Deregistration follows the native delete, so the registry never points at a
                // handle still being torn down.
                Instances.Deregister(m_dapiResourceId);
                // Clearing the handle is what makes a second release a no-op.
                m_dapiResourceId = IntPtr.Zero;
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Gets the number of Dante devices on the browsed network.
        /// </summary>
        private unsafe int NumberOfDevicesOnNetwork
        {
            get
            {
                uint numberOfDevices = Module1.db_browse_network_get_num_devices(
                    Module1.db_browse_get_network((db_browse*)m_dapiResourceId.ToPointer()));

                GC.KeepAlive(this);

                return (int)numberOfDevices;
            }
        }

        /// <summary>
        /// Gets the types to browse for, including Dante node SDPs when enabled.
        /// </summary>
        /// <seealso cref="SolteRen.Browsing.Sdp"/>
        private uint GetBrowseTypes()
        {
            // With SDP browsing on this returns 141, otherwise 13; 141 is 13 plus 128.
            uint capabilities = (m_browseForSdps ? 141u : 13u);
            return capabilities;
        }

        /// <summary>
        /// Handles a change to the Dante network.
        /// </summary>
        internal void HandleNetworkChanged()
        {
            OnNetworkChanged();

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Handles a change to the status of a node of interest.
        /// </summary>
        internal unsafe void HandleNodeChanged(db_node_t* nodeId, db_node_change_t change)
        {
            switch (change)
            {
                case db_node_change_t.DB_NODE_CHANGE_ADDED:
                // A change of "none" is treated like "added": an existing node is refreshed,
                // otherwise it is created.
                case db_node_change_t.DB_NODE_CHANGE_NONE:
                    {
                        // A node that already has a managed instance is refreshed and reported as
                        // modified, never as added.
                        NetworkNode networkNode = Module1.hn(nodeId);
                        if (networkNode != null)
                        {
                            networkNode.Refresh();
                            OnNodeModified(networkNode);
                        }
                        else
                        {
                            bool newlyAdded = false;
                            networkNode = Module1.ho(nodeId, ref newlyAdded);
                            if (networkNode != null)
                            {
                                // OnNodeAdded is raised only when the lookup reports it created
                                // the node; otherwise the node is reported as modified.
                                if (newlyAdded)
                                {
                                    OnNodeAdded(networkNode);
                                }
                                else
                                {
                                    OnNodeModified(networkNode);
                                }
                            }
                        }
                    }
                    break;

                case db_node_change_t.DB_NODE_CHANGE_TIMEOUT:
                    {
                        NetworkNode networkNode = Module1.hn(nodeId);
                        if (networkNode != null)
                        {
                            // The node is invalidated before OnNodeRemoved, so handlers see it as
                            // already invalid.
                            networkNode.Invalidate();

                            OnNodeRemoved(networkNode);
                        }
                    }
                    break;

                case db_node_change_t.DB_NODE_CHANGE_FAILED:

                    // Failed changes are ignored, with no callback and no trace.
                    break;

                default:

                    // This assumes SetTrace has been called, because the static trace source
                    // starts out null.
                    s_traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "Browser got notification of unsupported node change type");

                    break;
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// The Dante node resource browser instance and associated context.
        /// </summary>
        /// <seealso cref="SolteRen.Browsing.Browser"/>
        internal static BrowserRegistry Instances = new BrowserRegistry(IntPtrEqualityComparer.Instance);
    }
}
