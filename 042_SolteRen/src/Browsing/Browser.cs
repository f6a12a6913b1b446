/*
 * Wraps one native browse, which is created by Start and deleted by Dispose. While it exists it is
 * registered in the static Instances under its native pointer. Native network and node
 * notifications come in through HandleNetworkChanged and HandleNodeChanged and are passed on to
 * the abstract On* hooks. Stop, Restart and Rediscover forward to the native library and report
 * their results through request objects. Stop and Restart first report every valid device removed
 * and invalidate it. Start must come before any member that dereferences the stored pointer.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace SolteRen.Browsing
{
    public abstract class Browser :
        IDisposable
    {
        /// <summary>
        /// Shared by all browsers and set only through SetTrace. Start's error path and
        /// HandleNodeChanged's default branch call TraceEvent on it, so if it is still null there,
        /// those calls throw NullReferenceException.
        /// </summary>
        private static TraceSource s_traceSource;

        /// <summary>
        /// Native db_browse pointer, and also this browser's key in Instances. It is zero before a
        /// successful Start and after DisposeDapiResources.
        /// </summary>
        private IntPtr m_dapiResourceId;

        /// <summary>
        /// Filled by Start and emptied by DisposeDapiResources. It is keyed by native pointer value
        /// through IntPtrEqualityComparer.
        /// </summary>
        internal static BrowserRegistry Instances =
            new BrowserRegistry(IntPtrEqualityComparer.Instance);

        private bool m_browseForSdps;
        private string[] m_interfaceNames;
        private DapiEnvironment m_dapiEnvironment;

        /// <summary>
        /// A browser over the given environment; browsing begins with Start.
        /// </summary>
        protected Browser(DapiEnvironment dapiEnvironment, bool browseForSdps)
        {
            m_dapiEnvironment = dapiEnvironment;
            m_browseForSdps = browseForSdps;
        }

        /// <summary>
        /// Creates the native browse, registers this browser for its callbacks and starts browsing
        /// on the network interfaces with the given indices (on all of them for none); false when
        /// the library refuses.
        /// </summary>
        public virtual unsafe bool Start(int[] networkInterfaceIndices)
        {
            db_browse* browse = null;
            // The browse-type mask comes from GetBrowseTypes, and the new handle is written
            // through the address of the local.
            var dapiResult = Module1.db_browse_new_dapi(m_dapiEnvironment.Dapi, GetBrowseTypes(), &browse);
            if (dapiResult == 0)
            {
                // From here on the browser is reachable through Instances, even if
                // db_browse_start_config fails below.
                m_dapiResourceId = new IntPtr(browse);
                Instances.Register(m_dapiResourceId, this);
                Module1.db_browse_set_network_changed_callback(browse, Module1.OnBrowseNetworkChanged);
                Module1.db_browse_set_node_changed_callback(browse, Module1.OnBrowseNodeChanged);

                db_browse_config_t config;
                Module1.db_browse_config_init_defaults(&config);
                // With null, the library's defaults stay in the config. Otherwise the count
                // becomes the array length, but at most the first two indices are copied into the
                // fixed config array.
                if (networkInterfaceIndices != null)
                {
                    config.interface_count = (uint)networkInterfaceIndices.Length;
                    for (var i = 0; i < networkInterfaceIndices.Length && i < 2; ++i)
                    {
                        config.interface_indices[i] = networkInterfaceIndices[i];
                    }
                }
                dapiResult = Module1.db_browse_start_config(browse, &config);
            }

            // A single result covers both steps, so a failure in either db_browse_new_dapi or
            // db_browse_start_config is logged with its decoded Result text. Zero is success.
            if (dapiResult != 0)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Browser failed to start: {0}", Module1.ResultToString((Result)dapiResult));
            }
            return dapiResult == 0;
        }

        protected abstract void OnNetworkChanged();
        protected abstract void OnNodeAdded(NetworkNode node);
        protected abstract void OnNodeModified(NetworkNode node);
        protected abstract void OnNodeRemoved(NetworkNode node);


        public virtual unsafe bool Stop()
        {
            // A stopped browse reports no more changes, so no device may stay valid on its node:
            // the library frees a node unreported and may hand its pointer to a new device, which
            // would then be taken for the stale one. Each is reported removed and invalidated, as
            // Restart does.
            foreach (var device in Device.GetAllValidDevices())
            {
                OnNodeRemoved(device);
                device.Invalidate();
            }

            Module1.db_browse_stop((db_browse*)m_dapiResourceId);
            return true;
        }


        public string[] InterfaceNames => m_interfaceNames;


        /// <summary>
        /// The native call returns 1 for true; any other value reads as false. It needs a pointer
        /// from a successful Start.
        /// </summary>
        public unsafe bool IsBrowsingLocalHost => Module1.db_browse_using_localhost((db_browse*)m_dapiResourceId) == 1;



        /// <summary>
        /// With localhost browsing and two interface names, this yields "Dante network
        /// Browser[browsing localhost]", then a new line holding "Interfaces: [0: a][1: b]", then a
        /// line break.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("Dante network Browser");
		
            if (this.IsBrowsingLocalHost)
            {
                sb.Append("[browsing localhost]");
            }
            if (m_interfaceNames != null)
            {
                sb.AppendLine();
                sb.Append("Interfaces: ");
                for (var i = 0; i < m_interfaceNames.Length; ++i)
                {
                    sb.Append("[");
                    sb.Append(i);
                    sb.Append(": ");
                    sb.Append(m_interfaceNames[i]);
                    sb.Append("]");
                }
                sb.AppendLine();
            }
            
            return sb.ToString();
        }

        
        /// <summary>
        /// Entry point for native network change notifications.
        /// </summary>
        internal void HandleNetworkChanged()
        {
            OnNetworkChanged();
        }


        /// <summary>
        /// Added and updated notifications take the same path. If Module1.hn yields a node, that
        /// node is refreshed and reported modified. Otherwise the node comes from Module1.ho, and
        /// its wasNew flag decides between OnNodeAdded and OnNodeModified. A removal is reported
        /// only for a node hn yields, and OnNodeRemoved runs before Invalidate, so handlers still
        /// see a valid node.
        /// </summary>
        internal unsafe void HandleNodeChanged(db_node_t* nodeId, db_node_change_t change)
        {
            var wasNew = false;
            NetworkNode node;

            switch (change)
            {
                case db_node_change_t.DB_NODE_ADDED:
                case db_node_change_t.DB_NODE_UPDATED:
                {
                    if ((node = Module1.hn(nodeId)) != null)
                    {
                        node.Refresh();
                        OnNodeModified(node);
                    }
                    else if ((node = Module1.ho(nodeId, ref wasNew)) != null)
                    {
                        if (wasNew)
                        {
                            OnNodeAdded(node);
                        }
                        else
                        {
                            OnNodeModified(node);
                        }
                    }

                    break;
                }
                case db_node_change_t.DB_NODE_REMOVED:
                {
                    if ((node = Module1.hn(nodeId)) != null)
                    {
                        OnNodeRemoved(node);
                        node.Invalidate();
                    }

                    break;
                }
                default:
                    s_traceSource.TraceEvent(TraceEventType.Error, 0,
                        "Browser got notification of unsupported node change type");
                    break;
            }
        }


        public static TraceSource Trace => s_traceSource;

        protected static void SetTrace(TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }


        /// <summary>
        /// The mask is built the same way as in GetBrowseTypes. The native result goes to the
        /// request unchanged.
        /// </summary>
        protected unsafe void Rediscover(RediscoverRequest rediscoverRequest)
        {
            UInt32 browseTypes = 13;
            if (m_browseForSdps)
            {
                browseTypes |= 128;
            }

            var dapiResult = Module1.db_browse_rediscover((db_browse*)m_dapiResourceId,
                browseTypes);
            rediscoverRequest.ProcessResponse((Result) dapiResult);
        }

        protected unsafe void Restart(RestartRequest restartRequest)
        {
            // Devices are reported removed and invalidated before the native restart, so none is
            // left tied to a node that the restart discards.
            foreach (var device in Device.GetAllValidDevices())
            {
                OnNodeRemoved(device);
                device.Invalidate();
            }

            var dapiResult = Module1.db_browse_restart((db_browse*)m_dapiResourceId);
            restartRequest.ProcessResponse((Result) dapiResult);
        }

        /// <summary>
        /// Picks the first valid device whose name matches exactly, by ordinal comparison. If no
        /// device matches, the request receives AUD_ERR_INVALIDDATA and nothing is sent to the
        /// library.
        /// </summary>
        protected void Reconfirm(ReconfirmRequest reconfirmRequest)
        {
            Device reconfirmDevice = null;
            foreach (var device in Device.GetAllValidDevices())
            {
                if (device.Name.Equals(reconfirmRequest.DeviceName, StringComparison.Ordinal))
                {
                    reconfirmDevice = device;
                    break;
                }
            }
		
            if (reconfirmDevice != null)
            {
                var dapiResult = reconfirmDevice.Reconfirm(true);
                reconfirmRequest.ProcessResponse((Result)dapiResult);
            }
            else
            {
                reconfirmRequest.ProcessResponse(Result.AUD_ERR_INVALIDDATA);
            }
        }
        
 
        private unsafe int NumberOfDevicesOnNetwork => (int)Module1.db_browse_network_get_num_devices(Module1.db_browse_get_network((db_browse*)m_dapiResourceId));

        /// <summary>
        /// The base mask is 13, and 128 is ORed in when SDPs are browsed. With SDPs the mask is 13
        /// | 128 = 141; without them it stays 13.
        /// </summary>
        private UInt32 GetBrowseTypes()
        {
            UInt32 browseTypes = 13;
            if (m_browseForSdps)
            {
                browseTypes |= 128;
            }

            return browseTypes;
        }
		



        #region IDisposable Pattern

        /// <summary>
        /// The zero check makes repeated calls harmless. The native browse is deleted before its
        /// key leaves Instances. Zeroing the pointer afterwards turns a second Dispose into a
        /// no-op.
        /// </summary>
        unsafe void DisposeDapiResources()
        {
            if (m_dapiResourceId == IntPtr.Zero)
            {
                return;
            }
            var dapiResourceId = (db_browse*)m_dapiResourceId;
            Module1.db_browse_delete(dapiResourceId);
            Instances.Deregister(m_dapiResourceId);
            m_dapiResourceId = IntPtr.Zero;
        }

        /// <summary>
        /// With disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisposeDapiResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // IDisposable Pattern
    }
}
