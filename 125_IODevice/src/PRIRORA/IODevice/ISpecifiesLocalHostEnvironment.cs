namespace PRIRORA.IODevice;

using PRIRORA.SolraLor;

/// <summary>
/// Specify characteristics of the local host.
/// This would pertain to live (or in-memory emulator) hardware.
/// </summary>
internal interface ISpecifiesLocalHostEnvironment {
    /// <summary>ID for the local host.</summary>
    HostID LocalHostId { get; }

    /// <summary>Specification of the current sample rate status and capabilities.</summary>
    SampleRateStatus SampleRateStatus { get; }
}
