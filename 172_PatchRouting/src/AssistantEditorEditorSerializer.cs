/*
 * Translates in both directions between Dante stage-box input channels and the settings records
 * (channel ID, device name, type) that patches use. ViewServer finds the driver whose network host
 * matches an address, locates the channel with exactly that address and builds a record.
 * ConnectDatabase reverses this: it finds the driver by name, parses the channel ID and returns
 * that channel's address. Both directions use FindInputSubHost to pick the device's own stage-box
 * subhost. FormatChannelId leaves that subhost out of IDs, and TryParseChannelId assumes it when
 * an ID has no prefix.
 */
namespace PatchRouting;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;

class AssistantEditorEditorSerializer : ProjectListEditorSerializer
{
    /// <summary>
    /// The only type this translator emits and accepts; ConnectDatabase rejects any record whose
    /// Type is not in DisconnectPage.
    /// </summary>
    const string DeviceType = "Dante";
    /// <summary>
    /// Appended to the driver name on export and stripped on import, so a compensated and an
    /// uncompensated driver with the same name produce distinct record names.
    /// </summary>
    const string CompensatedSuffix = " (Comp)";
    /// <summary>
    /// Order matters: FindInputSubHost returns the first entry that has inputs, so a device with
    /// inputs on both subhosts is treated as StageBoxA.
    /// </summary>
    private readonly SubHostId[] stageBoxSubHosts = { SubHostId.StageBoxA, SubHostId.StageBoxB };
    /// <summary>
    /// Matched exactly against DanteDeviceClassification.Name to decide whether a driver gets, or
    /// must carry, the compensated suffix.
    /// </summary>
    private readonly string[] compensatedClassifications = { "8 I/O Dante Stage Box (Compensated)", "16 In Dante Stage Box (Compensated)" };

    private static readonly SeverityTraceSource trace = new ("DanteSourceTranslator");

    public string[] DisconnectPage => new[] { DeviceType };

    /// <summary>
    /// ConnectDatabase takes the first driver from this sequence whose compensated status matches
    /// the record name.
    /// </summary>
    private IEnumerable<DanteDeviceDriver> GetDriversByName (string name)
    {
        return DeviceDriverLookup.Instance.GetDeviceDrivers (name, false);
    }

    /// <summary>
    /// Returns the first stage-box subhost with at least one input; if neither has any, it logs an
    /// error and returns null, and both callers then give up. The null-conditional chain treats a
    /// missing collection or inputs list as empty.
    /// </summary>
    private SubHostId? FindInputSubHost (DanteDeviceDriver driver)
    {
        PriroraAssert.Assert (driver != null);
        foreach (var subHost in stageBoxSubHosts)
        {
            if (driver.GetDeviceIOCollection (subHost)?.Inputs?.Any() == true)
            {
                return subHost;
            }
        }
        trace.TraceEvent (TraceEventType.Error, 0,
            "Device Driver has no channels of supported types (Type: \"{0}\"; Name: \"{1}\")", driver.DanteDeviceClassification.UserFriendlyName, driver.Name);
        return null;
    }

    private IEnumerable<DanteDeviceDriver> GetDriversByHost (ushort host)
    {
        // Compares only the host part, so every address on the same device selects the same
        // drivers; ViewServer uses the first.
        return DeviceDriverLookup.Instance.AllDevices.Where (x => x.NetHost.Address.Host == host);
    }

    /// <summary>
    /// Example: channel 5 on StageBoxB of a device whose own subhost is StageBoxA gives StageBoxB's
    /// description text, a space, then "5". The same channel on StageBoxA gives just "5".
    /// </summary>
    private string FormatChannelId (int number, SubHostId channelSubHost, SubHostId deviceSubHost)
    {
        string subhost = deviceSubHost == channelSubHost
                             ? string.Empty
                             : channelSubHost.ToDescription();
        StringBuilder channelId = new ();
        if (!string.IsNullOrEmpty (subhost))
        {
            channelId.Append (subhost).Append (' ');
        }
        channelId.Append (number);
        return channelId.ToString();
    }

    /// <summary>
    /// Splits on spaces and takes the last part as the channel number. When there are two or more
    /// parts, the first is parsed as a subhost enum name. Example: "5" gives channel 5 on
    /// defaultSubHost, and "StageBoxB 5" gives channel 5 on StageBoxB if TryGetEnumValue accepts
    /// that text. A non-numeric last part or an unrecognised prefix logs an error and returns
    /// false.
    /// </summary>
    private bool TryParseChannelId (string channelId, SubHostId defaultSubHost, out int channelNumber,
        out SubHostId channelSubHost)
    {
        // Assigned before any return, as out parameters require, and left unchanged when the ID
        // has no prefix.
        channelSubHost = defaultSubHost;
        string[] parts = channelId.Split (' ');
        string? prefix = parts.Length == 1
                                   ? null
                                   : parts.First();
        string number = parts.Last();
        if (!int.TryParse (number, out channelNumber))
        {
            trace.TraceEvent (TraceEventType.Error, 0,
                "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", number, channelId);
            return false;
        }
        if (!string.IsNullOrEmpty(prefix) && !prefix!.TryGetEnumValue (out channelSubHost))
        {
            trace.TraceEvent (TraceEventType.Error, 0,
                "Cannot parse channel SubHost from \"{0}\" (ID: \"{1}\")", prefix, channelId);
            return false;
        }

        return true;
    }

    public DatabaseSettingsEditorSerializer? ViewServer (Address address, out string? error)
    {
        error = null;
        var package = this.GetDriversByHost (address.Host).FirstOrDefault();
        if (package == null)
        {
            trace.TraceEvent (TraceEventType.Information, 0,
                "No Device Driver found (Address: \"{0}\")", address);
            return null;
        }
        // Compensated status comes from the classification name, not from the driver name.
        var isCompensated = this.compensatedClassifications.Contains (package.DanteDeviceClassification.Name);
        var name = package.Name + (isCompensated ? CompensatedSuffix : string.Empty);
        var deviceSubhost = this.FindInputSubHost (package);
        if (deviceSubhost == null)
        {
            trace.TraceEvent (TraceEventType.Warning, 0,
                "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", address, package.DanteDeviceClassification.UserFriendlyName);
            return null;
        }
        // The channel is looked up on the subhost carried in the address. The device's input
        // subhost only decides whether the ID gets a prefix.
        var subhost = (SubHostId)address.SubHost;
        var list = package.GetDeviceIOCollection (subhost).Inputs.ToList();
        // The channel is picked by exact address equality. A miss gives index -1 and a null
        // channel, and the error message logs that index.
        var index = list.FindIndex (x => x.ParameterisedNetDomain.Address.Equals (address));
        var channel = index >= 0 ? list.ElementAtOrDefault (index) : null;
        if (channel == null)
        {
            trace.TraceEvent (TraceEventType.Error, 0,
                "Failed to retrieve {0} channel {1} from \"{2}\" (Address: \"{3}\")", subhost, index, package.DanteDeviceClassification.UserFriendlyName, address);
            return null;
        }
        // The record holds the channel ID, the possibly suffixed device name and the "Dante" type.
        return new DatabaseSettingsEditorSerializer (FormatChannelId (channel.Number, subhost, deviceSubhost.Value), name, DeviceType);
    }

    public Address? ConnectDatabase (DatabaseSettingsEditorSerializer settings, out string? error)
    {
        error = null;
        // Records of other types belong to the other source translators, so this only logs at
        // information level.
        if (!DisconnectPage.Contains (settings.Type))
        {
            trace.TraceEvent (TraceEventType.Information, 0,
                "Device Type not supported (Type: \"{0}\")", settings.Type);
            return null;
        }
        // Example: "Stage 1 (Comp)" becomes driver name "Stage 1" with isCompensated true.
        // Removing from the suffix's last ordinal position drops only the suffix, because the name
        // ends with it.
        var isCompensated = settings.Name.EndsWith (CompensatedSuffix);
        var driverName = isCompensated
                          ? settings.Name.Remove (
                              settings.Name.LastIndexOf (CompensatedSuffix, StringComparison.Ordinal))
                          : settings.Name;
        // Requiring the compensated status to match keeps two same-named drivers of different
        // classifications from being confused.
        var package = this.GetDriversByName (driverName)
                          .FirstOrDefault (x => isCompensated == this.compensatedClassifications.Contains (x.DanteDeviceClassification.Name));
        if (package == null)
        {
            trace.TraceEvent (TraceEventType.Information, 0,
                "No Device Driver found (Name: \"{0}\")", settings.Name);
            // Only this failure sets error, which the caller shows on the status bar; the other
            // failures are only traced.
            error = settings.Name + " not found";
            return null;
        }
        var deviceSubhost = this.FindInputSubHost (package);
        if (deviceSubhost == null)
        {
            trace.TraceEvent (TraceEventType.Warning, 0,
                "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", settings.Name, package.DanteDeviceClassification.UserFriendlyName);
            return null;
        }
        if (!this.TryParseChannelId (settings.Id, deviceSubhost.Value,
                out var channelNumber, out var channelSubHost))
        {
            trace.TraceEvent (TraceEventType.Error, 0,
                "Failed to parse ChannelID \"{0}\"", settings.Id);
            return null;
        }
        // Looks up the channel number on the parsed subhost, which is the device subhost unless
        // the ID had a prefix.
        var channel = package.GetDeviceIOCollection (channelSubHost).Inputs.ToList()
                             .FirstOrDefault (x => x.Number == channelNumber);
        if (channel == null)
        {
            trace.TraceEvent (TraceEventType.Error, 0,
                "Failed to retrieve {0} channel {1} from \"{2}\" (Name: \"{3}\")", channelSubHost, channelNumber, package.DanteDeviceClassification.UserFriendlyName, settings.Name);
            return null;
        }
        return channel.ParameterisedNetDomain.Address;
    }
}
