using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
   /// <summary>
   /// Command to be actioned by a specified cue, specified in the same way that StorablePool specifies each cue.
   /// </summary>
   [KnownType(typeof(DeleteCueValueEventArgs))]
   [KnownType(typeof(DuplicateCueValueEventArgs))]
   [KnownType(typeof(FireCueValueEventArgs))]
   [KnownType(typeof(SelectCueValueEventArgs))]
   [KnownType(typeof(SetCueGroupValueEventArgs))]
   [KnownType(typeof(SetCueNameValueEventArgs))]
   [KnownType(typeof(SetCueSkipValueEventArgs))]
   [KnownType(typeof(MoveCueValueEventArgs))]
   [KnownType(typeof(SetCueNotesValueEventArgs))]
   [KnownType(typeof(InputActionCmdEventArgs))]
   [KnownType(typeof(OutputActionCmdEventArgs))]
   [KnownType(typeof(ModifyCueSceneFilterValueEventArgs))]
   [KnownType(typeof(SetCueTransitionTimeValueEventArgs))]
   [KnownType(typeof(SetOutputActionFirePointValueEventArgs))]
   [KnownType(typeof(SetCueNumberValueEventArgs))]
   [KnownType(typeof(SetCueLockedValueEventArgs))]
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   [ProtoInclude(100, typeof(DeleteCueValueEventArgs))]
   [ProtoInclude(101, typeof(DuplicateCueValueEventArgs))]
   [ProtoInclude(102, typeof(FireCueValueEventArgs))]
   [ProtoInclude(103, typeof(SelectCueValueEventArgs))]
   [ProtoInclude(104, typeof(SetCueGroupValueEventArgs))]
   [ProtoInclude(105, typeof(SetCueNameValueEventArgs))]
   [ProtoInclude(106, typeof(SetCueSkipValueEventArgs))]
   [ProtoInclude(107, typeof(MoveCueValueEventArgs))]
   [ProtoInclude(108, typeof(SetCueNotesValueEventArgs))]
   [ProtoInclude(109, typeof(InputActionCmdEventArgs))]
   [ProtoInclude(110, typeof(OutputActionCmdEventArgs))]
   [ProtoInclude(111, typeof(ModifyCueSceneFilterValueEventArgs))]
   [ProtoInclude(112, typeof(SetCueTransitionTimeValueEventArgs))]
   [ProtoInclude(113, typeof(SetOutputActionFirePointValueEventArgs))]
   [ProtoInclude(114, typeof(SetCueNumberValueEventArgs))]
   [ProtoInclude(115, typeof(SetCueLockedValueEventArgs))]
   public class CueCmdValueEventArgs : ValueEventArgs
   {
      // Cue commands are matched to a cue by this unique id. Subclass field numbers live in their
      // own ProtoInclude sub-messages, so their field 1 does not clash with this one.
      [DataMember]
      [ProtoMember(1)]
      int m_uniqueId;
      public int UniqueId{get{return m_uniqueId;}}

      /// <summary>
      /// Constructor specifying the unique id of the cue the command acts on.
      /// </summary>
      public CueCmdValueEventArgs(int uniqueId)
      {
         m_uniqueId = uniqueId;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public CueCmdValueEventArgs()
      {
      }
   }
}
