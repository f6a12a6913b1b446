/*
 * Two specialisations of the remote project request: one adds a server job id, a progress
 * percentage and a request status, the other adds notes text for notes updates. The status class
 * extends the base equality to its own fields and mixes them into the hash, while the notes class
 * keeps the base equality and hash, so notes never affect either.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;
using RemoteRequestStatus = PRIRORA.NetworkTypes.DirectData.RequestStatus;

namespace PRIRORA.NetworkTypes.Project.Remote
{
    [DataContract]
    [ProtoContract]
    public class RemoteProjectRequestAndStatusValueEventArgs : RemoteProjectRequestValueEventArgs
    {
        /// <summary>
        /// Returns a new object on every read, built by the parameterless constructor, so it has
        /// the base None operation, Guid.Empty and zero job id and progress.
        /// </summary>
        public static RemoteProjectRequestAndStatusValueEventArgs None { get { return new RemoteProjectRequestAndStatusValueEventArgs(); } }

        /// <summary>
        /// The first six arguments go to the base constructor unchanged; progress is stored as
        /// ProgressPercent with no range check.
        /// </summary>
        public RemoteProjectRequestAndStatusValueEventArgs(RemoteOperationType type, string pathToFile, string fileName, string dirPath, string endpointStr, Guid requestGuid, int serverJobId, int progress, RemoteRequestStatus status)
            : base(type, pathToFile, fileName, dirPath, endpointStr, requestGuid)
        {
            ServerJobId = serverJobId;
            ProgressPercent = progress;
            Status = status;
        }

        //for protobuf
        public RemoteProjectRequestAndStatusValueEventArgs()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public int ServerJobId { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public int ProgressPercent { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public RemoteRequestStatus Status { get; private set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as RemoteProjectRequestAndStatusValueEventArgs);
        }

        public bool Equals(RemoteProjectRequestAndStatusValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            // base.Equals here binds to the typed base overload, which repeats the null and type
            // checks and then compares the six base fields.
            return base.Equals(other)
                && ServerJobId.Equals(other.ServerJobId)
                && ProgressPercent.Equals(other.ProgressPercent)
                && Status.Equals(other.Status);
        }

        public override int GetHashCode()
        {
            // The base hash is the Guid hash; for example job id 0 and progress 0 give 37 ^ 0 ^ 0
            // = 37, and a Status whose integer is 0 gives 0 ^ 37 = 37, so the result is the Guid
            // hash times 1369, wrapping on overflow in an unchecked context.
            return base.GetHashCode() * (37 ^ ProgressPercent ^ ServerJobId) * ((int)Status ^ 37);
        }

        public override string ToString()
        {
            // Includes job id, progress and status but, like the base text, not FileName or
            // DirectoryPath.
            return string.Format("{0} {1} {2} {3} {4} {5} {6}", RemoteOperationType, ServerJobId, RequestGuid, FileFullPath, RemoteEndpointStr, ProgressPercent, Status);
        }
    }

    [DataContract]
    [ProtoContract]
    public class RemoteProjectNotesUpdateRequestValueEventArgs : RemoteProjectRequestValueEventArgs
    {
        public RemoteProjectNotesUpdateRequestValueEventArgs(RemoteOperationType type, string pathToFile, string fileName, string dirPath, string endpointStr, Guid requestGuid, string notes)
            : base(type, pathToFile, fileName, dirPath, endpointStr, requestGuid)
        {
            // Only this constructor checks that the type is UpdateNotes; the parameterless one
            // leaves the base default of None.
            PriroraAssert.Assert(type == RemoteOperationType.UpdateNotes, "Bad type!");
            Notes = notes;
        }

        //for protobuf
        public RemoteProjectNotesUpdateRequestValueEventArgs()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public string Notes { get; private set; }

        public override string ToString()
        {
            // A null Notes adds nothing after the label, since string concatenation treats null as
            // empty.
            return base.ToString() + " Notes: " + Notes;
        }
    }
}
