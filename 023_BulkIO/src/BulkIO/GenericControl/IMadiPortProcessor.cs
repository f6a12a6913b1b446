/*
 * Contract for components that process each primary MADI port given.
 */
using System.Collections.Generic;
using PRIRORA.BulkIO;

namespace BulkIO.GenericControl
{
  internal interface IMadiPortProcessor
  {
    void ProcessPorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
  }
}
