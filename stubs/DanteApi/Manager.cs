// Stand-in for the native Dante library's ConMon manager client (cmm): a client of the manager
// that owns the Dante network interfaces. The manager offers the network interfaces put on the
// stand-in's network (DanteNetwork.AddInterface) and starts with none configured. A client that
// connects is connected at the next runtime step; a configuration it sets is pending until the
// step after, then current.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// A network interface the manager offers or is configured with: its name and MAC address.
/// </summary>
internal sealed unsafe class ManagerInterface : NativeObject
{
    public ManagerInterface(string name, byte[] macAddress, bool configured)
    {
        Name = name;
        MacAddress = macAddress;
        Configured = configured;
        NameChars = (char*)Marshal.StringToHGlobalUni(name);
        MacAddressBytes = (byte*)Marshal.AllocHGlobal(6);
        Marshal.Copy(macAddress, 0, new IntPtr(MacAddressBytes), 6);
    }

    public string Name { get; }

    public byte[] MacAddress { get; }

    public bool Configured { get; }

    public char* NameChars { get; }

    public byte* MacAddressBytes { get; }

    public override void Release()
    {
        if (!IsReleased)
        {
            Marshal.FreeHGlobal(new IntPtr(NameChars));
            Marshal.FreeHGlobal(new IntPtr(MacAddressBytes));
        }
        base.Release();
    }
}

/// <summary>
/// A list of interfaces: the manager's options, or a configuration.
/// </summary>
internal sealed class ManagerInterfaces : NativeObject
{
    public List<ManagerInterface> Interfaces { get; } = new List<ManagerInterface>();

    public void Clear()
    {
        foreach (ManagerInterface networkInterface in Interfaces)
            networkInterface.Release();
        Interfaces.Clear();
    }

    public override void Release()
    {
        Clear();
        base.Release();
    }
}

internal sealed class ManagerClient : DapiObject
{
    public ManagerClient(Dapi dapi)
        : base(dapi)
    {
        State = cmm_connection_state_t.CMM_CONNECTION_STATE_INITIALISED;
    }

    public string Name { get; set; }

    public cmm_connection_state_t State { get; set; }

    public ManagerInterfaces Options { get; } = new ManagerInterfaces();

    public ManagerInterfaces Current { get; } = new ManagerInterfaces();

    public ManagerInterfaces Pending { get; set; }

    public ManagerInterfaces Temp { get; } = new ManagerInterfaces();

    public NativeObject Info { get; } = new ManagerInterfaces();

    /// <summary>
    /// The interfaces the network offers now, as options.
    /// </summary>
    public void RefreshOptions()
    {
        Options.Clear();
        foreach (KeyValuePair<string, byte[]> networkInterface in DanteNetwork.Interfaces)
            Options.Interfaces.Add(new ManagerInterface(networkInterface.Key, networkInterface.Value, false));
    }

    public override void Step()
    {
        if (State == cmm_connection_state_t.CMM_CONNECTION_STATE_CONNECTING)
        {
            State = cmm_connection_state_t.CMM_CONNECTION_STATE_CONNECTED;
            RefreshOptions();
        }
        else if (Pending != null)
        {
            Current.Clear();
            foreach (ManagerInterface networkInterface in Pending.Interfaces)
                Current.Interfaces.Add(new ManagerInterface(networkInterface.Name, networkInterface.MacAddress, true));
            Pending.Release();
            Pending = null;
        }
    }

    public override void Release()
    {
        Options.Release();
        Current.Release();
        Pending?.Release();
        Temp.Release();
        Info.Release();
        base.Release();
    }
}

public static unsafe partial class DanteApi
{
    private const ushort MaxDanteNetworks = 2;

    public static cmm_client* cmm_client_new_dapi(dapi* api)
    {
        lock (NativeObject.Sync)
        {
            Dapi found = NativeObject.Find<Dapi>(api);
            return found != null ? (cmm_client*)new ManagerClient(found).Handle : null;
        }
    }

    public static uint cmm_client_init(cmm_client* client, sbyte* name)
    {
        lock (NativeObject.Sync)
        {
            ManagerClient found = NativeObject.Find<ManagerClient>(client);
            if (found == null || name == null)
                return AUD_ERR_INVALIDPARAMETER;
            found.Name = new string(name);
        }
        return AUD_SUCCESS;
    }

    public static void cmm_client_terminate(cmm_client* client)
    {
        lock (NativeObject.Sync)
        {
            ManagerClient found = NativeObject.Find<ManagerClient>(client);
            if (found != null)
                found.State = cmm_connection_state_t.CMM_CONNECTION_STATE_INITIALISED;
        }
    }

    public static void cmm_client_delete(cmm_client* client)
    {
        lock (NativeObject.Sync)
        {
            NativeObject.Find<ManagerClient>(client)?.Release();
        }
    }

    public static uint cmm_client_connect(cmm_client* client)
    {
        lock (NativeObject.Sync)
        {
            ManagerClient found = NativeObject.Find<ManagerClient>(client);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            if (found.State == cmm_connection_state_t.CMM_CONNECTION_STATE_INITIALISED)
                found.State = cmm_connection_state_t.CMM_CONNECTION_STATE_CONNECTING;
        }
        return AUD_SUCCESS;
    }

    public static uint cmm_client_disconnect(cmm_client* client)
    {
        lock (NativeObject.Sync)
        {
            ManagerClient found = NativeObject.Find<ManagerClient>(client);
            if (found == null)
                return AUD_ERR_INVALIDPARAMETER;
            found.State = cmm_connection_state_t.CMM_CONNECTION_STATE_INITIALISED;
        }
        return AUD_SUCCESS;
    }

    public static cmm_connection_state_t cmm_client_get_connection_state(cmm_client* client)
    {
        ManagerClient found = NativeObject.Find<ManagerClient>(client);
        return found != null ? found.State : cmm_connection_state_t.CMM_CONNECTION_STATE_INITIALISED;
    }

    private static ManagerClient Connected(cmm_client* client)
    {
        ManagerClient found = NativeObject.Find<ManagerClient>(client);
        return found != null && found.State == cmm_connection_state_t.CMM_CONNECTION_STATE_CONNECTED ? found : null;
    }

    public static cmm_info* cmm_client_get_system_info(cmm_client* client)
    {
        lock (NativeObject.Sync)
        {
            return (cmm_info*)(Connected(client)?.Info.Handle ?? IntPtr.Zero);
        }
    }

    public static ushort cmm_info_max_dante_networks(cmm_info* info)
    {
        return info != null ? MaxDanteNetworks : (ushort)0;
    }

    /// <summary>
    /// The stand-in's manager tells no version.
    /// </summary>
    public static void cmm_info_get_version(cmm_info* info, dante_version* version)
    {
        if (version != null)
            *version = default;
    }

    public static cmm_options* cmm_client_get_system_options(cmm_client* client)
    {
        lock (NativeObject.Sync)
        {
            return (cmm_options*)(Connected(client)?.Options.Handle ?? IntPtr.Zero);
        }
    }

    /// <summary>
    /// The state of a connected client is the client itself: its current and pending
    /// configurations.
    /// </summary>
    public static cmm_state* cmm_client_get_system_state(cmm_client* client)
    {
        lock (NativeObject.Sync)
        {
            return (cmm_state*)(Connected(client)?.Handle ?? IntPtr.Zero);
        }
    }

    public static cmm_config* cmm_state_get_current_config(cmm_state* state)
    {
        lock (NativeObject.Sync)
        {
            return (cmm_config*)(NativeObject.Find<ManagerClient>(state)?.Current.Handle ?? IntPtr.Zero);
        }
    }

    public static cmm_config* cmm_state_get_pending_config(cmm_state* state)
    {
        lock (NativeObject.Sync)
        {
            return (cmm_config*)(NativeObject.Find<ManagerClient>(state)?.Pending?.Handle ?? IntPtr.Zero);
        }
    }

    public static ushort cmm_options_num_interfaces(cmm_options* options)
    {
        return (ushort)(NativeObject.Find<ManagerInterfaces>(options)?.Interfaces.Count ?? 0);
    }

    public static cmm_interface* cmm_options_interface_at_index(cmm_options* options, ushort index)
    {
        lock (NativeObject.Sync)
        {
            ManagerInterfaces found = NativeObject.Find<ManagerInterfaces>(options);
            return found != null && index < found.Interfaces.Count ? (cmm_interface*)found.Interfaces[index].Handle : null;
        }
    }

    public static cmm_interface* cmm_options_interface_with_name(cmm_options* options, char* name)
    {
        lock (NativeObject.Sync)
        {
            ManagerInterfaces found = NativeObject.Find<ManagerInterfaces>(options);
            if (found == null || name == null)
                return null;
            string wanted = new string(name);
            ManagerInterface match = found.Interfaces.Find(networkInterface => networkInterface.Name == wanted);
            return match != null ? (cmm_interface*)match.Handle : null;
        }
    }

    public static ushort cmm_config_num_interfaces(cmm_config* config)
    {
        return cmm_options_num_interfaces((cmm_options*)config);
    }

    public static cmm_interface* cmm_config_interface_at_index(cmm_config* config, ushort index)
    {
        return cmm_options_interface_at_index((cmm_options*)config, index);
    }

    public static char* cmm_interface_get_name(cmm_interface* networkInterface)
    {
        ManagerInterface found = NativeObject.Find<ManagerInterface>(networkInterface);
        return found != null ? found.NameChars : null;
    }

    public static byte* cmm_interface_get_mac_address(cmm_interface* networkInterface)
    {
        ManagerInterface found = NativeObject.Find<ManagerInterface>(networkInterface);
        return found != null ? found.MacAddressBytes : null;
    }

    public static uint cmm_interface_is_configured(cmm_interface* networkInterface)
    {
        ManagerInterface found = NativeObject.Find<ManagerInterface>(networkInterface);
        return found != null && found.Configured ? 1u : 0u;
    }

    /// <summary>
    /// The stand-in's manager takes each configuration at once, so no request stays active.
    /// </summary>
    public static uint cmm_client_has_active_request(cmm_client* client)
    {
        return 0;
    }

    public static uint cmm_client_cancel_active_request(cmm_client* client)
    {
        return AUD_SUCCESS;
    }

    /// <summary>
    /// A configuration to fill in before setting it.
    /// </summary>
    public static cmm_config* cmm_client_get_temp_config(cmm_client* client)
    {
        lock (NativeObject.Sync)
        {
            return (cmm_config*)(Connected(client)?.Temp.Handle ?? IntPtr.Zero);
        }
    }

    public static void cmm_config_reset(cmm_config* config)
    {
        lock (NativeObject.Sync)
        {
            NativeObject.Find<ManagerInterfaces>(config)?.Clear();
        }
    }

    /// <summary>
    /// Adds the offered interface with this MAC address to the configuration.
    /// </summary>
    public static uint cmm_config_add_interface(cmm_config* config, cmm_options* options, byte* macAddress)
    {
        lock (NativeObject.Sync)
        {
            ManagerInterfaces target = NativeObject.Find<ManagerInterfaces>(config);
            ManagerInterfaces offered = NativeObject.Find<ManagerInterfaces>(options);
            if (target == null || offered == null || macAddress == null)
                return AUD_ERR_INVALIDPARAMETER;
            ManagerInterface match = offered.Interfaces.Find(networkInterface =>
            {
                for (int i = 0; i < 6; ++i)
                    if (networkInterface.MacAddress[i] != macAddress[i])
                        return false;
                return true;
            });
            if (match == null)
                return AUD_ERR_NOTFOUND;
            target.Interfaces.Add(new ManagerInterface(match.Name, match.MacAddress, true));
        }
        return AUD_SUCCESS;
    }

    /// <summary>
    /// Leaves a network of the configuration without an interface.
    /// </summary>
    public static uint cmm_config_add_null_interface(cmm_config* config)
    {
        return NativeObject.Find<ManagerInterfaces>(config) != null ? AUD_SUCCESS : AUD_ERR_INVALIDPARAMETER;
    }

    /// <summary>
    /// Sets the filled-in configuration; it is pending until the next runtime step.
    /// </summary>
    public static uint cmm_client_set_system_config(cmm_client* client, cmm_system_config_t* config)
    {
        lock (NativeObject.Sync)
        {
            ManagerClient found = Connected(client);
            ManagerInterfaces filled = NativeObject.Find<ManagerInterfaces>(config);
            if (found == null)
                return AUD_ERR_INVALIDSTATE;
            if (filled == null)
                return AUD_ERR_INVALIDPARAMETER;
            found.Pending?.Release();
            found.Pending = new ManagerInterfaces();
            foreach (ManagerInterface networkInterface in filled.Interfaces)
                found.Pending.Interfaces.Add(new ManagerInterface(networkInterface.Name, networkInterface.MacAddress, true));
        }
        return AUD_SUCCESS;
    }
}
