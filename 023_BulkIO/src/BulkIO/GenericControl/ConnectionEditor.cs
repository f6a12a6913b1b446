/*
 * Contract for editors that apply their components to primary MADI port drivers.
 */
using System.Collections.Generic;
using PRIRORA.BulkIO;

namespace BulkIO.GenericControl
{
    internal interface ConnectionEditor
    {
        void ChangeAndClearServer(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
    }
}
