/*
 * Defines a message record holding text, a display duration, an identifier and a creation time,
 * plus subtypes that differ only in their type, which marks the message kind. The KnownType and
 * ProtoInclude lists let DataContract and protobuf-net restore the concrete subtype from a
 * base-typed field, with tags 100 to 106 marking each one on the wire. A static helper turns a
 * duration value into seconds through a fixed table.
 */
namespace PRIRORA.NetworkTypes
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    using ProtoBuf;

    /// <summary>
    /// A new subtype needs a tag not yet in this list; changing an existing tag stops messages
    /// written with it from being read as that subtype.
    /// </summary>
    [KnownType(typeof(StatusMsgEventArgs))]
    [ProtoInclude(100, typeof(StatusMsgEventArgs))]
    [KnownType(typeof(WarningMsgEventArgs))]
    [ProtoInclude(101, typeof(WarningMsgEventArgs))]
    [KnownType(typeof(ErrorMsgEventArgs))]
    [ProtoInclude(102, typeof(ErrorMsgEventArgs))]
    [KnownType(typeof(DebugMsgEventArgs))]
    [ProtoInclude(103, typeof(DebugMsgEventArgs))]
    [KnownType(typeof(DebugErrorMsgEventArgs))]
    [ProtoInclude(104, typeof(DebugErrorMsgEventArgs))]
    [KnownType(typeof(AcknowledgeMsgEventArgs))]
    [ProtoInclude(105, typeof(AcknowledgeMsgEventArgs))]
    [KnownType(typeof(MsgAssignerArgs.StatusMessageDuration))]
    [ProtoInclude(106, typeof(MsgAssignerArgs.StatusMessageDuration))]
    [ProtoContract]
    [DataContract]
    public class MsgEventArgs : EventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private string m_message;

        [ProtoMember(2)]
        [DataMember]
        private MsgAssignerArgs.StatusMessageDuration m_duration;

        [ProtoMember(3)]
        [DataMember]
        private Guid m_id;

        [ProtoMember(4)]
        [DataMember]
        private DateTime m_timestamp;

        /// <summary>
        /// Guid.Empty, the default, stands for no id given and is swapped for a fresh Guid, so an
        /// instance built here never has an empty id. The timestamp is local time at construction.
        /// </summary>
        public MsgEventArgs(string msg, MsgAssignerArgs.StatusMessageDuration duration = MsgAssignerArgs.StatusMessageDuration.Standard, Guid messageId = default(Guid))
        {
            this.m_message = msg;
            this.m_duration = duration;
            this.m_id = messageId == default(Guid) ? Guid.NewGuid() : messageId;
            this.m_timestamp = DateTime.Now;
        }

        // Needed for serialization
        protected MsgEventArgs() {}

        public string Message { get { return this.m_message; } }
        public MsgAssignerArgs.StatusMessageDuration Duration { get { return this.m_duration; } }
        public Guid Id { get { return this.m_id; } }
        public DateTime Timestamp { get { return m_timestamp; } }
    }

     [DataContract]
     [ProtoContract]
    public class StatusMsgEventArgs : MsgEventArgs
    {
        /// <summary>
        /// Like the error and debug kinds, this passes no id, so each instance receives a new Guid;
        /// only the warning and acknowledgement kinds accept one.
        /// </summary>
        public StatusMsgEventArgs(string msg, MsgAssignerArgs.StatusMessageDuration duration = MsgAssignerArgs.StatusMessageDuration.Standard)
            : base(msg, duration)
        {
        }

        /// <summary>
        /// Left for serializers; the fields stay at their defaults until filled.
        /// </summary>
        public StatusMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class WarningMsgEventArgs : MsgEventArgs
    {
        public WarningMsgEventArgs(string msg, MsgAssignerArgs.StatusMessageDuration duration = MsgAssignerArgs.StatusMessageDuration.Standard, Guid messageId = default(Guid))
            : base(msg, duration, messageId)
        {
        }

        public WarningMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class ErrorMsgEventArgs : MsgEventArgs
    {
        public ErrorMsgEventArgs(string msg, MsgAssignerArgs.StatusMessageDuration duration = MsgAssignerArgs.StatusMessageDuration.Standard)
            : base(msg, duration)
        {
        }

        public ErrorMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class DebugMsgEventArgs : MsgEventArgs
    {
        public DebugMsgEventArgs(string msg, MsgAssignerArgs.StatusMessageDuration duration = MsgAssignerArgs.StatusMessageDuration.Standard)
            : base(msg, duration)
        {
        }

        public DebugMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class DebugErrorMsgEventArgs : MsgEventArgs
    {
        public DebugErrorMsgEventArgs(string msg, MsgAssignerArgs.StatusMessageDuration duration = MsgAssignerArgs.StatusMessageDuration.Standard)
            : base(msg, duration)
        {
        }

        public DebugErrorMsgEventArgs()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class AcknowledgeMsgEventArgs : MsgEventArgs
    {
        /// <summary>
        /// Carries an empty message and the Standard duration, so the id is its only content.
        /// </summary>
        public AcknowledgeMsgEventArgs(Guid messageId = default(Guid))
            : base(String.Empty, MsgAssignerArgs.StatusMessageDuration.Standard, messageId)
        {
        }

        public AcknowledgeMsgEventArgs()
        {
        }
    }

    public static class StatusMessageDurationHelper
    {
        private static readonly PRIRORA.Severity.SeverityTraceSource s_trace =
           new PRIRORA.Severity.SeverityTraceSource("StatusMessageDurationHelper", SourceLevels.Warning);

        /// <summary>
        /// Persistent maps to 0, Short to 5, Standard to 15 and Long to 25 seconds. Standard must
        /// stay in the table, because the fallback path looks it up again.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<MsgAssignerArgs.StatusMessageDuration, int>
            s_durationMap =
                new System.Collections.Generic.Dictionary<MsgAssignerArgs.StatusMessageDuration, int>
                {
                    { MsgAssignerArgs.StatusMessageDuration.Persistent, 0 },
                    { MsgAssignerArgs.StatusMessageDuration.Short, 5 },
                    { MsgAssignerArgs.StatusMessageDuration.Standard, 15 },
                    { MsgAssignerArgs.StatusMessageDuration.Long, 25 }
                };

        /// <summary> Gets the durationInSeconds of the status message in seconds </summary>
        public static int GetDurationInSeconds(this MsgAssignerArgs.StatusMessageDuration duration)
        {
            int val;
            // On a miss, such as a value cast from an integer outside the enum, a warning is
            // traced and the Standard value, 15, is returned.
            if (s_durationMap.TryGetValue(duration, out val))
            {
                return val;
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Could not find StatusMessageDuration {0}", duration);
            }
            return GetDefaultMessgeDurationInSeconds();
        }

        public static int GetDefaultMessgeDurationInSeconds()
        {
            // Resolves through the table like any other value; with Standard present this returns
            // 15 without reaching the warning path.
            return GetDurationInSeconds(MsgAssignerArgs.StatusMessageDuration.Standard);
        }

    }
}
