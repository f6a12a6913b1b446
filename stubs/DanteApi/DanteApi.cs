// Stand-in for the native Dante API library (dapi, conmon, cmm, dr_*, db_browse, ddh, dante_sdp, ...),
// which no package registry serves. This file holds its header types. The managed wrapper SolteRen
// only holds pointers to most of these types and hands them back to the library, so most are opaque
// here; the few the wrapper reads by value carry their C layout. The library's functions are declared
// in SolteRen's Module1: those that SolteRen's jobs call (the runtime, browsing, routing devices, the
// conmon client, the domain handler) forward to the managed stand-in in the other files of this
// project, a device network with no devices until a test adds one (DanteNetwork); the rest stay
// P/Invokes into the native library and throw DllNotFoundException where it is missing.

// Opaque handles.
public struct aud_env { }
public struct aud_interface_identifier_t { }
public struct cmm_client { }
public struct cmm_client_event_info_t { }
public struct cmm_config { }
public struct cmm_info { }
public struct cmm_interface { }
public struct cmm_options { }
public struct cmm_state { }
public struct cmm_system_config_t { }
public struct conmon_client { }
public struct conmon_client_config { }
public struct conmon_client_event { }
public struct conmon_client_subscription { }
public struct conmon_fenrovo_clock_uuid_t { }
public struct conmon_fenrovo_ifstats { }
public struct conmon_fenrovo_interface { }
public struct conmon_fenrovo_port_status { }
public struct conmon_fenrovo_port_status_ext2 { }
public struct conmon_fenrovo_port_status_ext3 { }
public struct conmon_fenrovo_switch_vlan_config { }
public struct conmon_fenrovo_unicast_port_status { }
public struct conmon_message_body_t { }
public struct conmon_message_head { }
public struct dante_clock_subdomain_name_t { }
public struct dante_domain_handler { }
/// <summary>
/// A domain as the domain handler tells it: its uuid, the access its policy gives, and its names.
/// </summary>
public unsafe struct dante_domain_info
{
    public dante_domain_uuid uuid;
    public ushort access_control_policy;
    public sbyte* name;
    public sbyte* clock_subdomain_name;
    public sbyte* role;
}
public struct dante_format { }
public struct dante_formats { }
public struct dante_runtime { }
public struct dante_sdp_descriptor { }
public struct dapi { }
public struct db_browse { }
public struct db_browse_channel { }
public struct db_browse_device { }
public struct db_browse_label { }
public struct db_browse_network { }
public struct db_browse_sdp { }
public struct ddh_changes { }
public struct dr_device { }
public struct dr_device_open { }
public struct dr_devices { }
public struct dr_handle { }
public struct dr_rxchannel { }
public struct dr_rxflow_config { }
public struct dr_txchannel { }

// Identifiers, read by the wrapper as their raw bytes.
public unsafe struct dante_id64 { public fixed byte data[8]; }
public unsafe struct dante_device_id { public fixed byte data[8]; }
public unsafe struct conmon_vendor_id_t { public fixed byte data[8]; }
public unsafe struct conmon_fenrovo_model_id_t { public fixed byte data[8]; }
public unsafe struct dante_domain_uuid { public fixed byte data[16]; }
public unsafe struct dante_clock_grandmaster_uuid_t { public fixed byte data[6]; public ushort padding; }

/// <summary>How a browse starts: the host's network interfaces to browse on, by index (none: all).</summary>
public unsafe struct db_browse_config_t
{
    public uint interface_count;
    public fixed int interface_indices[2];
}

/// <summary>A device id and the id of a process on that device.</summary>
public struct dante_instance_id
{
    public dante_device_id device_id;
    public ushort process_id;
}

/// <summary>A browse node: its type and the native object of that type.</summary>
public unsafe struct db_node_t
{
    public db_node_type_t type;
    public void* node;
}

/// <summary>An IPv4 address (network order) and port (host order).</summary>
public struct dante_ipv4_address
{
    public uint host;
    public ushort port;
}

/// <summary>An endpoint's addresses on up to two networks: addresses is the first of them.</summary>
public struct conmon_endpoint_addresses_t
{
    public ushort num_networks;
    public ushort network_mask;
    public dante_ipv4_address addresses;
    public dante_ipv4_address addresses_1;
}

/// <summary>One entry of a batch of receive channel subscriptions.</summary>
public unsafe struct dr_batch_subscription
{
    public ushort rxchannel;
    public fixed sbyte channel[32];
    public fixed sbyte device[32];
}

/// <summary>A Winsock descriptor set (64-bit layout).</summary>
public unsafe struct fd_set
{
    public uint fd_count;
    public fixed ulong fd_array[64];
}

/// <summary>The sockets the runtime waits on.</summary>
public struct dante_sockets
{
    public int n;
    public fd_set read_fds;
}

/// <summary>A version number: major.minor.bugfix.</summary>
public struct dante_version
{
    public byte major;
    public byte minor;
    public ushort bugfix;
}

/// <summary>A build number that goes with a dante_version.</summary>
public struct dante_version_build
{
    public uint build_number;
}

/// <summary>A time as seconds and microseconds.</summary>
public struct timeval
{
    public int tv_sec;
    public int tv_usec;
}

// Enumerations.
public enum cmm_connection_state_t
{
    CMM_CONNECTION_STATE_INITIALISED,
    CMM_CONNECTION_STATE_CONNECTING,
    CMM_CONNECTION_STATE_CONNECTED
}

public enum conmon_capability : uint
{
    CONMON_CAPABILITY_RESET = 0x1
}

public enum conmon_client_state
{
    CONMON_CLIENT_NO_CONNECTION,
    CONMON_CLIENT_CONNECTING,
    CONMON_CLIENT_CONNECTED,
    CONMON_CLIENT_RECONNECT_PENDING
}

public enum db_node_change_t
{
    DB_NODE_ADDED,
    DB_NODE_UPDATED,
    DB_NODE_REMOVED
}

public enum db_node_type_t
{
    DB_NODE_TYPE_DEVICE,
    DB_NODE_TYPE_CHANNEL,
    DB_NODE_TYPE_LABEL,
    DB_NODE_TYPE_SDP
}

public enum ddh_state
{
    DDH_STATE_DISABLED,
    DDH_STATE_DISCOVERING,
    DDH_STATE_DISCONNECTED,
    DDH_STATE_IDENTIFYING,
    DDH_STATE_IDENTIFIED,
    DDH_STATE_CONNECTING,
    DDH_STATE_CONNECTED,
    DDH_STATE_ERROR
}

public enum dr_device_component_t
{
    DR_DEVICE_COMPONENT_TXCHANNELS,
    DR_DEVICE_COMPONENT_RXCHANNELS,
    DR_DEVICE_COMPONENT_TXLABELS,
    DR_DEVICE_COMPONENT_TXFLOWS,
    DR_DEVICE_COMPONENT_RXFLOWS,
    DR_DEVICE_COMPONENT_PROPERTIES
}

public enum dr_device_state_t
{
    DR_DEVICE_STATE_DELETING,
    DR_DEVICE_STATE_ERROR,
    DR_DEVICE_STATE_RESOLVING,
    DR_DEVICE_STATE_RESOLVED,
    DR_DEVICE_STATE_QUERYING,
    DR_DEVICE_STATE_ACTIVE
}

// Callbacks, made from dante_runtime_process_with_sockets on the thread that runs it.
public unsafe delegate void db_browse_network_changed_fn(db_browse* browse);
public unsafe delegate void db_browse_node_changed_fn(db_browse* browse, db_node_t* node, db_node_change_t change);
public unsafe delegate void dr_device_changed_fn(dr_device* device, uint changeFlags);
public unsafe delegate void conmon_client_connection_state_changed_fn(conmon_client* client);
public unsafe delegate void conmon_client_response_fn(conmon_client* client, void* requestId, uint result);
public unsafe delegate void conmon_client_subscriptions_changed_fn(conmon_client* client, uint numChanges, conmon_client_subscription** changes);
public unsafe delegate void ddh_event_fn(ddh_changes* changes);
