// Stand-in for the native Dante library's domain handler (ddh): one per context, disabled until
// discovery starts. The stand-in's network has no domain manager, so a discovering handler stays
// discovering, knows no domains and cannot connect; the device is in the ad hoc domain, where every
// write is permitted. A manual manager address is kept and told back. Each change of state is told
// through the handler's event callback, with a change set that lives for the length of the call.

internal sealed unsafe class DomainHandler : NativeObject
{
    // Change flags of a change set, as the managed wrapper reads them.
    private const uint StateChangeFlag = 2;

    private uint m_lastDiscoveryId;

    public DomainHandler(Dapi dapi)
    {
        Dapi = dapi;
        State = ddh_state.DDH_STATE_DISABLED;
    }

    public Dapi Dapi { get; }

    public ddh_state State { get; private set; }

    public ddh_event_fn Event { get; set; }

    public uint StartDiscovery()
    {
        Move(ddh_state.DDH_STATE_DISCOVERING);
        return ++m_lastDiscoveryId;
    }

    public void StopDiscovery()
    {
        Move(ddh_state.DDH_STATE_DISABLED);
    }

    public string ManualHost { get; set; }

    public ushort ManualPort { get; set; }

    /// <summary>
    /// The ad hoc domain: the uuid of all ones, with read-write access and no names.
    /// </summary>
    public dante_domain_info AdHocDomain()
    {
        dante_domain_info info = default;
        for (int i = 0; i < 16; ++i)
            info.uuid.data[i] = 0xFF;
        info.access_control_policy = 3;
        info.name = Text(string.Empty);
        info.clock_subdomain_name = Text(string.Empty);
        info.role = Text(string.Empty);
        return info;
    }

    private void Move(ddh_state state)
    {
        State = state;
        Dapi.Runtime.Post(() =>
        {
            ddh_event_fn callback;
            DomainChanges changes = null;
            lock (Sync)
            {
                callback = !IsReleased ? Event : null;
                if (callback != null)
                    changes = new DomainChanges(this, StateChangeFlag);
            }
            if (callback == null)
                return;
            try
            {
                callback((ddh_changes*)changes.Handle);
            }
            finally
            {
                lock (Sync)
                {
                    changes.Release();
                }
            }
        });
    }
}

internal sealed class DomainChanges : NativeObject
{
    public DomainChanges(DomainHandler handler, uint changeFlags)
    {
        Handler = handler;
        ChangeFlags = changeFlags;
    }

    public DomainHandler Handler { get; }

    public uint ChangeFlags { get; }
}

public static unsafe partial class DanteApi
{
    public static dante_domain_handler* dapi_get_domain_handler(dapi* api)
    {
        lock (NativeObject.Sync)
        {
            Dapi found = NativeObject.Find<Dapi>(api);
            if (found == null)
                return null;
            if (found.DomainHandler == null)
                found.DomainHandler = new DomainHandler(found);
            return (dante_domain_handler*)found.DomainHandler.Handle;
        }
    }

    public static void dante_domain_handler_set_event_callback(dante_domain_handler* handler, ddh_event_fn callback)
    {
        lock (NativeObject.Sync)
        {
            DomainHandler found = NativeObject.Find<DomainHandler>(handler);
            if (found != null)
                found.Event = callback;
        }
    }

    public static ddh_state dante_domain_handler_get_state(dante_domain_handler* handler)
    {
        DomainHandler found = NativeObject.Find<DomainHandler>(handler);
        return found != null ? found.State : ddh_state.DDH_STATE_DISABLED;
    }

    public static uint dante_domain_handler_start_discovery(dante_domain_handler* handler, uint* discoveryId)
    {
        lock (NativeObject.Sync)
        {
            DomainHandler found = NativeObject.Find<DomainHandler>(handler);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            if (found.State != ddh_state.DDH_STATE_DISABLED)
                return AUD_ERR_INVALIDSTATE;
            uint id = found.StartDiscovery();
            if (discoveryId != null)
                *discoveryId = id;
        }
        return AUD_SUCCESS;
    }

    public static uint dante_domain_handler_stop_discovery(dante_domain_handler* handler)
    {
        lock (NativeObject.Sync)
        {
            DomainHandler found = NativeObject.Find<DomainHandler>(handler);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            if (found.State != ddh_state.DDH_STATE_DISCOVERING)
                return AUD_ERR_INVALIDSTATE;
            found.StopDiscovery();
        }
        return AUD_SUCCESS;
    }

    /// <summary>
    /// Keeps the manager address; with no manager on the network nothing connects to it.
    /// </summary>
    public static uint dante_domain_handler_set_manual_ddm(dante_domain_handler* handler, sbyte* host, ushort port)
    {
        lock (NativeObject.Sync)
        {
            DomainHandler found = NativeObject.Find<DomainHandler>(handler);
            if (found == null || host == null)
                return AUD_ERR_INVALIDPARAMETER;
            found.ManualHost = new string(host);
            found.ManualPort = port;
        }
        return AUD_SUCCESS;
    }

    /// <summary>
    /// The manual manager address, if one was set; a handler that knows of no manager has none.
    /// </summary>
    public static uint dante_domain_handler_get_host(dante_domain_handler* handler, sbyte** host, ushort* port)
    {
        lock (NativeObject.Sync)
        {
            DomainHandler found = NativeObject.Find<DomainHandler>(handler);
            if (found == null || host == null || port == null)
                return AUD_ERR_INVALIDPARAMETER;
            if (found.ManualHost == null)
                return AUD_ERR_INVALIDSTATE;
            *host = found.Text(found.ManualHost);
            *port = found.ManualPort;
        }
        return AUD_SUCCESS;
    }

    /// <summary>
    /// Connecting needs an identified manager, which the stand-in's network never has.
    /// </summary>
    public static uint dante_domain_handler_connect(dante_domain_handler* handler, sbyte* username, sbyte* password)
    {
        lock (NativeObject.Sync)
        {
            DomainHandler found = NativeObject.Find<DomainHandler>(handler);
            if (found == null || username == null || password == null)
                return AUD_ERR_INVALIDPARAMETER;
            return found.State == ddh_state.DDH_STATE_IDENTIFIED ? AUD_SUCCESS : AUD_ERR_INVALIDSTATE;
        }
    }

    public static uint dante_domain_handler_disconnect(dante_domain_handler* handler)
    {
        lock (NativeObject.Sync)
        {
            DomainHandler found = NativeObject.Find<DomainHandler>(handler);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            if (found.State != ddh_state.DDH_STATE_CONNECTING && found.State != ddh_state.DDH_STATE_CONNECTED)
                return AUD_ERR_INVALIDSTATE;
            found.StopDiscovery();
        }
        return AUD_SUCCESS;
    }

    public static dante_domain_info dante_domain_handler_get_current_domain(dante_domain_handler* handler)
    {
        lock (NativeObject.Sync)
        {
            DomainHandler found = NativeObject.Find<DomainHandler>(handler);
            return found != null ? found.AdHocDomain() : default;
        }
    }

    public static uint dante_domain_handler_num_available_domains(dante_domain_handler* handler)
    {
        return 0;
    }

    public static dante_domain_info dante_domain_handler_available_domain_at_index(dante_domain_handler* handler, uint index)
    {
        return default;
    }

    /// <summary>
    /// Choosing a domain needs a connection to a manager.
    /// </summary>
    public static uint dante_domain_handler_set_current_domain_by_uuid(dante_domain_handler* handler, dante_domain_uuid uuid)
    {
        return NativeObject.Find<DomainHandler>(handler) != null ? AUD_ERR_INVALIDSTATE : AUD_ERR_INVALIDPARAMETER;
    }

    public static uint dante_domain_handler_set_current_domain_by_name(dante_domain_handler* handler, sbyte* name)
    {
        return NativeObject.Find<DomainHandler>(handler) != null && name != null ? AUD_ERR_INVALIDSTATE : AUD_ERR_INVALIDPARAMETER;
    }

    /// <summary>
    /// In the ad hoc domain every device may be written to.
    /// </summary>
    public static uint dante_domain_handler_has_write_permission(dante_domain_handler* handler, ushort permission, sbyte* deviceName)
    {
        return NativeObject.Find<DomainHandler>(handler) != null ? 1u : 0u;
    }

    public static uint ddh_changes_get_change_flags(ddh_changes* changes)
    {
        DomainChanges found = NativeObject.Find<DomainChanges>(changes);
        return found != null ? found.ChangeFlags : 0;
    }

    /// <summary>
    /// The stand-in's changes carry no error.
    /// </summary>
    public static uint ddh_changes_get_error_code(ddh_changes* changes)
    {
        return AUD_SUCCESS;
    }

    public static dante_domain_handler* ddh_changes_get_domain_handler(ddh_changes* changes)
    {
        DomainChanges found = NativeObject.Find<DomainChanges>(changes);
        return found != null && !found.Handler.IsReleased ? (dante_domain_handler*)found.Handler.Handle : null;
    }
}
