// Stand-in for the native Dante library's routing (dr_devices, dr_device): a device opened by name
// is resolving until a device of that name is on the stand-in's network (DanteNetwork); then it moves
// on one state per runtime step, resolved, querying, active, and back to resolving when the device
// leaves. Each move is told, before the next, through the device-changed callback, with the change
// flags that the managed wrapper reads (bit n for its DeviceChangeFlag n). An active device lists
// the channels of its network device (DanteNetwork), under handles that hold until the step after
// it leaves the active state (the state change is told first, then the channels dropped); a channel marked stale is read again (told as a channels change) at the next step.
// A device renamed through its handle (dr_device_close_rename) takes the new name on the network and
// the handle closes. A channel's name, and a transmit channel's labels, are held on the network
// device; changing them is told as a TX labels change (transmit) or an RX channels change (receive).
// The stand-in's devices have no flows, subscriptions, formats or latencies, and it takes no other
// routing requests.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

internal sealed class RoutingDevices : DapiObject
{
    public RoutingDevices(Dapi dapi)
        : base(dapi)
    {
    }

    public uint RequestLimit { get; set; }

    public dr_device_changed_fn DeviceChanged { get; set; }

    public List<RoutingDevice> Open { get; } = new List<RoutingDevice>();

    public override void Release()
    {
        foreach (RoutingDevice device in Open.ToArray())
            device.Release();
        base.Release();
    }
}

internal sealed class DeviceOpenConfig : NativeObject
{
    public DeviceOpenConfig(string name)
    {
        Name = name;
    }

    public string Name { get; }

    /// <summary>
    /// The primary and secondary network interfaces to open the device on, by name.
    /// </summary>
    public string[] InterfaceNames { get; } = new string[2];
}

internal sealed unsafe class RoutingDevice : DapiObject
{
    // Change flags: bit n is the managed wrapper's DeviceChangeFlag n.
    private const uint ChangeTxChannels = 1u << 0;
    private const uint ChangeRxChannels = 1u << 1;
    private const uint ChangeTxLabels = 1u << 2;
    private const uint ChangeProperties = 1u << 5;
    private const uint ChangeName = 1u << 7;
    private const uint ChangeState = 1u << 8;
    private const uint ChangeStale = 1u << 9;
    private const uint ChangeStatus = 1u << 10;
    private const uint ChangeAddresses = 1u << 11;

    /// <summary>
    /// One bit per dr_device_component_t: all stale until the device has been queried.
    /// </summary>
    private const uint AllComponents = (1u << 6) - 1;

    private int m_changesPending;

    public RoutingDevice(RoutingDevices devices, DeviceOpenConfig config)
        : base(devices.Dapi)
    {
        Devices = devices;
        Name = config.Name;
        foreach (string interfaceName in config.InterfaceNames)
        {
            if (interfaceName != null)
                ++InterfaceCount;
        }
        State = dr_device_state_t.DR_DEVICE_STATE_RESOLVING;
        StaleComponents = AllComponents;
        devices.Open.Add(this);
        PostChanged(ChangeState);
    }

    public RoutingDevices Devices { get; }

    public string Name { get; }

    public ushort InterfaceCount { get; }

    public dr_device_state_t State { get; private set; }

    public uint StaleComponents { get; set; }

    /// <summary>
    /// The device's channels while it is active; null otherwise.
    /// </summary>
    public RoutingChannels TxChannels { get; private set; }

    public RoutingChannels RxChannels { get; private set; }

    public bool IsResolved => State >= dr_device_state_t.DR_DEVICE_STATE_RESOLVED;

    public sbyte* NameText => Text(Name);

    /// <summary>
    /// The name the device answers to on the network, empty while it is not resolved.
    /// </summary>
    public sbyte* ResolvedNameText => Text(IsResolved ? Name : string.Empty);

    /// <summary>
    /// Moves on once every change so far has been told.
    /// </summary>
    public override void Step()
    {
        if (m_changesPending > 0)
            return;
        bool onNetwork = DanteNetwork.Find(Name) != null;
        if (!onNetwork)
        {
            if (State != dr_device_state_t.DR_DEVICE_STATE_RESOLVING)
            {
                StaleComponents = AllComponents;
                Move(dr_device_state_t.DR_DEVICE_STATE_RESOLVING, ChangeAddresses);
            }
            else
            {
                uint channelChanges = DropChannels();
                if (channelChanges != 0)
                    PostChanged(channelChanges);
            }
            return;
        }

        switch (State)
        {
            case dr_device_state_t.DR_DEVICE_STATE_RESOLVING:
                Move(dr_device_state_t.DR_DEVICE_STATE_RESOLVED, ChangeAddresses);
                break;
            case dr_device_state_t.DR_DEVICE_STATE_RESOLVED:
                Move(dr_device_state_t.DR_DEVICE_STATE_QUERYING, 0);
                break;
            case dr_device_state_t.DR_DEVICE_STATE_QUERYING:
                StaleComponents = 0;
                DropChannels();
                NetworkDevice networkDevice = DanteNetwork.Find(Name);
                TxChannels = new RoutingChannels(this, networkDevice.TxChannels, ChangeTxLabels);
                RxChannels = new RoutingChannels(this, networkDevice.RxChannels, ChangeRxChannels);
                Move(dr_device_state_t.DR_DEVICE_STATE_ACTIVE, ChangeProperties | ChangeName | ChangeStatus | ChangeTxChannels | ChangeRxChannels);
                break;
            case dr_device_state_t.DR_DEVICE_STATE_ACTIVE:
                uint staleChannels = (TxChannels.ReadStale() ? ChangeTxChannels : 0) | (RxChannels.ReadStale() ? ChangeRxChannels : 0);
                if (staleChannels != 0)
                    PostChanged(staleChannels);
                break;
        }
    }

    /// <summary>
    /// Releases the channels' handles; the change flags that tell it.
    /// </summary>
    private uint DropChannels()
    {
        if (TxChannels == null)
            return 0;
        TxChannels.Release();
        RxChannels.Release();
        TxChannels = null;
        RxChannels = null;
        return ChangeTxChannels | ChangeRxChannels;
    }

    public void MarkStale(dr_device_component_t component)
    {
        StaleComponents |= 1u << (int)component;
        PostChanged(ChangeStale);
    }

    private void Move(dr_device_state_t state, uint otherChanges)
    {
        State = state;
        PostChanged(ChangeState | otherChanges);
    }

    public void PostChanged(uint changeFlags)
    {
        ++m_changesPending;
        Dapi.Runtime.Post(() =>
        {
            dr_device_changed_fn callback;
            lock (Sync)
            {
                --m_changesPending;
                callback = !IsReleased ? Devices.DeviceChanged : null;
            }
            callback?.Invoke((dr_device*)Handle, changeFlags);
        });
    }

    public override void Release()
    {
        DropChannels();
        Devices.Open.Remove(this);
        base.Release();
    }
}

/// <summary>
/// A channel of an active routing device: its id (from 1), the network device's channel it lists
/// (names and labels) and whether it is stale.
/// </summary>
internal sealed unsafe class RoutingChannel : NativeObject
{
    public RoutingChannel(RoutingChannels channels, ushort id, NetworkChannel networkChannel)
    {
        Channels = channels;
        Id = id;
        NetworkChannel = networkChannel;
    }

    public RoutingChannels Channels { get; }

    public RoutingDevice Device => Channels.Device;

    public ushort Id { get; }

    public NetworkChannel NetworkChannel { get; }

    public bool IsStale { get; set; }

    public sbyte* NameText => Text(NetworkChannel.Name);
}

/// <summary>
/// The channels of one direction of an active routing device, with the table of their handles that
/// the library hands out.
/// </summary>
internal sealed unsafe class RoutingChannels
{
    public RoutingChannels(RoutingDevice device, List<NetworkChannel> networkChannels, uint nameChangeFlags)
    {
        Device = device;
        NameChangeFlags = nameChangeFlags;
        Channels = networkChannels.Select((networkChannel, index) => new RoutingChannel(this, (ushort)(index + 1), networkChannel)).ToArray();
        Table = (void**)Marshal.AllocHGlobal(IntPtr.Size * Math.Max(1, Channels.Length));
        for (int i = 0; i < Channels.Length; ++i)
            Table[i] = Channels[i].Handle.ToPointer();
    }

    public RoutingDevice Device { get; }

    /// <summary>
    /// The change flags that tell a change of a channel's name or labels.
    /// </summary>
    public uint NameChangeFlags { get; }

    public RoutingChannel[] Channels { get; }

    public void** Table { get; }

    /// <summary>
    /// Success when the text names or labels none of the channels, else the error that tells
    /// which it does.
    /// </summary>
    public uint CheckUnused(RoutingChannel channel, string text)
    {
        foreach (RoutingChannel other in Channels)
        {
            if (other.NetworkChannel.Name == text)
                return other == channel ? DanteApi.AUD_DR_ERR_OWN_CANONICAL_NAME : DanteApi.AUD_DR_ERR_OTHER_CANONICAL_NAME;
            if (other.NetworkChannel.Labels.Contains(text))
                return DanteApi.AUD_DR_ERR_LABEL_EXISTS;
        }
        return DanteApi.AUD_SUCCESS;
    }

    /// <summary>
    /// Reads the stale channels again; true if there were any.
    /// </summary>
    public bool ReadStale()
    {
        RoutingChannel[] stale = Channels.Where(channel => channel.IsStale).ToArray();
        foreach (RoutingChannel channel in stale)
            channel.IsStale = false;
        return stale.Length > 0;
    }

    public void Release()
    {
        foreach (RoutingChannel channel in Channels)
            channel.Release();
        Marshal.FreeHGlobal(new IntPtr(Table));
    }
}

public static unsafe partial class DanteApi
{
    public static uint dr_devices_new_dapi(dapi* api, dr_devices** devices)
    {
        lock (NativeObject.Sync)
        {
            Dapi found = NativeObject.Find<Dapi>(api);
            if (found == null || devices == null)
                return AUD_ERR_INVALIDPARAMETER;
            *devices = (dr_devices*)new RoutingDevices(found).Handle;
        }
        return AUD_SUCCESS;
    }

    public static void dr_devices_set_device_changed_callback(dr_devices* devices, dr_device_changed_fn callback)
    {
        lock (NativeObject.Sync)
        {
            RoutingDevices found = NativeObject.Find<RoutingDevices>(devices);
            if (found != null)
                found.DeviceChanged = callback;
        }
    }

    public static uint dr_devices_delete(dr_devices* devices)
    {
        lock (NativeObject.Sync)
        {
            RoutingDevices found = NativeObject.Find<RoutingDevices>(devices);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            found.Release();
        }
        return AUD_SUCCESS;
    }

    public static uint dr_devices_set_request_limit(dr_devices* devices, uint limit)
    {
        lock (NativeObject.Sync)
        {
            RoutingDevices found = NativeObject.Find<RoutingDevices>(devices);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            found.RequestLimit = limit;
        }
        return AUD_SUCCESS;
    }

    public static uint dr_devices_get_request_limit(dr_devices* devices)
    {
        RoutingDevices found = NativeObject.Find<RoutingDevices>(devices);
        return found != null ? found.RequestLimit : 0;
    }

    /// <summary>
    /// The stand-in takes no routing requests, so none is ever pending.
    /// </summary>
    public static uint dr_devices_num_requests_pending(dr_devices* devices)
    {
        return 0;
    }

    public static dr_device_open* dr_device_open_config_new(sbyte* name)
    {
        if (name == null)
            return null;
        lock (NativeObject.Sync)
        {
            return (dr_device_open*)new DeviceOpenConfig(new string(name)).Handle;
        }
    }

    public static void dr_device_open_config_enable_interface_by_name(dr_device_open* config, uint index, char* interfaceName)
    {
        lock (NativeObject.Sync)
        {
            DeviceOpenConfig found = NativeObject.Find<DeviceOpenConfig>(config);
            if (found != null && index < found.InterfaceNames.Length && interfaceName != null)
                found.InterfaceNames[index] = new string(interfaceName);
        }
    }

    public static void dr_device_open_config_free(dr_device_open* config)
    {
        lock (NativeObject.Sync)
        {
            NativeObject.Find<DeviceOpenConfig>(config)?.Release();
        }
    }

    public static uint dr_device_open_with_config(dr_devices* devices, dr_device_open* config, dr_device** device)
    {
        lock (NativeObject.Sync)
        {
            RoutingDevices foundDevices = NativeObject.Find<RoutingDevices>(devices);
            DeviceOpenConfig foundConfig = NativeObject.Find<DeviceOpenConfig>(config);
            if (foundDevices == null || foundConfig == null || string.IsNullOrEmpty(foundConfig.Name) || device == null)
                return AUD_ERR_INVALIDPARAMETER;
            *device = (dr_device*)new RoutingDevice(foundDevices, foundConfig).Handle;
        }
        return AUD_SUCCESS;
    }

    public static void dr_device_close(dr_device* device)
    {
        lock (NativeObject.Sync)
        {
            NativeObject.Find<RoutingDevice>(device)?.Release();
        }
    }

    public static dr_device_state_t dr_device_get_state(dr_device* device)
    {
        RoutingDevice found = NativeObject.Find<RoutingDevice>(device);
        return found != null ? found.State : dr_device_state_t.DR_DEVICE_STATE_ERROR;
    }

    public static sbyte* dr_device_get_name(dr_device* device)
    {
        lock (NativeObject.Sync)
        {
            return NativeObject.Find<RoutingDevice>(device) is RoutingDevice found ? found.NameText : null;
        }
    }

    public static sbyte* dr_device_get_connect_name(dr_device* device)
    {
        return dr_device_get_name(device);
    }

    public static sbyte* dr_device_get_actual_name(dr_device* device)
    {
        lock (NativeObject.Sync)
        {
            return NativeObject.Find<RoutingDevice>(device) is RoutingDevice found ? found.ResolvedNameText : null;
        }
    }

    public static sbyte* dr_device_get_advertised_name(dr_device* device)
    {
        return dr_device_get_actual_name(device);
    }

    public static uint dr_device_get_status_flags(dr_device* device, uint* flags)
    {
        if (NativeObject.Find<RoutingDevice>(device) == null || flags == null)
            return AUD_ERR_INVALIDPARAMETER;
        *flags = 0;
        return AUD_SUCCESS;
    }

    public static uint dr_device_is_component_stale(dr_device* device, dr_device_component_t component)
    {
        RoutingDevice found = NativeObject.Find<RoutingDevice>(device);
        return found != null && (found.StaleComponents & (1u << (int)component)) != 0 ? 1u : 0u;
    }

    public static void dr_device_mark_component_stale(dr_device* device, dr_device_component_t component)
    {
        lock (NativeObject.Sync)
        {
            NativeObject.Find<RoutingDevice>(device)?.MarkStale(component);
        }
    }

    public static ushort dr_device_num_interfaces(dr_device* device)
    {
        RoutingDevice found = NativeObject.Find<RoutingDevice>(device);
        return found != null ? found.InterfaceCount : (ushort)0;
    }

    /// <summary>
    /// The stand-in takes no routing requests, so none is ever active.
    /// </summary>
    public static uint dr_device_is_request_active(dr_device* device, void* requestId)
    {
        return 0;
    }

    public static ushort dr_device_num_txchannels(dr_device* device)
    {
        lock (NativeObject.Sync)
        {
            return (ushort)(NativeObject.Find<RoutingDevice>(device)?.TxChannels?.Channels.Length ?? 0);
        }
    }

    public static ushort dr_device_num_rxchannels(dr_device* device)
    {
        lock (NativeObject.Sync)
        {
            return (ushort)(NativeObject.Find<RoutingDevice>(device)?.RxChannels?.Channels.Length ?? 0);
        }
    }

    public static uint dr_device_get_txchannels(dr_device* device, ushort* count, dr_txchannel*** channels)
    {
        return GetChannels(device, found => found.TxChannels, count, (void***)channels);
    }

    public static uint dr_device_get_rxchannels(dr_device* device, ushort* count, dr_rxchannel*** channels)
    {
        return GetChannels(device, found => found.RxChannels, count, (void***)channels);
    }

    /// <summary>
    /// The channels of an active device; an error while the device is not active.
    /// </summary>
    private static uint GetChannels(dr_device* device, Func<RoutingDevice, RoutingChannels> direction, ushort* count, void*** channels)
    {
        lock (NativeObject.Sync)
        {
            RoutingDevice found = NativeObject.Find<RoutingDevice>(device);
            if (found == null || count == null || channels == null)
                return AUD_ERR_INVALIDPARAMETER;
            RoutingChannels listed = direction(found);
            if (listed == null)
                return AUD_ERR_INVALIDSTATE;
            *count = (ushort)listed.Channels.Length;
            *channels = listed.Table;
        }
        return AUD_SUCCESS;
    }

    /// <summary>
    /// Renames the device on the network and closes the handle.
    /// </summary>
    public static uint dr_device_close_rename(dr_device* device, sbyte* newName)
    {
        lock (NativeObject.Sync)
        {
            RoutingDevice found = NativeObject.Find<RoutingDevice>(device);
            if (found == null || newName == null || new string(newName).Length == 0)
                return AUD_ERR_INVALIDPARAMETER;
            NetworkDevice networkDevice = found.IsResolved ? DanteNetwork.Find(found.Name) : null;
            string name = new string(newName);
            uint result = AUD_SUCCESS;
            if (networkDevice == null)
                result = AUD_ERR_INVALIDSTATE;
            else if (DanteNetwork.Find(name) != null && DanteNetwork.Find(name) != networkDevice)
                result = AUD_ERR_INVALIDPARAMETER;
            else
                DanteNetwork.Rename(networkDevice, name);
            found.Release();
            return result;
        }
    }

    private static RoutingChannel FindChannel(void* channel)
    {
        return NativeObject.Find<RoutingChannel>(channel);
    }

    public static sbyte* dr_txchannel_get_name(dr_txchannel* channel)
    {
        lock (NativeObject.Sync)
        {
            return FindChannel(channel) is RoutingChannel found ? found.NameText : null;
        }
    }

    public static sbyte* dr_txchannel_get_default_name(dr_txchannel* channel)
    {
        lock (NativeObject.Sync)
        {
            return FindChannel(channel) is RoutingChannel found ? found.Text(found.NetworkChannel.DefaultName) : null;
        }
    }

    public static dr_device* dr_txchannel_get_device(dr_txchannel* channel)
    {
        return (dr_device*)(FindChannel(channel)?.Device.Handle ?? IntPtr.Zero);
    }

    public static ushort dr_txchannel_get_id(dr_txchannel* channel)
    {
        return FindChannel(channel)?.Id ?? 0;
    }

    public static uint dr_txchannel_is_stale(dr_txchannel* channel)
    {
        return FindChannel(channel)?.IsStale == true ? 1u : 0u;
    }

    public static void dr_txchannel_mark_stale(dr_txchannel* channel)
    {
        lock (NativeObject.Sync)
        {
            if (FindChannel(channel) is RoutingChannel found)
                found.IsStale = true;
        }
    }

    /// <summary>
    /// Every channel of a device on the stand-in's network is enabled and not muted.
    /// </summary>
    public static uint dr_txchannel_is_enabled(dr_txchannel* channel)
    {
        return FindChannel(channel) != null ? 1u : 0u;
    }

    public static uint dr_txchannel_is_muted(dr_txchannel* channel) { return 0; }

    public static dante_formats* dr_txchannel_get_formats(dr_txchannel* channel) { return null; }

    public static sbyte* dr_rxchannel_get_name(dr_rxchannel* channel)
    {
        return dr_txchannel_get_name((dr_txchannel*)channel);
    }

    public static dr_device* dr_rxchannel_get_device(dr_rxchannel* channel)
    {
        return dr_txchannel_get_device((dr_txchannel*)channel);
    }

    public static ushort dr_rxchannel_get_id(dr_rxchannel* channel)
    {
        return dr_txchannel_get_id((dr_txchannel*)channel);
    }

    public static uint dr_rxchannel_is_stale(dr_rxchannel* channel)
    {
        return dr_txchannel_is_stale((dr_txchannel*)channel);
    }

    public static void dr_rxchannel_mark_stale(dr_rxchannel* channel)
    {
        dr_txchannel_mark_stale((dr_txchannel*)channel);
    }

    public static uint dr_rxchannel_is_muted(dr_rxchannel* channel) { return 0; }

    public static dante_formats* dr_rxchannel_get_formats(dr_rxchannel* channel) { return null; }

    // A receive channel of the stand-in's network subscribes to the transmit channel a test gives it
    // (DanteNetwork.Subscribe), named "channel@device"; the devices have no flows, so no channel is in one.

    public static sbyte* dr_rxchannel_get_subscription(dr_rxchannel* channel)
    {
        lock (NativeObject.Sync)
        {
            return FindChannel(channel) is RoutingChannel found && found.NetworkChannel.SubscriptionDevice != null
                ? found.Text(found.NetworkChannel.SubscriptionChannel + "@" + found.NetworkChannel.SubscriptionDevice) : null;
        }
    }

    public static sbyte* dr_rxchannel_get_subscription_device(dr_rxchannel* channel)
    {
        lock (NativeObject.Sync)
        {
            return FindChannel(channel) is RoutingChannel found && found.NetworkChannel.SubscriptionDevice != null
                ? found.Text(found.NetworkChannel.SubscriptionDevice) : null;
        }
    }

    public static sbyte* dr_rxchannel_get_subscription_channel(dr_rxchannel* channel)
    {
        lock (NativeObject.Sync)
        {
            return FindChannel(channel) is RoutingChannel found && found.NetworkChannel.SubscriptionChannel != null
                ? found.Text(found.NetworkChannel.SubscriptionChannel) : null;
        }
    }

    public static uint dr_device_rxflow_with_channel(dr_device* device, dr_rxchannel* channel, dr_handle** flow)
    {
        *flow = null;
        return AUD_ERR_NOTFOUND;
    }

    public static uint dr_rxchannel_get_subscription_latency_us(dr_rxchannel* channel) { return 0; }

    // Setting subscriptions (this build's own calls, which SolteRen's Module1 forwards here): each entry of a
    // batch names a receive channel of the device by id and the transmit channel and device it is to take
    // ("" for none, which clears it), as DanteNetwork.Subscribe sets them; a channel's RENSAVIA67 subscription
    // needs a flow, which the stand-in's devices do not have.

    public static uint dr_device_set_subscriptions(dr_device* device, ushort count, dr_batch_subscription* subscriptions)
    {
        lock (NativeObject.Sync)
        {
            RoutingChannels rxChannels = NativeObject.Find<RoutingDevice>(device)?.RxChannels;
            if (rxChannels == null || subscriptions == null)
                return AUD_ERR_INVALIDPARAMETER;
            var channels = new RoutingChannel[count];
            for (int i = 0; i < count; ++i)
            {
                ushort id = subscriptions[i].rxchannel;
                if ((channels[i] = rxChannels.Channels.FirstOrDefault(channel => channel.Id == id)) == null)
                    return AUD_ERR_NOTFOUND;
            }
            for (int i = 0; i < count; ++i)
            {
                string txDevice = new string(subscriptions[i].device);
                channels[i].NetworkChannel.SubscriptionDevice = txDevice.Length == 0 ? null : txDevice;
                channels[i].NetworkChannel.SubscriptionChannel = txDevice.Length == 0 ? null : new string(subscriptions[i].channel);
            }
            return AUD_SUCCESS;
        }
    }

    public static uint dr_rxchannel_set_rensavia67_subscription(dr_rxchannel* channel, sbyte* sdpGuid, ushort slot)
    {
        lock (NativeObject.Sync)
        {
            return FindChannel(channel) == null ? AUD_ERR_INVALIDPARAMETER : AUD_ERR_NOTFOUND;
        }
    }


    /// <summary>
    /// RX_STATUS_NONE: no subscription.
    /// </summary>
    public static byte dr_rxchannel_get_status(dr_rxchannel* channel) { return 0; }

    // This build's own calls for channel names and labels (SolteRen's Module1 forwards them here):
    // a transmit channel's labels are read by count and index, as a browsed channel's are; setting
    // a label makes it the channel's only label; a null name gives the channel its default name. A
    // name or label may not name or label another channel of the same direction (the routing
    // errors 336 to 338 tell which); each change is told with its channels' change flags.

    internal const uint AUD_DR_ERR_OWN_CANONICAL_NAME = 336;
    internal const uint AUD_DR_ERR_OTHER_CANONICAL_NAME = 337;
    internal const uint AUD_DR_ERR_LABEL_EXISTS = 338;
    internal const uint AUD_DR_ERR_LABEL_DOESNT_EXIST = 339;

    public static uint dr_txchannel_get_num_labels(dr_txchannel* channel)
    {
        lock (NativeObject.Sync)
        {
            return (uint)(FindChannel(channel)?.NetworkChannel.Labels.Count ?? 0);
        }
    }

    public static sbyte* dr_txchannel_get_label_at_index(dr_txchannel* channel, uint index)
    {
        lock (NativeObject.Sync)
        {
            RoutingChannel found = FindChannel(channel);
            return found != null && index < found.NetworkChannel.Labels.Count ? found.Text(found.NetworkChannel.Labels[(int)index]) : null;
        }
    }

    public static uint dr_txchannel_set_label(dr_txchannel* channel, sbyte* label)
    {
        return ChangeChannel(channel, label, (found, text) =>
        {
            uint result = found.Channels.CheckUnused(found, text);
            if (result == AUD_SUCCESS)
            {
                found.NetworkChannel.Labels.Clear();
                found.NetworkChannel.Labels.Add(text);
            }
            return result;
        });
    }

    public static uint dr_txchannel_remove_labels(dr_txchannel* channel)
    {
        return ChangeChannel(channel, null, (found, text) =>
        {
            if (found.NetworkChannel.Labels.Count == 0)
                return AUD_DR_ERR_LABEL_DOESNT_EXIST;
            found.NetworkChannel.Labels.Clear();
            return AUD_SUCCESS;
        });
    }

    public static uint dr_txchannel_set_name(dr_txchannel* channel, sbyte* name)
    {
        return ChangeChannel(channel, name, (found, text) =>
        {
            text = text ?? found.NetworkChannel.DefaultName;
            if (text == found.NetworkChannel.Name)
                return AUD_SUCCESS;
            uint result = found.Channels.CheckUnused(found, text);
            if (result == AUD_SUCCESS)
                found.NetworkChannel.Name = text;
            return result;
        });
    }

    public static uint dr_rxchannel_set_name(dr_rxchannel* channel, sbyte* name)
    {
        return dr_txchannel_set_name((dr_txchannel*)channel, name);
    }

    /// <summary>
    /// Makes the change to the channel, with the text (null for none; an empty text is refused),
    /// and tells it to the device's owner when it succeeds.
    /// </summary>
    private static uint ChangeChannel(void* channel, sbyte* text, Func<RoutingChannel, string, uint> change)
    {
        lock (NativeObject.Sync)
        {
            RoutingChannel found = FindChannel(channel);
            string changed = text != null ? new string(text) : null;
            if (found == null || changed?.Length == 0)
                return AUD_ERR_INVALIDPARAMETER;
            uint result = change(found, changed);
            if (result == AUD_SUCCESS)
                found.Device.PostChanged(found.Channels.NameChangeFlags);
            return result;
        }
    }

    // What a device of the stand-in's network does not have: latencies.

    public static uint dr_device_get_rx_latency_us(dr_device* device) { return 0; }

    public static uint dr_device_get_rx_latency_min_us(dr_device* device) { return 0; }

    public static uint dr_device_get_rx_latency_max_us(dr_device* device) { return 0; }

    public static uint dr_device_get_rx_latency_network_us(dr_device* device) { return 0; }

    public static ushort dr_device_get_rx_fpp(dr_device* device) { return 0; }

    public static ushort dr_device_get_rx_fpp_min(dr_device* device) { return 0; }

    public static uint dr_device_get_tx_latency_us(dr_device* device) { return 0; }

    public static uint dr_device_get_tx_latency_min_us(dr_device* device) { return 0; }

    public static ushort dr_device_get_tx_fpp(dr_device* device) { return 0; }
}
