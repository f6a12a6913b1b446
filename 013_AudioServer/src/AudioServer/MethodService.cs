/*
 * Contract exposing a sequence of FormResolver instances to its callers.
 */
using System.Collections.Generic;

namespace AudioServer;

internal interface MethodService
{
    IEnumerable<FormResolver> ConnectSelection { get; }
}
