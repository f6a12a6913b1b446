/*
 * Contract exposing a parameterless Action event and a read-only integer property.
 */
using System;

namespace AudioServer
{
    interface PluginEditor
    {
        event Action keywordsList;
        int ReduceDockingPane { get; }
    }
}
