// Stand-in for the native Dante library's domain handler (ddh): one per context, disabled until
// discovery starts. The stand-in's network has no domain manager, so a discovering handler stays
// discovering and knows no domains. Each change of state is told through the handler's event
// callback, with a change set that lives for the length of the call.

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
