/*
 * Abstract base that adds a NavigateDialog property; each read returns an empty PartitionStream
 * sequence, so enumerating it yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    abstract class DeviceService : DirectorySettings
    {
        protected DeviceService()
        { }
        
        public IEnumerable<PartitionStream> NavigateDialog { get { return Enumerable.Empty<PartitionStream>(); } }
        
    }
}
