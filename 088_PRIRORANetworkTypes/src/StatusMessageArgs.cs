/*
 * Defines a serializable family of status messages: an abstract base that holds the text, a
 * display duration, a Guid id and the creation time, with concrete subtypes for info, warning,
 * error, debug, debug-error and acknowledge messages. The attributes on the base let both
 * serializers read any subtype through the base type. Warning and acknowledge messages accept an
 * existing id, while the others always get a new one. StatusMessageDurationHelper turns a duration
 * into seconds and falls back to Standard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using Options;
using ProtoBuf;
using PRIRORA.NetworkTypes.MsgAssignerArgs;
using PRIRORA.Severity;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Each subtype is listed both as a KnownType for DataContract serialization and under a fixed
    /// ProtoInclude tag from 100 up, clear of the base member numbers 1–4; changing a tag breaks
    /// reading messages already serialized.
    /// </summary>
    [KnownType(typeof (InfoMsgEventArgs))]
    [KnownType(typeof (WarningMsgEventArgs))]
    [KnownType(typeof (ErrorMsgEventArgs))]
    [KnownType(typeof (DebugMsgEventArgs))]
    [KnownType(typeof (DebugErrorMsgEventArgs))]
    [KnownType(typeof (AcknowledgeMsgEventArgs))]
    [KnownType(typeof (StatusMessageDuration))]
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof (InfoMsgEventArgs))]
    [ProtoInclude(101, typeof (WarningMsgEventArgs))]
    [ProtoInclude(102, typeof (ErrorMsgEventArgs))]
    [ProtoInclude(103, typeof (DebugMsgEventArgs))]
    [ProtoInclude(104, typeof (DebugErrorMsgEventArgs))]
    [ProtoInclude(105, typeof (AcknowledgeMsgEventArgs))]
    [ProtoInclude(106, typeof (StatusMessageDuration))]
    public abstract class MsgEventArgs : EventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private string m_message;

        [DataMember]
        [ProtoMember(2)]
        private StatusMessageDuration m_duration;

        [DataMember]
        [ProtoMember(3)]
        private Guid m_id;

        [DataMember]
        [ProtoMember(4)]
        private DateTime m_timestamp;

        /// <summary>
        /// A default Guid means no id was supplied, so a fresh one is generated; any other value,
        /// such as the id of an earlier message, is kept as given.
        /// </summary>
        protected MsgEventArgs(string msg, StatusMessageDuration duration = StatusMessageDuration.Standard,
                               Guid messageId = default(Guid))
        {
            m_message = msg;
            m_duration = duration;
            // The message ID is used to acknowledge that a message has been seen.
            m_id = messageId == default(Guid) ? Guid.NewGuid() : messageId;
            // Local time at construction; the protected parameterless constructor does not set it,
            // so a deserialized message keeps the serialized timestamp.
            m_timestamp = DateTime.Now;
        }

        public string Message
        {
            get { return m_message; }
        }

        public StatusMessageDuration Duration
        {
            get { return m_duration; }
        }

        public Guid Id
        {
            get { return m_id; }
        }

        public DateTime Timestamp
        {
            get { return m_timestamp; }
        }

        // Protobuf
        protected MsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class InfoMsgEventArgs : MsgEventArgs
    {
        /// <summary>
        /// Passes no id, so every info message gets a new Guid; the same holds for error, debug and
        /// debug-error messages.
        /// </summary>
        public InfoMsgEventArgs(string msg, StatusMessageDuration duration = StatusMessageDuration.Standard)
            : base(msg, duration)
        {
        }

        // Protobuf
        public InfoMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class WarningMsgEventArgs : MsgEventArgs
    {
        /// <summary>
        /// Accepts an id so that a warning can reuse a known Guid instead of a fresh one.
        /// </summary>
        public WarningMsgEventArgs(string msg, StatusMessageDuration duration = StatusMessageDuration.Standard, Guid messageId = default(Guid))
            : base(msg, duration, messageId)
        {
        }

        // Protobuf
        public WarningMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class ErrorMsgEventArgs : MsgEventArgs
    {
        public ErrorMsgEventArgs(string msg, StatusMessageDuration duration = StatusMessageDuration.Standard) : base(
            msg, duration)
        {
        }

        // Protobuf
        public ErrorMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class DebugMsgEventArgs : MsgEventArgs
    {
        public DebugMsgEventArgs(string msg, StatusMessageDuration duration = StatusMessageDuration.Standard)
            : base(msg, duration)
        {
        }

        // Protobuf
        public DebugMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class DebugErrorMsgEventArgs : MsgEventArgs
    {
        public DebugErrorMsgEventArgs(string msg, StatusMessageDuration duration = StatusMessageDuration.Standard)
            : base(msg, duration)
        {
        }

        // Protobuf
        public DebugErrorMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class AcknowledgeMsgEventArgs : MsgEventArgs
    {
        /// <summary>
        /// Sends an empty message; when no id is given, a new Guid is generated instead of one from
        /// an existing message.
        /// </summary>
        public AcknowledgeMsgEventArgs(Guid messageId = default(Guid))
            : base(string.Empty, StatusMessageDuration.Standard, messageId)
        {
        }
        
        // Protobuf
        public AcknowledgeMsgEventArgs()
        {
        }
    }

    /// <summary>
    /// Extension helpers that turn a StatusMessageDuration into seconds through a fixed lookup
    /// table.
    /// </summary>
    public static class StatusMessageDurationHelper
    {

        /// <summary>
        /// Emits only warnings and more severe events, which covers the missing-entry warning
        /// below.
        /// </summary>
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("StatusMessageDurationHelper", SourceLevels.Warning);

        /// <summary>
        /// Standard must stay in this table: GetDefaultMessgeDurationInSeconds looks it up through
        /// GetDurationInSeconds, and without Standard the two methods would call each other without
        /// end.
        /// </summary>
        static readonly Dictionary<StatusMessageDuration, int> s_durationMap =
            new Dictionary<StatusMessageDuration, int>
            {
                {StatusMessageDuration.Persistent, 0},
                {StatusMessageDuration.Short, 5},
                {StatusMessageDuration.Standard, 15},
                {StatusMessageDuration.Long, 25}
            };

        public static int GetDurationInSeconds(this StatusMessageDuration duration)
        {
            if (s_durationMap.TryGetValue(duration, out int seconds))
                return seconds;

            // An unmapped value, such as an integer cast outside the enum, is logged and falls
            // back to the Standard duration of 15 seconds.
            s_trace.TraceEvent(TraceEventType.Warning, 0, "Could not find StatusMessageDuration {0}", duration);
            return GetDefaultMessgeDurationInSeconds();
        }

        public static int GetDefaultMessgeDurationInSeconds()
        {
            return GetDurationInSeconds(StatusMessageDuration.Standard);
        }
    }
}
