/*
 * Describes a nested structure: it enumerates scopes and child editors, fetches a child editor by
 * index, and fetches parameter control by index.
 */
namespace AudioServer
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor.Parameters;

    interface ConfigEditor
    {
        IEnumerable<ClientScope> ReduceActivator { get; }

        IEnumerable<ConfigEditor> ProcessDisk { get; }

        ConfigEditor EnableLine(int index);

        IProvidesParameterControl DeleteVector(int index);
    }
}
