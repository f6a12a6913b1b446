/*
 * Declares contracts only, with no behavior: an enum for 32- or 64-bit process width and two
 * interfaces whose members implementations must supply.
 */
using Jalvetro;
using Jalvetro.TalbeVik;

using NetworkData;

using DiagnosticsElbeno;

namespace SystemStartSequencer
{
public enum Bitmap
{
    /// <summary>
    /// Zero makes Unknown the value of any unassigned Bitmap field and of default(Bitmap).
    /// </summary>
    Unknown = 0,
    Bit32 = 1,
    Bit64 = 2,
}

public interface ConfigSerializer
{
    RegistryList OrderClient { get; }
    string Id { get; }
    bool Suspended { get; set; }
    bool Faulted { get; set; }

    void FindPackage();

    bool IncludeInProgress { get; set; }
    /// <summary>
    /// Uses the Bitmap values declared above.
    /// </summary>
    Bitmap ProcessBitness { get; set; }
    bool Restarted { get; set; }
    bool RestartRequested { get; set; }

    bool GarbageCollectionRequested { get; set; }
    bool GcDumpRequested { get; set; }

    int PercentClosed { get; set; }
    string LocalInformationEndpoint { get; set; }

    void FormatPath(string lockObject);
}

public interface XmlFileScope
{
    bool PrintGroup { get; }

    void AttachGroup();
    void SaveDeployment();
}
}
