/*
 * Carries one progress report for a data backup as a value event, serializable by both the
 * data-contract serializer and protobuf with members tagged 1 to 4. Callers build it with the
 * four-argument constructor or take the None shortcut, and the private setters are filled only
 * there. The parameterless constructor gives serializers an empty instance to fill.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.DataBackup {
    [DataContract]
    [ProtoContract]
    public class BackupDataProgressValueEventArgs : ValueEventArgs {
        [DataMember]
        [ProtoMember( 1 )]
        public Guid Id { get; private set; }

        [DataMember]
        [ProtoMember( 2 )]
        public float Progress { get; private set; }

        [DataMember]
        [ProtoMember( 3 )]
        public string StatusMessage { get; private set; }

        [DataMember]
        [ProtoMember( 4 )]
        public bool? FinishStatus { get; private set; }

        public BackupDataProgressValueEventArgs() {}

        /// <summary>
        /// Builds a new instance on every read, with an empty id, zero progress, and a null message
        /// and status, so each caller gets its own object.
        /// </summary>
        public static BackupDataProgressValueEventArgs None =>
            new BackupDataProgressValueEventArgs( Guid.Empty, 0f, null, null );

        public BackupDataProgressValueEventArgs( Guid id, float progressAmount, string statusMessage, bool? finishStatus ) {
            Id = id;
            Progress = progressAmount;
            StatusMessage = statusMessage;
            FinishStatus = finishStatus;
        }

        public override string ToString() {
            // A null FinishStatus prints as the word null, so a report with no finish status ends
            // in Status=null.
            return string.Format( "{0} Progress={1} Msg=\"{2}\" Status={3}", Id, Progress, StatusMessage,
                                  FinishStatus.HasValue ? FinishStatus.Value.ToString() : "null" );
        }
    }
}
