/*
 * Supplies a fixed local host identity: a grouping named Local with index 1, and a host built from
 * the local host name, a literal device ID and a Live Console classification. Both are created
 * once in the constructor, so every property read returns the same instances and the host name is
 * read only once.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class FunctionQueueGroupAttribute : IProvidesLocalHost
    {
        private readonly Host handlerCount;
        private readonly GroupingID generatorList;

        public FunctionQueueGroupAttribute()
        {
            generatorList = new GroupingID("Local", new PRIRORA.SolraLor.Groups.Index(1));
            handlerCount = new Host(Singleton<LocalHostNameProvider>.Instance.LocalHostName, new DeviceID("12345"), new Classification("Live Console", false));
        }
    
        public Host LocalHost { get { return handlerCount; } }
    
        public GroupingID HostGroupingId { get { return generatorList; } }
    }
}
