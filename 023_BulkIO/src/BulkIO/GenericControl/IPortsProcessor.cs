/*
 * Contract for components that process a batch of primary MADI port drivers.
 */
namespace BulkIO.GenericControl
{
    using PRIRORA.BulkIO;
    using System.Collections.Generic;

    internal interface IPortsProcessor
    {
        void ProcessPorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
    }
}
