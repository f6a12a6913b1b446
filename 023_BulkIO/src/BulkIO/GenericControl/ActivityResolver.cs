/*
 * Lets exported components process a sequence of MainDspCorePrimaryMadiPortDriver ports.
 */
using PRIRORA.BulkIO;
using System.Collections.Generic;

namespace BulkIO.GenericControl
{
    internal interface ActivityResolver
    {
        void OrderNode(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
    }
}
