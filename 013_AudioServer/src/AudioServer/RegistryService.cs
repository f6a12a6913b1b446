/*
 * Recursive contract exposing child RegistryService instances and ServerManager sequences, with
 * index lookups returning a child or an IProvidesParameterControl.
 */
using PRIRORA.SolraLor.Parameters;
using System.Collections.Generic;

namespace AudioServer;

internal interface RegistryService
{
    IEnumerable<ServerManager> ShowDeployment { get; }
    IEnumerable<RegistryService> EditSolution { get; }

    RegistryService AllocateProcess(int index);
    IProvidesParameterControl ClearAssembly(int index);
}
