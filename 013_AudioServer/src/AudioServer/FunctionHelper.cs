/*
 * Exposes an enumerable sequence of ToolbarInfo items through one read-only property.
 */
namespace AudioServer
{
    using System.Collections.Generic;

    interface FunctionHelper
    {
        IEnumerable<ToolbarInfo> RebuildTemplate { get; }
    }
}
