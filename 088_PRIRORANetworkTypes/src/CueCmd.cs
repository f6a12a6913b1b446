using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

using ProtoBuf;

using PRIRORA.UtilsLib;
using Options;
using PRIRORA.NetworkTypes.InputActionLib;

namespace PRIRORA.NetworkTypes
{
   //************************************************************************************************************
   /// <summary>
   /// Command to be invoked on all cues, specified in the same way as -1 specifies all cues in StorablePool.
   /// </summary>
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
   [DataContract(Namespace = "", IsReference = false)]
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
   public class AllCueCmdValueEventArgs : ValueEventArgs
   {
      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public AllCueCmdValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   ///Delete the cue.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class DeleteCueValueEventArgs : CueCmdValueEventArgs
   {
      public DeleteCueValueEventArgs(int uniqueId) : base(uniqueId)
      {
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public DeleteCueValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Duplicate the cues whose uniqueId is in the list specified, placing the duplicates at the specified location.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class DuplicateCueValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      int? m_insertAtId;
      [DataMember]
      [ProtoMember(2)]
      List<int> m_cuesToCopy;

      /// <summary>
      /// The cue list is a mutable List that is shared with the caller.
      /// </summary>
      public override bool CanBeConsideredImmutable { get { return false; } }

      /// <summary>
      /// The cue id in the base is left at 0 because the cues are named in the list. A null
      /// insertAtId is passed through as is.
      /// </summary>
      public DuplicateCueValueEventArgs(int? insertAtId, List<int> cuesToCopy)
      {
         m_insertAtId = insertAtId;
         m_cuesToCopy = cuesToCopy;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public DuplicateCueValueEventArgs()
      {
      }

      public int? InsertAtId{get{return m_insertAtId;}}
      public List<int> CuesToCopy{get{return m_cuesToCopy;}}
   }

   //************************************************************************************************************
   /// <summary>
   /// Fires the specified cue. This cues will then be the 'current' cue.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class FireCueValueEventArgs : CueCmdValueEventArgs
   {
      public FireCueValueEventArgs(int uniqueId) : base(uniqueId)
      {
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public FireCueValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Select the indicated cue. This marks it as 'selected' so it can be manipulated in subsequent calls.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SelectCueValueEventArgs : CueCmdValueEventArgs
   {
      /// <summary>
      /// Always uses -1 as the id, and no id can be passed in.
      /// </summary>
      public SelectCueValueEventArgs() : base(-1)
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the group of the indicated cue.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetCueGroupValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      int m_newVal;
      public int NewVal{get{return m_newVal;}}

      public SetCueGroupValueEventArgs(int newVal, int uniqueId) : base(uniqueId)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetCueGroupValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'name' of the indicated cue.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetCueNameValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      string m_newVal;
      public string NewVal { get { return m_newVal; } }

      public SetCueNameValueEventArgs(string newVal, int uniqueId) : base(uniqueId)
      {
         m_newVal = newVal;
      }

      public SetCueNameValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set whether the indicated cue is skipped in the 'Go To' commands.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetCueSkipValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      bool m_newVal;
      public bool NewVal{get{return m_newVal;}}

      public SetCueSkipValueEventArgs(bool newVal, int uniqueId) : base(uniqueId)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetCueSkipValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetCueNumberValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      double m_newVal;
      
      public double NewVal{get {return m_newVal;}}

      public SetCueNumberValueEventArgs(double newVal, int uniqueId) : base(uniqueId)
      {
         m_newVal = newVal;
      }

      public SetCueNumberValueEventArgs()
      {
      }
   }


   //************************************************************************************************************
   /// <summary>
   /// Move a cue or group of cues.
   /// If it moves out of its current group (i.e. its group number becomes zero) then, if it was the only cue in its group it will become a non-group cue,
   /// and it is the only cue moved. If there are other cues in its group, the non-moving cues will acquire a new group number, and those cues affected
   /// are returned in the return value.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class MoveCueValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      int? m_uniqueIdAfterWhichToMove;
      [DataMember]
      [ProtoMember(2)]
      int m_direction;
      [DataMember]
      [ProtoMember(3)]
      bool m_moveWholeGroup;

      /// <summary>
      /// Reports not immutable, because the instance is not to be treated as unchanging.
      /// </summary>
      public override bool CanBeConsideredImmutable { get { return false; } }

      /// <summary>
      /// The direction is a plain int whose meaning is set by the receiver. A null
      /// uniqueIdAfterWhichToMove is passed through unchanged.
      /// </summary>
      public MoveCueValueEventArgs(int? uniqueIdAfterWhichToMove, int direction, bool moveWholeGroup, int uniqueId) : base(uniqueId)
      {
         m_uniqueIdAfterWhichToMove = uniqueIdAfterWhichToMove;
         m_direction = direction;
         m_moveWholeGroup = moveWholeGroup;
      }

      public MoveCueValueEventArgs()
      {
      }

      public int? UniqueIdAfterWhichToMove{get{return m_uniqueIdAfterWhichToMove;}}
      public int Direction{get{return m_direction;}}
      public bool MoveWholeGroup{get{return m_moveWholeGroup;}}
   }

   //************************************************************************************************************
   /// <summary>
   /// Set whether a cue is locked, to prevent changes.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetCueLockedValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      bool m_newVal;
      public bool NewVal{get{return m_newVal;}}

      public SetCueLockedValueEventArgs(bool newVal, int uniqueId) : base(uniqueId)
      {
         m_newVal = newVal;
      }

      public SetCueLockedValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set a cue's Notes field.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetCueNotesValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      string m_newVal;
      public string NewVal{get{return m_newVal;}}

      public SetCueNotesValueEventArgs(string newVal, int uniqueId) : base(uniqueId)
      {
         m_newVal = newVal;
      }

      public SetCueNotesValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   #region SSLT-2955: Input action changes. Notice here no need to bother about delta storables.
   //************************************************************************************************************
   /// <summary>
   /// Changes made by the User on the Console Input tool page.
   /// No change is made to the running FrontEnd. Only the Current Cue gets modified.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class InputActionCmdEventArgs : CueCmdValueEventArgs
   {
      #region Fields needing serialization
      [DataMember]
      [ProtoMember(1)]
      InputActionCmdData m_data;
      [DataMember]
      [ProtoMember(2)]
      int m_inputActionIndex;
      #endregion Fields needing serialization

      public override bool CanBeConsideredImmutable { get { return false; } }

      public InputActionCmdData Data { get { return m_data; } }
      public int InputActionIndex { get { return m_inputActionIndex; } }

      /// <summary>
      /// The data object is stored by reference, which is why this message reports that it is not
      /// immutable.
      /// </summary>
      public InputActionCmdEventArgs(int cueId, int inputActionIndex, InputActionCmdData data)
         : base(cueId)
      {
         m_inputActionIndex = inputActionIndex;
         m_data = data;
      }

      public InputActionCmdEventArgs()
      {
      }
   }
   #endregion

   //************************************************************************************************************
   #region SSLT-2955: Output action changes. Notice here no need to bother about delta storables.
   /// <summary>
   /// Changes made by the User on the Console Output Action tool page.
   /// No change is made to the running FrontEnd. Only the Current Cue gets modified.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class OutputActionCmdEventArgs : CueCmdValueEventArgs
   {
      #region Fields needing serialization
      [DataMember]
      [ProtoMember(1)]
      OutputAction m_action;
      [DataMember]
      [ProtoMember(2)]
      int m_outputActionIndex;
      #endregion Fields needing serialization
      #region Can be treated as if I were invariant
      public override bool CanBeConsideredImmutable { get { return false; } }
      #endregion Can be treated as if I were invariant

      public OutputAction Action { get { return m_action; } }
      public int OutputActionIndex { get { return m_outputActionIndex; } }

      public OutputActionCmdEventArgs(int cueId, int outputActionIndex, OutputAction action)
         : base(cueId)
      {
         m_outputActionIndex = outputActionIndex;
         m_action = action;
      }

      public OutputActionCmdEventArgs()
      {
      }
   }
   #endregion

   //************************************************************************************************************
   /// <summary>
   /// Modify a scene-specific value in the current cue. This allows add a scene-specific filter to a scene storable.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class ModifyCueSceneFilterValueEventArgs : CueCmdValueEventArgs
   {
      /// <summary>
      /// There is no public getter, so the path is reachable only through serialisation or from
      /// inside the class.
      /// </summary>
      [DataMember]
      [ProtoMember(1)]
      string m_path;

      public ModifyCueSceneFilterValueEventArgs(int uniqueId, string path) : base(uniqueId)
      {
         m_path = path;
      }

      public ModifyCueSceneFilterValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set a cue's TransitionTime field.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetCueTransitionTimeValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      double m_newVal;
      public double NewVal { get { return m_newVal; } }

      public SetCueTransitionTimeValueEventArgs(double newVal, int uniqueId)
         : base(uniqueId)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetCueTransitionTimeValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the fire point of an output action in a cue.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetOutputActionFirePointValueEventArgs : CueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      private OutputActionFirePoint m_firePoint;
      [DataMember]
      [ProtoMember(2)]
      private int m_outputActionIndex;

      public OutputActionFirePoint FirePoint { get { return m_firePoint; } }
      public int OutputActionIndex { get { return m_outputActionIndex; } }

      public SetOutputActionFirePointValueEventArgs(int uniqueId, int outputActionIndex, OutputActionFirePoint firePoint)
         : base(uniqueId)
      {
         m_firePoint = firePoint;
         m_outputActionIndex = outputActionIndex;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetOutputActionFirePointValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'SkipAll' mode to use while performing 'Go' operations. See the Skip.Mode enumeration.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetSkipAllValueEventArgs : AllCueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      int m_newVal;
      public int NewVal{get{return m_newVal;}}

      /// <summary>
      /// The value is a raw int and is not checked against the Skip.Mode values here.
      /// </summary>
      public SetSkipAllValueEventArgs(int newVal)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetSkipAllValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'SkipBypass' mode to use while performing 'Go' operations. This overrides the requested skip mode for cue-skip and scene skipping, causing behaves as if the mode must be "Not".
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetSkipBypassValueEventArgs : AllCueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      SkipBypass m_newVal;
      public SkipBypass NewVal{get{return m_newVal;}}

      public SetSkipBypassValueEventArgs(SkipBypass newVal)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetSkipBypassValueEventArgs()
      {
      }
   }
   //************************************************************************************************************
   /// <summary>
   /// Sets the action levels for "Next Scene Set" cues where the default action is "Default action"
   /// according to the action level preference (Set on Operator UI). 
   /// </summary>
   [DataContract(Namespace = "")]
   [ProtoContract]
   public class SetSkipActionColumnEventArgs : AllCueCmdValueEventArgs
   {
      /// <summary>
      /// Has no payload. The message type alone is the command.
      /// </summary>
      public SetSkipActionColumnEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'Crossfade bypass' mode to use while performing 'Go' operations.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetCrossfadeBypassValueEventArgs : AllCueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      bool m_newVal;
      public bool NewVal{get{return m_newVal;}}

      public SetCrossfadeBypassValueEventArgs(bool newVal)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetCrossfadeBypassValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'Transition bypass' mode to use while performing 'Go' operations.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetTransitionBypassValueEventArgs : AllCueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      TransitionBypass m_newVal;

      public TransitionBypass NewVal { get { return m_newVal; } }

      public SetTransitionBypassValueEventArgs(TransitionBypass newVal)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetTransitionBypassValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'Group Edit Bypass' mode to use while performing 'Go' operations.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetGroupEditBypassValueEventArgs : AllCueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      bool m_newVal;
      public bool NewVal{get{return m_newVal;}}

      public SetGroupEditBypassValueEventArgs(bool newVal)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetGroupEditBypassValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'Group Edit All' mode to use while performing 'Go' operations.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetGroupEditAllValueEventArgs : AllCueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      bool m_newVal;
      public bool NewVal{get{return m_newVal;}}

      public SetGroupEditAllValueEventArgs(bool newVal)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetGroupEditAllValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'Go Bypass' mode to use while performing 'Go' operations.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetGoBypassValueEventArgs : AllCueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      bool m_newVal;
      public bool NewVal{get{return m_newVal;}}

      public SetGoBypassValueEventArgs(bool newVal)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetGoBypassValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'Scene Id Bypass' mode to use while performing 'Go' operations.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetSceneIdBypassValueEventArgs : AllCueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      bool m_newVal;
      public bool NewVal{get{return m_newVal;}}

      public SetSceneIdBypassValueEventArgs(bool newVal)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetSceneIdBypassValueEventArgs()
      {
      }
   }

   //************************************************************************************************************
   /// <summary>
   /// Set the 'SetLockMode' mode to use while performing 'Go' operations.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetLockModeValueEventArgs : AllCueCmdValueEventArgs
   {
      [DataMember]
      [ProtoMember(1)]
      int m_newVal;
      public int NewVal{get{return m_newVal;}}

      /// <summary>
      /// The value is a raw int and is not checked here.
      /// </summary>
      public SetLockModeValueEventArgs(int newVal)
      {
         m_newVal = newVal;
      }

      /// <summary>
      /// This parameterless constructor is required for Protobuf and DataContract serialization.
      /// </summary>
      public SetLockModeValueEventArgs()
      {
      }
   }
}
