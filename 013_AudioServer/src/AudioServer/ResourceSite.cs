/*
 * Covariant contract exposing a read-only sequence of items and one EventHandler event.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    public interface ResourceSite<out queryID>
    {
        System.Collections.Generic.IEnumerable<queryID> SortPlugin { get; }
        event EventHandler activeFont;
    }
}
