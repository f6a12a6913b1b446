/*
 * Holds the single Dante audio registry of sources and destinations. It is created lazily on the
 * first read of Instance, and both registries are bound to the core domains manager. Creating it
 * also registers it as a stream-to-address matcher, so it takes part in matching only after
 * Instance has been read once.
 */
namespace PRIRORA.DanteRouting;

using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;

/// <summary>
/// The Dante audio IO registry is responsible for registering sources and destinations.
/// </summary>
public sealed class DanteIoRegistry : RoutableIORegistry<IDanteAudioSource, IDanteAudioDest>, IMatchesStreamsToAddresses
{
    /// <summary>
    /// The sources registry
    /// </summary>
    private readonly Registry<IDanteAudioSource> sources;

    /// <summary>
    /// The destinations registry
    /// </summary>
    private readonly Registry<IDanteAudioDest> destinations;

    private DanteIoRegistry()
        : base(Signals.Audio)
    {
        // DomainsManager must already be set when Instance is first read. The ! only silences the
        // compiler's null warning.
        DomainsManager domainsManager = CoreComponentsImporter.DomainsManager!;

        this.sources = new Registry<IDanteAudioSource>(domainsManager);
        this.destinations = new Registry<IDanteAudioDest>(domainsManager);

        StreamToAddressMatcher.RegisterStreamToAddressMatcher(this);
    }

    /// <summary>
    /// Lazy with a factory defaults to thread-safe execution and publication, so the constructor
    /// and the matcher registration run once.
    /// </summary>
    private static readonly Lazy<DanteIoRegistry> NestedInstance = new Lazy<DanteIoRegistry>(() => new DanteIoRegistry());

    /// <summary>
    /// Gets the static instance.
    /// </summary>
    public static DanteIoRegistry Instance => NestedInstance.Value;

    /// <inheritdoc />
    public override Registry<IDanteAudioSource> Sources => this.sources;

    /// <inheritdoc />
    public override Registry<IDanteAudioDest> Dests => this.destinations;

    /// <inheritdoc />
    public bool IsStreamUsingAddress(Stream stream, Address address)
    {
        // A stream that implements both IStreamsIn and IStreamsOut is checked on its input side
        // first. A match on either side returns true.
        if (stream is IStreamsIn streamsIn)
        {
            IDanteAudioDest? assignedDest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(streamsIn);
            IDanteAudioDest? dest = this.Dests.GetByAddress(address);

            // A missing slot assignment makes this side false, even when the address resolves to a
            // destination.
            if (assignedDest != null && assignedDest.Equals(dest))
            {
                return true;
            }
        }

        if (stream is IStreamsOut streamsOut)
        {
            IDanteAudioSource? assignedSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(streamsOut);
            IDanteAudioSource? source = this.Sources.GetByAddress(address);

            if (assignedSource != null && assignedSource.Equals(source))
            {
                return true;
            }
        }

        return false;
    }
}
