/*
 * Declares a read-only sequence of GroupProvider objects, each holding input and output FileTable
 * contexts.
 */
namespace PRIRORA.IODevice
{
    using System.Collections.Generic;

    public interface TextFileDesigner
    {
        IEnumerable<GroupProvider> UnregisterTextFile { get; }
    }
}
