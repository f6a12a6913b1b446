// Stand-in for the native Dante library's conmon client: its config, and a client that serves
// itself. A client that auto-connects is connecting, then connected at a later runtime step, each
// told through its connection-state callback; disconnecting takes effect at once. The stand-in's
// network sends it no messages and takes no requests; its server tells no version, and messages
// keep the size that the managed wrapper starts from.

internal sealed class ConMonConfig : NativeObject
{
    public ConMonConfig(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public bool MeteringChannelEnabled { get; set; }

    public ushort MeteringChannelPort { get; set; }

    public bool AllowMeteringChannelInitFailure { get; set; }

    public bool SerialChannelEnabled { get; set; }

    public bool VendorBroadcastChannelEnabled { get; set; }
}

internal sealed unsafe class ConMonClient : DapiObject
{
    /// <summary>
    /// The body size of control and monitoring messages, in bytes.
    /// </summary>
    public const ulong MaxBodySize = 1448;

    private bool m_changePending;

    public ConMonClient(Dapi dapi, ConMonConfig config)
        : base(dapi)
    {
        Name = config.Name;
        MeteringChannelEnabled = config.MeteringChannelEnabled;
        State = conmon_client_state.CONMON_CLIENT_NO_CONNECTION;
    }

    public string Name { get; }

    public bool MeteringChannelEnabled { get; }

    public conmon_client_state State { get; set; }

    public uint RequestLimit { get; set; }

    public conmon_client_connection_state_changed_fn ConnectionStateChanged { get; set; }

    public void Connect()
    {
        State = conmon_client_state.CONMON_CLIENT_CONNECTING;
        PostStateChanged();
    }

    /// <summary>
    /// A connecting client is connected once its connecting has been told.
    /// </summary>
    public override void Step()
    {
        if (State == conmon_client_state.CONMON_CLIENT_CONNECTING && !m_changePending)
        {
            State = conmon_client_state.CONMON_CLIENT_CONNECTED;
            PostStateChanged();
        }
    }

    private void PostStateChanged()
    {
        m_changePending = true;
        Dapi.Runtime.Post(() =>
        {
            conmon_client_connection_state_changed_fn callback;
            lock (Sync)
            {
                m_changePending = false;
                callback = !IsReleased ? ConnectionStateChanged : null;
            }
            callback?.Invoke((conmon_client*)Handle);
        });
    }
}

public static unsafe partial class DanteApi
{
    public static conmon_client_config* conmon_client_config_new(sbyte* name)
    {
        if (name == null)
            return null;
        lock (NativeObject.Sync)
        {
            return (conmon_client_config*)new ConMonConfig(new string(name)).Handle;
        }
    }

    public static void conmon_client_config_delete(conmon_client_config* config)
    {
        lock (NativeObject.Sync)
        {
            NativeObject.Find<ConMonConfig>(config)?.Release();
        }
    }

    public static void conmon_client_config_set_metering_channel_enabled(conmon_client_config* config, uint enabled)
    {
        lock (NativeObject.Sync)
        {
            ConMonConfig found = NativeObject.Find<ConMonConfig>(config);
            if (found != null)
                found.MeteringChannelEnabled = enabled != 0;
        }
    }

    public static void conmon_client_config_set_metering_channel_port(conmon_client_config* config, ushort port)
    {
        lock (NativeObject.Sync)
        {
            ConMonConfig found = NativeObject.Find<ConMonConfig>(config);
            if (found != null)
                found.MeteringChannelPort = port;
        }
    }

    public static void conmon_client_config_allow_metering_channel_init_failure(conmon_client_config* config, uint allow)
    {
        lock (NativeObject.Sync)
        {
            ConMonConfig found = NativeObject.Find<ConMonConfig>(config);
            if (found != null)
                found.AllowMeteringChannelInitFailure = allow != 0;
        }
    }

    public static void conmon_client_config_set_serial_channel_enabled(conmon_client_config* config, uint enabled)
    {
        lock (NativeObject.Sync)
        {
            ConMonConfig found = NativeObject.Find<ConMonConfig>(config);
            if (found != null)
                found.SerialChannelEnabled = enabled != 0;
        }
    }

    public static void conmon_client_config_set_vendor_broadcast_channel_enabled(conmon_client_config* config, uint enabled)
    {
        lock (NativeObject.Sync)
        {
            ConMonConfig found = NativeObject.Find<ConMonConfig>(config);
            if (found != null)
                found.VendorBroadcastChannelEnabled = enabled != 0;
        }
    }

    public static uint conmon_client_new_dapi(dapi* api, conmon_client_config* config, conmon_client** client)
    {
        lock (NativeObject.Sync)
        {
            Dapi foundDapi = NativeObject.Find<Dapi>(api);
            ConMonConfig foundConfig = NativeObject.Find<ConMonConfig>(config);
            if (foundDapi == null || foundConfig == null || client == null)
                return AUD_ERR_INVALIDPARAMETER;
            *client = (conmon_client*)new ConMonClient(foundDapi, foundConfig).Handle;
        }
        return AUD_SUCCESS;
    }

    public static void conmon_client_set_connection_state_changed_callback(conmon_client* client, conmon_client_connection_state_changed_fn callback)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found != null)
                found.ConnectionStateChanged = callback;
        }
    }

    public static uint conmon_client_delete(conmon_client* client)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            found.Release();
        }
        return AUD_SUCCESS;
    }

    /// <summary>
    /// Returns the limit in force, which is the one asked for.
    /// </summary>
    public static uint conmon_client_set_request_limit(conmon_client* client, uint limit)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null)
                return 0;
            found.RequestLimit = limit;
            return limit;
        }
    }

    public static uint conmon_client_auto_connect(conmon_client* client)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            if (found.State == global::conmon_client_state.CONMON_CLIENT_NO_CONNECTION)
                found.Connect();
        }
        return AUD_SUCCESS;
    }

    public static uint conmon_client_disconnect(conmon_client* client)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            found.State = global::conmon_client_state.CONMON_CLIENT_NO_CONNECTION;
        }
        return AUD_SUCCESS;
    }

    public static conmon_client_state conmon_client_state(conmon_client* client)
    {
        ConMonClient found = NativeObject.Find<ConMonClient>(client);
        return found != null ? found.State : global::conmon_client_state.CONMON_CLIENT_NO_CONNECTION;
    }

    public static uint conmon_client_is_metering_channel_active(conmon_client* client)
    {
        ConMonClient found = NativeObject.Find<ConMonClient>(client);
        return found != null && found.MeteringChannelEnabled && found.State == global::conmon_client_state.CONMON_CLIENT_CONNECTED ? 1u : 0u;
    }

    public static ulong conmon_client_control_message_max_body_size(conmon_client* client)
    {
        return ConMonClient.MaxBodySize;
    }

    public static ulong conmon_client_monitoring_message_max_body_size(conmon_client* client)
    {
        return ConMonClient.MaxBodySize;
    }

    public static dante_version* conmon_client_get_server_version(conmon_client* client)
    {
        return null;
    }

    /// <summary>
    /// The stand-in takes no conmon requests, so none is ever pending.
    /// </summary>
    public static uint conmon_client_requests_pending(conmon_client* client)
    {
        return 0;
    }
}
