/*
 * Defines the message types the assigner exchanges, each marked for both DataContractSerializer
 * and protobuf-net. AssignerArgs is event data carrying a sequence number, with negative sentinels
 * for "none" and "programmatic input", plus a surface id that neither serializer carries.
 * AssignerBatchSend wraps a list of AssignerBatchElem. AssignerBatchElem is the base of eight
 * element kinds; its KnownType and ProtoInclude attributes let either serializer rebuild the right
 * subclass from a list typed as the base. The subclasses only add handles, ids, values and
 * sequence numbers, and give ToString texts for logging; SendProxyInputBatchElem is also recycled
 * through a static memory pool.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Only SequenceNo has DataMember and ProtoMember, so a deserialized copy does not bring the
    /// sender's SurfaceId across; the receiver sees whatever value its own construction leaves.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class AssignerArgs : EventArgs, ICloneable
    {
        public const int SequenceNoStart = 2147483547;
        /// <summary>
        /// Field initializer default, so an instance that was never numbered reports -1 here.
        /// </summary>
        public const int NoSequenceNo = -1;
        /// <summary>
        /// Kept apart from NoSequenceNo, so IsProgrammaticInput can tell a deliberately marked
        /// input from one that simply has no number.
        /// </summary>
        public const int ProgrammaticInputSequenceNo = -2;

        [DataMember]
        [ProtoMember(1)]
        public int SequenceNo
        {
            get { return m_sequenceNo; }
            set { m_sequenceNo = value; }
        }

        /// <summary>
        /// Not serialized: it has no DataMember or ProtoMember attribute, unlike SequenceNo.
        /// </summary>
        public short SurfaceId
        {
            get { return m_surfaceId; }
            set { m_surfaceId = value; }
        }

        /// <summary>
        /// Overwrites any sequence number already set. The mark lasts only while SequenceNo stays
        /// -2, because IsProgrammaticInput just compares the value, so assigning a new number later
        /// clears it.
        /// </summary>
        public void MarkAsProgrammaticInput()
        {
            SequenceNo = ProgrammaticInputSequenceNo;
        }

        public bool IsProgrammaticInput => SequenceNo == ProgrammaticInputSequenceNo;

        /// <summary>
        /// Builds text such as "&lt;type name&gt; &lt;surface text&gt; SequenceNo:-1".
        /// base.ToString() supplies the runtime type name, so a subclass prints its own name.
        /// </summary>
        public override string ToString()
        {
            StringBuilder ret = new StringBuilder(base.ToString());
            ret.Append(" ");
            // The cast turns the raw short into the SurfaceId type, so that type's own text is
            // printed instead of the bare number.
            ret.Append(((SurfaceId)SurfaceId).ToString());
            ret.Append(" SequenceNo:");
            // Invariant culture makes the sentinels -1 and -2 print the same way whatever the
            // current culture is.
            ret.Append(SequenceNo.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return ret.ToString();
        }

        /// <summary>
        /// Starts as NoSequenceNo, so a new instance has "no sequence number" until a caller sets
        /// one.
        /// </summary>
        int m_sequenceNo = NoSequenceNo;
        short m_surfaceId = PRIRORA.NetworkTypes.SurfaceId.DefaultInternalIntId;

        #region Implementation of ICloneable

        /// <summary>
        /// A shallow copy. Both fields of this class are value types, so the copy is independent
        /// for them; a subclass that adds reference fields would share those objects between
        /// original and clone.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }

    /// <summary>
    /// Wraps a batch list, so the whole batch serializes as one message.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class AssignerBatchSend
    {
        /// <summary>
        /// The private field is the serialized member, so the batch survives a round trip even
        /// though Batch has no setter.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private System.Collections.Generic.List<AssignerBatchElem> m_batch;

        public System.Collections.Generic.List<AssignerBatchElem> Batch
        {
            get { return m_batch; }
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes to that list show through Batch.
        /// </summary>
        public AssignerBatchSend(System.Collections.Generic.List<AssignerBatchElem> batch)
        {
            m_batch = batch;
        }

        /// <summary>
        /// Leaves m_batch null until a serializer fills it.
        /// </summary>
        public AssignerBatchSend() { }
    }

    /// <summary>
    /// KnownType lets DataContractSerializer accept these subclasses wherever AssignerBatchElem is
    /// declared, as in the List of AssignerBatchSend. The ProtoInclude tags 100 to 107 are what
    /// protobuf-net writes to pick the subclass. Data already serialized depends on each tag
    /// keeping its type, and a new element kind needs both attributes.
    /// </summary>
    [KnownType(typeof(CreateProxyControlBatchElem))]
    [KnownType(typeof(EpireProxyControlBatchElem))]
    [KnownType(typeof(SendProxyInputBatchElem))]
    [KnownType(typeof(ReturnProxyDisplayBatchElem))]
    [KnownType(typeof(MakeAssignmentBatchElem))]
    [KnownType(typeof(ReturnNewFunctionAddedElem))]
    [KnownType(typeof(ReturnProxyPrepareAndControlInfoBatchElem))]
    [KnownType(typeof(ReturnExpiredFunctionHandleBatchElem))]
    [DataContract]
    [ProtoInclude(100, typeof(CreateProxyControlBatchElem))]
    [ProtoInclude(101, typeof(EpireProxyControlBatchElem))]
    [ProtoInclude(102, typeof(SendProxyInputBatchElem))]
    [ProtoInclude(103, typeof(ReturnProxyDisplayBatchElem))]
    [ProtoInclude(104, typeof(MakeAssignmentBatchElem))]
    [ProtoInclude(105, typeof(ReturnNewFunctionAddedElem))]
    [ProtoInclude(106, typeof(ReturnProxyPrepareAndControlInfoBatchElem))]
    [ProtoInclude(107, typeof(ReturnExpiredFunctionHandleBatchElem))]
    [ProtoContract]
    public class AssignerBatchElem
    {
        /// <summary>
        /// ProtoMember 1 here does not clash with the subclasses' member 1, because protobuf-net
        /// numbers each subtype's members in their own scope under its ProtoInclude tag.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public long AddTime { get; set; }

        public AssignerBatchElem() { }

        public override string ToString()
        {
            // AddTime is formatted with the current culture, unlike the invariant formatting in
            // AssignerArgs.ToString.
            return base.ToString() + " AddTime:" + AddTime.ToString();
        }
    }

    [DataContract]
    [ProtoContract]
    public class CreateProxyControlBatchElem : AssignerBatchElem
    {
        [DataMember]
        [ProtoMember(1)]
        public int FunctionHandle { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public NetworkTypes.FunctionId FunctionId { get; set; }

        public CreateProxyControlBatchElem(int functionHandle, NetworkTypes.FunctionId functionId)
        {
            FunctionHandle = functionHandle;
            FunctionId = functionId;
        }

        public CreateProxyControlBatchElem() { }
        
        public override string ToString()
        {
            // The ?. operator turns a null FunctionId into empty brackets, "FunctionId:[]",
            // instead of throwing.
            return base.ToString() + " FunctionHandle:" + FunctionHandle.ToString() + " FunctionId:[" + FunctionId?.ToString() + "]";
        }    
    }  
    
    [DataContract]
    [ProtoContract]
    public class EpireProxyControlBatchElem : AssignerBatchElem
    {
        [DataMember]
        [ProtoMember(1)]
        public int ControlHandle { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public int FunctionHandle { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public NetworkTypes.FunctionId FunctionId { get; set; }
        
        /// <summary>
        /// Sets all three members. The parameterless constructor leaves the handles at 0 and
        /// FunctionId null.
        /// </summary>
        public EpireProxyControlBatchElem(int controlHandle, int functionHandle, NetworkTypes.FunctionId functionId)
        {
            ControlHandle = controlHandle;
            FunctionHandle = functionHandle;
            FunctionId = functionId;
        }

        public EpireProxyControlBatchElem() { }    
        
        public override string ToString()
        {
            return base.ToString() + "ControlHandle:" + ControlHandle.ToString() +
                " FunctionHandle:" + FunctionHandle.ToString() +
                " FunctionId:[" + FunctionId?.ToString() + "]";
        }    
    }  
    
    /// <summary>
    /// Instances come from, and go back to, one static pool shared by the whole type, instead of
    /// being allocated for each input.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SendProxyInputBatchElem : AssignerBatchElem, PRIRORA.UtilsLib.MemoryPool.IMemoryPoolable
    {
        /// <summary>
        /// Static, so every SendProxyInputBatchElem anywhere in the process goes back into this
        /// single pool.
        /// </summary>
        private static readonly PRIRORA.UtilsLib.MemoryPool.MemoryPool<SendProxyInputBatchElem> s_memoryPool = new PRIRORA.UtilsLib.MemoryPool.MemoryPool<SendProxyInputBatchElem>(true);

        public static PRIRORA.UtilsLib.MemoryPool.MemoryPool<SendProxyInputBatchElem> MemoryPool => s_memoryPool;

        /// <summary>
        /// Part of IMemoryPoolable. It zeroes the handle and the inherited AddTime and drops the
        /// Value reference, so a pooled element does not keep the previous input value alive.
        /// </summary>
        public void Reset()
        {
            ControlHandle = 0;
            Value = null;
            AddTime = 0;
        }

        /// <summary>
        /// Hands this instance back to the shared static pool.
        /// </summary>
        public void Free()
        {
            MemoryPool.Free(this);
        }

        public SendProxyInputBatchElem() { }

        [DataMember]
        [ProtoMember(1)]
        public int ControlHandle { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public ValueEventArgs Value { get; set; }

        /// <summary>
        /// No constructor sets this; it stays 0 unless assigned.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public int SequenceNo { get; set; }

        public override string ToString()
        {
            return base.ToString() + " ControlHandle:" + ControlHandle.ToString() +
                " InputValue:[" + Value?.ToString() + "] Sequence No." +
                SequenceNo.ToString();
        }
    }

    [DataContract]
    [ProtoContract]
    public class MakeAssignmentBatchElem : AssignerBatchElem
    {
        public MakeAssignmentBatchElem()
        {            
        }

        [DataMember]
        [ProtoMember(1)]
        public NetworkTypes.FunctionId FunctionId { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public NetworkTypes.AssignerFunctionLocation FunctionLocation { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public NetworkTypes.ControlId ControlId { get; set; }

        public override string ToString()
        {
            // FunctionLocation is formatted directly, while FunctionId and ControlId use ?., so
            // only those two print as empty brackets when null.
            return base.ToString() + " FunctionId:[" + FunctionId?.ToString() + "] FunctionLocation:[" +
                 FunctionLocation.ToString() + "] ControlId:[" +
                 ControlId?.ToString() + "]";
        }
    }  

    /// <summary>
    /// The members are private fields with read-only properties, so only the constructor or a
    /// serializer sets them; the serializers write the fields directly.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ReturnProxyDisplayBatchElem : AssignerBatchElem
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_functionHandle;

        [DataMember]
        [ProtoMember(2)]
        private ValueEventArgs m_display;

        public int FunctionHandle
        {
            get { return m_functionHandle; }
        }

        public ValueEventArgs Display
        {
            get { return m_display; }
        }

        /// <summary>
        /// Not taken by the constructor; it stays 0 unless set after construction.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public int SequenceNo { get; set; }

        public ReturnProxyDisplayBatchElem(int functionHandle, ValueEventArgs display)
        {
            m_functionHandle = functionHandle;
            m_display = display;
        }

        public ReturnProxyDisplayBatchElem()
        {
        }

        public override string ToString()
        {
            return base.ToString() + " FunctionHandle:[" + FunctionHandle.ToString() +
                "] DisplayValue:[" + Display?.ToString() + "] Sequence No. " +
                SequenceNo.ToString();
        }
    }

    /// <summary>
    /// Like ReturnProxyDisplayBatchElem, its handles and Prepare are set only through the
    /// constructor or by a serializer writing the private fields.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ReturnProxyPrepareAndControlInfoBatchElem : AssignerBatchElem
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_functionHandle;

        [DataMember]
        [ProtoMember(2)]
        private int m_controlHandle;

        [DataMember]
        [ProtoMember(3)]
        private PrepareEventArgs m_prepare;

        public int FunctionHandle
        {
            get { return m_functionHandle; }
        }

        public int ControlHandle
        {
            get { return m_controlHandle; }
        }

        public PrepareEventArgs Prepare
        {
            get { return m_prepare; }
        }

        /// <summary>
        /// Member 4, after the three private fields, and left at 0 unless assigned.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public int SequenceNo { get; set; }

        public ReturnProxyPrepareAndControlInfoBatchElem(int functionHandle,
            int controlHandle, PrepareEventArgs prepare)
        {
            m_functionHandle = functionHandle;
            m_controlHandle = controlHandle;
            m_prepare = prepare;
        }

        public ReturnProxyPrepareAndControlInfoBatchElem()
        {
        }
        
        public override string ToString()
        {
            return base.ToString() + " FunctionHandle:" + FunctionHandle.ToString() +
                " ControlHandle:" + ControlHandle.ToString() +
                " Prepare:[" + Prepare?.ToString() + "] Sequence No. " +
                SequenceNo.ToString();
        }
    }

    /// <summary>
    /// Its only member is FunctionId, set through the property, since there is no constructor that
    /// takes it.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ReturnNewFunctionAddedElem : AssignerBatchElem
    {
        [DataMember]
        [ProtoMember(1)]
        public NetworkTypes.FunctionId FunctionId { get; set; }

        public ReturnNewFunctionAddedElem()
        {
        }

        public override string ToString()
        {
            return base.ToString() + " FunctionId:[" + FunctionId?.ToString() + "]";
        }
    }

    /// <summary>
    /// Carries a function handle and control handle pair, fixed at construction or by
    /// deserialization.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ReturnExpiredFunctionHandleBatchElem : AssignerBatchElem
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_functionHandle;

        [DataMember]
        [ProtoMember(2)]
        private int m_controlHandle;

        public int FunctionHandle
        {
            get { return m_functionHandle; }
        }

        public int ControlHandle
        {
            get { return m_controlHandle; }
        }

        public ReturnExpiredFunctionHandleBatchElem(int functionHandle,
            int controlHandle)
        {
            m_functionHandle = functionHandle;
            m_controlHandle = controlHandle;
        }

        public ReturnExpiredFunctionHandleBatchElem()
        {
        }

        public override string ToString()
        {
            return base.ToString() + " FunctionHandle:" + FunctionHandle.ToString() +
            " ControlHandle:" + ControlHandle.ToString();
        }    
    }
}
