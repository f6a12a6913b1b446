// Stand-in for the native Dante library's conmon client: its config, and a client that serves
// itself. A client that auto-connects is connecting, then connected at a later runtime step, each
// told through its connection-state callback; disconnecting takes effect at once. A connected
// client takes requests (subscribing to a device's channel or globally to a channel, registering
// for messages, sending messages), each answered at the next runtime step. A subscription resolves
// while its device is on the network (rx status unicast) and has no connection while it is not;
// every change is told through the client's subscriptions-changed callback. A control message is
// delivered if its device is on the network. The stand-in's devices send no messages of their own;
// its server tells no version, and messages keep the size that the managed wrapper starts from.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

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

/// <summary>
/// A client's subscription to one channel type of a named device.
/// </summary>
internal sealed unsafe class ConMonSubscription : NativeObject
{
    // Rx status of a subscription, as the managed wrapper reads it.
    public const ushort Unicast = 17;
    public const ushort NoConnection = 258;

    public ConMonSubscription(ushort channelType, string deviceName)
    {
        ChannelType = channelType;
        DeviceName = deviceName;
        RxStatus = NoConnection;
    }

    public ushort ChannelType { get; }

    public string DeviceName { get; }

    public ushort RxStatus { get; set; }

    public NetworkDevice Device { get; set; }
}

internal sealed unsafe class ConMonClient : DapiObject
{
    /// <summary>
    /// The number of subscription slots a client has.
    /// </summary>
    public const ushort MaxSubscriptions = 64;

    private uint m_lastRequestId;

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

    public conmon_client_subscriptions_changed_fn SubscriptionsChanged { get; set; }

    public ConMonSubscription[] Subscriptions { get; } = new ConMonSubscription[MaxSubscriptions];

    public HashSet<ushort> GlobalSubscriptions { get; } = new HashSet<ushort>();

    public ConMonSubscription Find(ushort channelType, string deviceName)
    {
        foreach (ConMonSubscription subscription in Subscriptions)
        {
            if (subscription != null && subscription.ChannelType == channelType && subscription.DeviceName == deviceName)
                return subscription;
        }
        return null;
    }

    /// <summary>
    /// Takes a request: a connected client answers it with this result at the next runtime step.
    /// </summary>
    public uint Request(conmon_client_response_fn response, void** requestId, Func<uint> perform)
    {
        if (response == null || requestId == null)
            return DanteApi.AUD_ERR_INVALIDPARAMETER;
        if (State != conmon_client_state.CONMON_CLIENT_CONNECTED)
            return DanteApi.AUD_ERR_INVALIDSTATE;
        uint result = perform();
        void* id = (void*)new IntPtr(++m_lastRequestId);
        *requestId = id;
        Dapi.Runtime.Post(() =>
        {
            bool released;
            lock (Sync)
            {
                released = IsReleased;
            }
            if (!released)
                response((conmon_client*)Handle, id, result);
        });
        return DanteApi.AUD_SUCCESS;
    }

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
        if (State == conmon_client_state.CONMON_CLIENT_CONNECTED)
            ResolveSubscriptions();
    }

    /// <summary>
    /// Follows each subscription's device on and off the network, and tells the changes.
    /// </summary>
    private void ResolveSubscriptions()
    {
        var changed = new List<ConMonSubscription>();
        foreach (ConMonSubscription subscription in Subscriptions)
        {
            if (subscription == null)
                continue;
            NetworkDevice device = DanteNetwork.Find(subscription.DeviceName);
            ushort status = device != null ? ConMonSubscription.Unicast : ConMonSubscription.NoConnection;
            if (status != subscription.RxStatus || device != subscription.Device)
            {
                subscription.RxStatus = status;
                subscription.Device = device;
                changed.Add(subscription);
            }
        }
        if (changed.Count > 0)
            PostSubscriptionsChanged(changed);
    }

    public void PostSubscriptionsChanged(List<ConMonSubscription> changed)
    {
        Dapi.Runtime.Post(() =>
        {
            conmon_client_subscriptions_changed_fn callback;
            lock (Sync)
            {
                callback = !IsReleased ? SubscriptionsChanged : null;
            }
            if (callback == null)
                return;
            var handles = (conmon_client_subscription**)Marshal.AllocHGlobal(IntPtr.Size * changed.Count);
            try
            {
                for (int i = 0; i < changed.Count; ++i)
                    handles[i] = (conmon_client_subscription*)changed[i].Handle;
                callback((conmon_client*)Handle, (uint)changed.Count, handles);
            }
            finally
            {
                Marshal.FreeHGlobal(new IntPtr(handles));
            }
        });
    }

    public override void Release()
    {
        foreach (ConMonSubscription subscription in Subscriptions)
            subscription?.Release();
        base.Release();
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
    /// The stand-in answers each request at the next runtime step, so none is left pending.
    /// </summary>
    public static uint conmon_client_requests_pending(conmon_client* client)
    {
        return 0;
    }

    public static void conmon_client_set_subscriptions_changed_callback(conmon_client* client, conmon_client_subscriptions_changed_fn callback)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found != null)
                found.SubscriptionsChanged = callback;
        }
    }

    /// <summary>
    /// A request that is cancelled is still answered; the wrapper has dropped it by then.
    /// </summary>
    public static void conmon_client_request_cancel(conmon_client* client, void* requestId)
    {
    }

    public static ushort conmon_client_max_subscriptions(conmon_client* client)
    {
        return NativeObject.Find<ConMonClient>(client) != null ? ConMonClient.MaxSubscriptions : (ushort)0;
    }

    public static conmon_client_subscription* conmon_client_subscription_at_index(conmon_client* client, ushort index)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null || index >= ConMonClient.MaxSubscriptions || found.Subscriptions[index] == null)
                return null;
            return (conmon_client_subscription*)found.Subscriptions[index].Handle;
        }
    }

    public static conmon_client_subscription* conmon_client_get_subscription(conmon_client* client, ushort channelType, sbyte* deviceName)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            ConMonSubscription subscription = found != null && deviceName != null ? found.Find(channelType, new string(deviceName)) : null;
            return subscription != null ? (conmon_client_subscription*)subscription.Handle : null;
        }
    }

    /// <summary>
    /// Takes a free slot for the subscription; subscribing again to the same channel of the same
    /// device keeps the one subscription.
    /// </summary>
    public static uint conmon_client_subscribe(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType, sbyte* deviceName)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null || deviceName == null)
                return AUD_ERR_INVALIDPARAMETER;
            string name = new string(deviceName);
            return found.Request(response, requestId, () =>
            {
                if (found.Find(channelType, name) != null)
                    return AUD_SUCCESS;
                int slot = Array.IndexOf(found.Subscriptions, null);
                if (slot < 0)
                    return AUD_ERR_NOMEMORY;
                found.Subscriptions[slot] = new ConMonSubscription(channelType, name);
                return AUD_SUCCESS;
            });
        }
    }

    public static uint conmon_client_unsubscribe(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType, sbyte* deviceName)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null || deviceName == null)
                return AUD_ERR_INVALIDPARAMETER;
            string name = new string(deviceName);
            return found.Request(response, requestId, () =>
            {
                ConMonSubscription subscription = found.Find(channelType, name);
                if (subscription == null)
                    return AUD_ERR_NOTFOUND;
                found.Subscriptions[Array.IndexOf(found.Subscriptions, subscription)] = null;
                subscription.Release();
                return AUD_SUCCESS;
            });
        }
    }

    public static uint conmon_client_subscribe_global(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            return found.Request(response, requestId, () =>
            {
                found.GlobalSubscriptions.Add(channelType);
                return AUD_SUCCESS;
            });
        }
    }

    public static uint conmon_client_unsubscribe_global(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            return found.Request(response, requestId, () => found.GlobalSubscriptions.Remove(channelType) ? AUD_SUCCESS : AUD_ERR_NOTFOUND);
        }
    }

    public static uint conmon_client_is_subscribed_global(conmon_client* client, ushort channelType)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            return found != null && found.GlobalSubscriptions.Contains(channelType) ? 1u : 0u;
        }
    }

    public static uint conmon_client_register_control_messages(conmon_client* client, conmon_client_response_fn response, void** requestId, uint enabled)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            return found.Request(response, requestId, () => AUD_SUCCESS);
        }
    }

    public static uint conmon_client_register_monitoring_messages(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType, ushort channelDirection, uint enabled)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            return found.Request(response, requestId, () => AUD_SUCCESS);
        }
    }

    /// <summary>
    /// A control message reaches its device if the device is on the network.
    /// </summary>
    public static uint conmon_client_send_control_message(conmon_client* client, conmon_client_response_fn response, void** requestId, sbyte* deviceName, conmon_vendor_id_t* vendorId, byte* body, ushort bodySize, uint timeoutUs)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null || deviceName == null || vendorId == null || (body == null && bodySize != 0))
                return AUD_ERR_INVALIDPARAMETER;
            string name = new string(deviceName);
            return found.Request(response, requestId, () => DanteNetwork.Find(name) != null ? AUD_SUCCESS : AUD_ERR_NOTFOUND);
        }
    }

    public static uint conmon_client_send_monitoring_message(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType, conmon_vendor_id_t* vendorId, byte* body, ushort bodySize)
    {
        lock (NativeObject.Sync)
        {
            ConMonClient found = NativeObject.Find<ConMonClient>(client);
            if (found == null || vendorId == null || (body == null && bodySize != 0))
                return AUD_ERR_INVALIDPARAMETER;
            return found.Request(response, requestId, () => AUD_SUCCESS);
        }
    }

    public static ushort conmon_client_subscription_get_channel_type(conmon_client_subscription* subscription)
    {
        ConMonSubscription found = NativeObject.Find<ConMonSubscription>(subscription);
        return found != null ? found.ChannelType : (ushort)65535;
    }

    public static sbyte* conmon_client_subscription_get_device_name(conmon_client_subscription* subscription)
    {
        lock (NativeObject.Sync)
        {
            ConMonSubscription found = NativeObject.Find<ConMonSubscription>(subscription);
            return found != null ? found.Text(found.DeviceName) : null;
        }
    }

    public static ushort conmon_client_subscription_get_rxstatus(conmon_client_subscription* subscription)
    {
        ConMonSubscription found = NativeObject.Find<ConMonSubscription>(subscription);
        return found != null ? found.RxStatus : (ushort)0;
    }

    /// <summary>
    /// The instance id of the device a subscription resolved to; none while it is unresolved.
    /// </summary>
    public static dante_instance_id* conmon_client_subscription_get_instance_id(conmon_client_subscription* subscription)
    {
        lock (NativeObject.Sync)
        {
            ConMonSubscription found = NativeObject.Find<ConMonSubscription>(subscription);
            return found?.Device != null ? found.Keep(found.Device.InstanceId) : null;
        }
    }

    /// <summary>
    /// A client is no Dante device of the stand-in's network, so it has no instance id.
    /// </summary>
    public static dante_instance_id* conmon_client_get_instance_id(conmon_client* client)
    {
        return null;
    }

    /// <summary>
    /// The stand-in's devices have no addresses.
    /// </summary>
    public static conmon_endpoint_addresses_t* conmon_client_subscription_get_addresses(conmon_client_subscription* subscription)
    {
        return null;
    }
}
