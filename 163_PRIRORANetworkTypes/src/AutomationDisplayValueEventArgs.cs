/*
 * Common base for the cue navigator, crossfade progress and cue list messages. The ProtoInclude
 * tags 100 to 102 and the KnownType entries let each serializer restore the right subtype.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract(), ProtoInclude(100, typeof(CueNavigatorValueEventArgs)), ProtoInclude(101, typeof(CueNavigatorCrossfadeTransitionProgressValueEventArgs)), ProtoInclude(102, typeof(CueListValueEventArgs))]
    [DataContract, KnownType(typeof(CueNavigatorValueEventArgs)), KnownType(typeof(CueNavigatorCrossfadeTransitionProgressValueEventArgs)), KnownType(typeof(CueListValueEventArgs))]
    public class AutomationDisplayValueEventArgs : ValueEventArgs
    {
        public AutomationDisplayValueEventArgs()
        {
        }
    }
}
