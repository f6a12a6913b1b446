// Stand-in for the native Dante library's browsing (db_browse): a started browse reports, through its
// node callback, each device on the stand-in's network (DanteNetwork) that answers its browse types:
// added when it appears or the browse starts, removed when it leaves. Devices carry names, an
// instance id and router information (every device is a routing device); vendor, model and version
// facts are unknown (null).

using System.Collections.Generic;

internal sealed unsafe class Browse : DapiObject
{
    public static readonly List<Browse> All = new List<Browse>();

    private readonly Dictionary<NetworkDevice, BrowseDevice> m_nodes = new Dictionary<NetworkDevice, BrowseDevice>();

    public Browse(Dapi dapi, uint types)
        : base(dapi)
    {
        Types = types;
        All.Add(this);
    }

    public uint Types { get; set; }

    public bool Started { get; private set; }

    public db_browse_network_changed_fn NetworkChanged { get; set; }

    public db_browse_node_changed_fn NodeChanged { get; set; }

    public void Start()
    {
        Started = true;
        Dapi.Runtime.Post(() =>
        {
            db_browse_network_changed_fn callback;
            lock (Sync)
            {
                callback = Started && !IsReleased ? NetworkChanged : null;
            }
            callback?.Invoke((db_browse*)Handle);
        });
        foreach (NetworkDevice device in DanteNetwork.Devices)
            Announce(device);
    }

    public void Stop()
    {
        Started = false;
    }

    /// <summary>
    /// Reports a device not reported yet, if it answers this browse.
    /// </summary>
    public void Announce(NetworkDevice device)
    {
        if (!Started || (NetworkDevice.DeviceBrowseTypes & Types) == 0 || m_nodes.ContainsKey(device))
            return;
        var node = new BrowseDevice(device);
        m_nodes.Add(device, node);
        PostNodeChanged(node, db_node_change_t.DB_NODE_ADDED);
    }

    public void Withdraw(NetworkDevice device)
    {
        if (!m_nodes.TryGetValue(device, out BrowseDevice node))
            return;
        m_nodes.Remove(device);
        PostNodeChanged(node, db_node_change_t.DB_NODE_REMOVED);
    }

    /// <summary>
    /// Forgets every node and reports every device again, under new nodes.
    /// </summary>
    public void Restart()
    {
        foreach (BrowseDevice node in m_nodes.Values)
            node.Release();
        m_nodes.Clear();
        foreach (NetworkDevice device in DanteNetwork.Devices)
            Announce(device);
    }

    private void PostNodeChanged(BrowseDevice node, db_node_change_t change)
    {
        Dapi.Runtime.Post(() =>
        {
            db_browse_node_changed_fn callback;
            lock (Sync)
            {
                callback = Started && !IsReleased && !node.IsReleased ? NodeChanged : null;
            }
            if (callback != null)
            {
                db_node_t nodeId;
                nodeId.type = db_node_type_t.DB_NODE_TYPE_DEVICE;
                nodeId.node = (void*)node.Handle;
                callback((db_browse*)Handle, &nodeId, change);
            }
            // A removed node stays valid until its removal has been reported.
            if (change == db_node_change_t.DB_NODE_REMOVED)
            {
                lock (Sync)
                {
                    node.Release();
                }
            }
        });
    }

    public override void Release()
    {
        foreach (BrowseDevice node in m_nodes.Values)
            node.Release();
        m_nodes.Clear();
        All.Remove(this);
        base.Release();
    }
}

/// <summary>
/// A browse's node for one device on the network.
/// </summary>
internal sealed unsafe class BrowseDevice : NativeObject
{
    public BrowseDevice(NetworkDevice device)
    {
        Device = device;
        InstanceId = Keep(device.InstanceId);
    }

    public NetworkDevice Device { get; }

    public dante_instance_id* InstanceId { get; }

    public sbyte* Name => Text(Device.Name);

    public sbyte* DefaultName => Text(Device.DefaultName);

    public sbyte* RouterInfo => Text(NetworkDevice.RouterInfo);
}

public static unsafe partial class DanteApi
{
    public static uint db_browse_new_dapi(dapi* api, uint types, db_browse** browse)
    {
        lock (NativeObject.Sync)
        {
            Dapi found = NativeObject.Find<Dapi>(api);
            if (found == null || browse == null)
                return AUD_ERR_INVALIDPARAMETER;
            *browse = (db_browse*)new Browse(found, types).Handle;
        }
        return AUD_SUCCESS;
    }

    public static void db_browse_set_network_changed_callback(db_browse* browse, db_browse_network_changed_fn callback)
    {
        lock (NativeObject.Sync)
        {
            Browse found = NativeObject.Find<Browse>(browse);
            if (found != null)
                found.NetworkChanged = callback;
        }
    }

    public static void db_browse_set_node_changed_callback(db_browse* browse, db_browse_node_changed_fn callback)
    {
        lock (NativeObject.Sync)
        {
            Browse found = NativeObject.Find<Browse>(browse);
            if (found != null)
                found.NodeChanged = callback;
        }
    }

    /// <summary>
    /// Browse on every interface.
    /// </summary>
    public static void db_browse_config_init_defaults(db_browse_config_t* config)
    {
        if (config != null)
            *config = default;
    }

    public static uint db_browse_start_config(db_browse* browse, db_browse_config_t* config)
    {
        lock (NativeObject.Sync)
        {
            Browse found = NativeObject.Find<Browse>(browse);
            if (found == null || config == null || config->interface_count > 2)
                return AUD_ERR_INVALIDPARAMETER;
            if (found.Started)
                return AUD_ERR_INVALIDSTATE;
            found.Start();
        }
        return AUD_SUCCESS;
    }

    public static void db_browse_stop(db_browse* browse)
    {
        lock (NativeObject.Sync)
        {
            NativeObject.Find<Browse>(browse)?.Stop();
        }
    }

    public static void db_browse_delete(db_browse* browse)
    {
        lock (NativeObject.Sync)
        {
            NativeObject.Find<Browse>(browse)?.Release();
        }
    }

    /// <summary>
    /// The stand-in browses its network, never the local host alone.
    /// </summary>
    public static uint db_browse_using_localhost(db_browse* browse)
    {
        return 0;
    }

    public static uint db_browse_rediscover(db_browse* browse, uint types)
    {
        lock (NativeObject.Sync)
        {
            Browse found = NativeObject.Find<Browse>(browse);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            if (!found.Started)
                return AUD_ERR_INVALIDSTATE;
            found.Types = types;
            foreach (NetworkDevice device in DanteNetwork.Devices)
                found.Announce(device);
        }
        return AUD_SUCCESS;
    }

    public static uint db_browse_restart(db_browse* browse)
    {
        lock (NativeObject.Sync)
        {
            Browse found = NativeObject.Find<Browse>(browse);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            if (!found.Started)
                return AUD_ERR_INVALIDSTATE;
            found.Restart();
        }
        return AUD_SUCCESS;
    }

    public static sbyte* db_browse_device_get_name(db_browse_device* device)
    {
        lock (NativeObject.Sync)
        {
            return NativeObject.Find<BrowseDevice>(device) is BrowseDevice found ? found.Name : null;
        }
    }

    public static sbyte* db_browse_device_get_default_name(db_browse_device* device)
    {
        lock (NativeObject.Sync)
        {
            return NativeObject.Find<BrowseDevice>(device) is BrowseDevice found ? found.DefaultName : null;
        }
    }

    public static dante_instance_id* db_browse_device_get_instance_id(db_browse_device* device)
    {
        BrowseDevice found = NativeObject.Find<BrowseDevice>(device);
        return found != null ? found.InstanceId : null;
    }

    public static uint db_browse_device_get_browse_types(db_browse_device* device)
    {
        return NativeObject.Find<BrowseDevice>(device) != null ? NetworkDevice.DeviceBrowseTypes : 0;
    }

    /// <summary>
    /// A device of the stand-in's network is where the browse saw it, so reconfirming it succeeds.
    /// </summary>
    public static uint db_browse_device_reconfirm(db_browse_device* device, uint timeout, uint flags)
    {
        return NativeObject.Find<BrowseDevice>(device) != null ? AUD_SUCCESS : AUD_ERR_INVALIDPARAMETER;
    }

    // What a device of the stand-in's network does not tell.

    public static dante_id64* db_browse_device_get_vendor_id(db_browse_device* device) { return null; }

    public static dante_id64* db_browse_device_get_model_id(db_browse_device* device) { return null; }

    public static dante_id64* db_browse_device_get_manufacturer_id(db_browse_device* device) { return null; }

    public static sbyte* db_browse_device_get_router_info(db_browse_device* device)
    {
        lock (NativeObject.Sync)
        {
            BrowseDevice found = NativeObject.Find<BrowseDevice>(device);
            return found != null ? found.RouterInfo : null;
        }
    }

    public static dante_version* db_browse_device_get_arcp_version(db_browse_device* device) { return null; }

    public static dante_version* db_browse_device_get_arcp_min_version(db_browse_device* device) { return null; }

    public static dante_version* db_browse_device_get_router_version(db_browse_device* device) { return null; }

    public static ushort db_browse_device_get_safe_mode_version(db_browse_device* device) { return 0; }

    public static ushort db_browse_device_get_upgrade_mode_version(db_browse_device* device) { return 0; }
}
