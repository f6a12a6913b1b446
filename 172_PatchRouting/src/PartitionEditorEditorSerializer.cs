/*
 * Handles sources on the local console for the patch translator. On export, any address on the
 * local host becomes a record of type "Local" with an empty ID and name. Mixer subhost addresses
 * are skipped when the redirector maps them from a different original address. On import, records
 * of other types are rejected.
 */
namespace PatchRouting;

using System.Diagnostics;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

class PartitionEditorEditorSerializer : ProjectListEditorSerializer
{
    const string DeviceType = "Local";
    private readonly SubHostID[] mixerSubHosts = { SubHostID.Mixer1, SubHostID.Mixer2 };

    private static readonly SeverityTraceSource trace = new ("ConsoleChannelSourceTranslator");

    public string[] DisconnectPage => new[] { DeviceType };

    public DatabaseSettingsEditorSerializer? ViewServer (Address address, out string? error)
    {
        error = null;
        // Only addresses whose host ID equals the local network ID are considered; all others
        // return null so that another translator can claim them.
        if (address.HostID.Equals (NetManager.Instance.LocalId))
        {
            // The subhost is cast through int to SubHostID. A mixer address is skipped when its
            // original domain's address differs from it.
            if (this.mixerSubHosts.Contains ((SubHostID)(int)address.SubHost) &&
                !NetManager.Instance.Domains.Redirector.GetOriginalDomain (address).Address.Equals (address))
                return null;
            return new DatabaseSettingsEditorSerializer (string.Empty, string.Empty, DeviceType);
        }
        return null;
    }

    public Address? ConnectDatabase (DatabaseSettingsEditorSerializer settings, out string error)
    {
        error = null;
        if (!DisconnectPage.Contains (settings.Type))
        {
            trace.TraceEvent (TraceEventType.Information, 0,
                "Device Type not supported (Type: \"{0}\")", settings.Type);
            return null;
        }


        return null;
    }
}
