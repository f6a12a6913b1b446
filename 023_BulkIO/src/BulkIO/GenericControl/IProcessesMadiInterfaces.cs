/*
 * Lets components act on a set of primary MADI port drivers of the main DSP core.
 */
using System.Collections.Generic;

using PRIRORA.BulkIO;

namespace BulkIO.GenericControl
{
   interface IProcessesMadiInterfaces
   {
      void ProcessMadiInterfaces(IEnumerable<MainDspCorePrimaryMadiPortDriver> madiPortDrivers);
   }
}
