/*
 * Contract that ContextScope and FormScope export to process a batch of ports.
 */
using System.Collections.Generic;
using PRIRORA.BulkIO;

namespace BulkIO.GenericControl
{
    internal interface ToolbarLayout
    {
        void RemoveDockingPane(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
    }
}
