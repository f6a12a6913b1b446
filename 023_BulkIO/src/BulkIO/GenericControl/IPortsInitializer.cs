using System.Collections.Generic;
using PRIRORA.BulkIO;

namespace BulkIO.GenericControl
{
  /// <summary> Defines a common initialization behaviour for a port set. </summary>
	internal interface IPortsInitializer
	{
		/// <summary> Initializes ports. </summary>
		/// <param name="ports"> An enumerable of the MainDspCore MADI ports. </param>
    void InitializePorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
	}
}
