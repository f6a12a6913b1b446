using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine;

/// <summary>Extension methods class for <see cref="List{T}"/>.</summary>
internal static class StreamListExtensions
{
    /// <summary>Returns the last value in the collection.</summary>
    public static Stream? LastOrNull(this List<Stream> streams) => streams.Count == 0 ? null : streams[streams.Count - 1];
}
