/*
 * Exposes a read-only list of generic functions, which grouping code pairs by position.
 */
namespace AudioServer
{
    using System.Collections.Generic;
    using PRIRORA.GenericFunctionLib;

    interface ActionStream
    {
        IReadOnlyList<GenericFunction> UncheckDialog { get; }
    }
}
