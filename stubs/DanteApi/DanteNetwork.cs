// Stand-in for the Dante device network that the native library browses and opens devices on. It
// holds no devices until a test adds one; the stand-in library reports the devices added and removed
// here to every started browse (a renamed device as removed and added again) and resolves the
// routing devices opened under their names. The machine's network interfaces, which the ConMon
// manager offers, are added here too.

using System;
using System.Collections.Generic;

/// <summary>
/// The device network of the stand-in library: empty until a device is added.
/// </summary>
public static class DanteNetwork
{
    internal static readonly List<NetworkDevice> Devices = new List<NetworkDevice>();

    /// <summary>
    /// Puts a Dante device of this name on the network. Started browses report it at their next
    /// runtime step, and routing devices opened under its name resolve to it.
    /// </summary>
    public static void AddDevice(string name)
    {
        AddDevice(name, 0, 0);
    }

    /// <summary>
    /// Puts a Dante device of this name with so many transmit and receive channels on the network;
    /// its channels are named by number from "01", as a device names them by default.
    /// </summary>
    public static void AddDevice(string name, int txChannelCount, int rxChannelCount)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentException("A device needs a name.", nameof(name));
        lock (NativeObject.Sync)
        {
            if (Find(name) != null)
                throw new InvalidOperationException("A device named " + name + " is already on the network.");
            var device = new NetworkDevice(name);
            for (int i = 1; i <= txChannelCount; ++i)
                device.TxChannels.Add(new NetworkChannel(i.ToString("00")));
            for (int i = 1; i <= rxChannelCount; ++i)
                device.RxChannels.Add(new NetworkChannel(i.ToString("00")));
            Devices.Add(device);
            foreach (Browse browse in Browse.All)
                browse.Announce(device);
        }
    }

    /// <summary>
    /// Subscribes the receive channel (by name) of a device on the network to a transmit device and channel, as a
    /// controller would; a null device clears the subscription. False when there is no such receive channel.
    /// </summary>
    public static bool Subscribe(string rxDeviceName, string rxChannelName, string txDeviceName, string txChannelName)
    {
        lock (NativeObject.Sync)
        {
            NetworkChannel channel = Find(rxDeviceName)?.RxChannels.Find(rx => rx.Name == rxChannelName);
            if (channel == null)
                return false;
            channel.SubscriptionDevice = txDeviceName;
            channel.SubscriptionChannel = txDeviceName == null ? null : txChannelName;
            return true;
        }
    }

    /// <summary>
    /// Takes the device of this name off the network; false when there is none.
    /// </summary>
    public static bool RemoveDevice(string name)
    {
        lock (NativeObject.Sync)
        {
            NetworkDevice device = Find(name);
            if (device == null)
                return false;
            Devices.Remove(device);
            foreach (Browse browse in Browse.All)
                browse.Withdraw(device);
            return true;
        }
    }

    internal static readonly List<KeyValuePair<string, byte[]>> Interfaces = new List<KeyValuePair<string, byte[]>>();

    /// <summary>
    /// Puts a network interface of this name and MAC address (six bytes) on the machine, for the
    /// ConMon manager to offer.
    /// </summary>
    public static void AddInterface(string name, byte[] macAddress)
    {
        if (string.IsNullOrEmpty(name) || macAddress == null || macAddress.Length != 6)
            throw new ArgumentException("An interface needs a name and a six-byte MAC address.");
        lock (NativeObject.Sync)
        {
            Interfaces.Add(new KeyValuePair<string, byte[]>(name, (byte[])macAddress.Clone()));
        }
    }

    /// <summary>
    /// Takes the interface of this name off the machine; false when there is none.
    /// </summary>
    public static bool RemoveInterface(string name)
    {
        lock (NativeObject.Sync)
        {
            return Interfaces.RemoveAll(networkInterface => networkInterface.Key == name) > 0;
        }
    }

    /// <summary>
    /// Gives the device its new name: browses report it removed under the old name and added under
    /// the new one.
    /// </summary>
    internal static void Rename(NetworkDevice device, string newName)
    {
        foreach (Browse browse in Browse.All)
            browse.Withdraw(device);
        device.Name = newName;
        foreach (Browse browse in Browse.All)
            browse.Announce(device);
    }

    internal static NetworkDevice Find(string name)
    {
        return Devices.Find(device => string.Equals(device.Name, name, StringComparison.Ordinal));
    }
}

/// <summary>
/// A device on the network: its names, its channels, its Dante instance id (a fresh device id,
/// process 0) and the kinds of browse that find it (routing and conmon).
/// </summary>
internal sealed unsafe class NetworkDevice
{
    /// <summary>
    /// The browse types a device answers: 1 (routing device) and 4 (conmon device).
    /// </summary>
    public const uint DeviceBrowseTypes = 1 | 4;

    /// <summary>
    /// What a device tells of its Dante router.
    /// </summary>
    public const string RouterInfo = "Dante";

    public NetworkDevice(string name)
    {
        Name = name;
        DefaultName = name;
        byte[] id = Guid.NewGuid().ToByteArray();
        dante_instance_id instanceId = default;
        for (int i = 0; i < 8; ++i)
            instanceId.device_id.data[i] = id[i];
        InstanceId = instanceId;
    }

    public string Name { get; set; }

    public string DefaultName { get; }

    /// <summary>
    /// The device's transmit and receive channels, in channel order.
    /// </summary>
    public List<NetworkChannel> TxChannels { get; } = new List<NetworkChannel>();

    public List<NetworkChannel> RxChannels { get; } = new List<NetworkChannel>();

    public dante_instance_id InstanceId { get; }
}

/// <summary>
/// A channel of a device on the network: the name it has by default, the name it is given and
/// (a transmit channel) its labels, which the device keeps while it is on the network.
/// </summary>
internal sealed class NetworkChannel
{
    public NetworkChannel(string defaultName)
    {
        DefaultName = defaultName;
        Name = defaultName;
    }

    public string DefaultName { get; }

    public string Name { get; set; }

    public List<string> Labels { get; } = new List<string>();

    /// <summary>
    /// The transmit device and channel a receive channel is subscribed to; null for none.
    /// </summary>
    public string SubscriptionDevice { get; set; }

    public string SubscriptionChannel { get; set; }
}
