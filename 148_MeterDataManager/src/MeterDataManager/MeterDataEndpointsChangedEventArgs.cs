/*
 * Carries the whole deduplicated set of meter data endpoint strings to subscribers of an
 * endpoints-changed event.
 */
using System;
using System.Collections.Generic;

namespace MeterDataManager;

internal sealed class MeterDataEndpointsChangedEventArgs(HashSet<string> meterDataEndpoints) : EventArgs
{
    public HashSet<string> MeterDataEndpoints { get; } = meterDataEndpoints;
}
