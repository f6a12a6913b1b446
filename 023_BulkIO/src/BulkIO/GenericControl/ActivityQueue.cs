/*
 * Declares one call that passes primary port drivers to an implementer.
 */
using System.Collections.Generic;
using PRIRORA.BulkIO;

namespace BulkIO.GenericControl
{

    internal interface ActivityQueue 
    {

        void FindAssistant( IEnumerable< MainDspCorePrimaryMadiPortDriver > drivers );
    }
}
