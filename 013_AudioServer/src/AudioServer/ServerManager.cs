/*
 * Contract taking Families, exposing IMapsToParameter items, and one parameterless void method.
 */
using PRIRORA.SolraLor.Parameters;
using System.Collections.Generic;

namespace AudioServer;

internal interface ServerManager
{
    void LoadToolbox(Families families);
    IEnumerable<IMapsToParameter> DisposeOptions { get; }

    void ReplaceComponent();
}
