using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// ProtoInclude tags 100 to 109 select the subtype on the wire and must stay unique and
    /// unchanged. A new subtype needs both a ProtoInclude and a matching KnownType, or one of the
    /// two serializers will not recognise it.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(SetSkipAllValueEventArgs))]
    [ProtoInclude(101, typeof(SetSkipBypassValueEventArgs))]
    [ProtoInclude(102, typeof(SetSkipActionColumnEventArgs))]
    [ProtoInclude(103, typeof(SetCrossfadeBypassValueEventArgs))]
    [ProtoInclude(104, typeof(SetTransitionBypassValueEventArgs))]
    [ProtoInclude(105, typeof(SetGroupEditBypassValueEventArgs))]
    [ProtoInclude(106, typeof(SetGroupEditAllValueEventArgs))]
    [ProtoInclude(107, typeof(SetGoBypassValueEventArgs))]
    [ProtoInclude(108, typeof(SetSceneIdBypassValueEventArgs))]
    [ProtoInclude(109, typeof(SetLockModeValueEventArgs))]
    
    [DataContract]
    [KnownType(typeof(SetSkipAllValueEventArgs))]
    [KnownType(typeof(SetSkipBypassValueEventArgs))]
    [KnownType(typeof(SetSkipActionColumnEventArgs))]
    [KnownType(typeof(SetCrossfadeBypassValueEventArgs))]
    [KnownType(typeof(SetTransitionBypassValueEventArgs))]
    [KnownType(typeof(SetGroupEditBypassValueEventArgs))]
    [KnownType(typeof(SetGroupEditAllValueEventArgs))]
    [KnownType(typeof(SetGoBypassValueEventArgs))]
    [KnownType(typeof(SetSceneIdBypassValueEventArgs))]
    [KnownType(typeof(SetLockModeValueEventArgs))]
    /// <summary>
    /// This class is the base for commands that apply to all cues.  This gives
    /// rise to the "All cue" discriptor i.e. cues are addressable to a 'any cue' capability.
    /// </summary>
    public class AllCueCmdValueEventArgs:
        ValueEventArgs
    {
        /// <summary>
        /// A parameterless constructor is needed so both serializers can create the derived
        /// commands.
        /// </summary>
        public AllCueCmdValueEventArgs()
        {
        } // AllCueCmdValueEventArgs>
    } // AllCueCmdValueEventArgs>
} // NetworkTypes namespace>
