/*
 * Carries a list of per-drive capacity and free-space figures as an event argument that
 * protobuf-net and the data contract serializer can send.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// Class used to update the drive space shown on the screen.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class DriveSpaceInfoValueEventArgs : ValueEventArgs {
        
        [ProtoContract]
        [DataContract]
        public class DriveSpaceInfo {
            #region Properties - default 
            // ReSharper disable UnusedAutoPropertyAccessor.Global
            [ProtoMember (1)][DataMember] public string DriveName { get; set; }
            [ProtoMember (2)][DataMember] public long DriveCapacity { get; set; }
            [ProtoMember (3)][DataMember] public long DriveAvailableSpace { get; set; }
            // ReSharper restore UnusedAutoPropertyAccessor.Global
            #endregion
        }

        /// <summary>
        /// Returns false; the list in DriveSpaceInfos can still be changed after construction.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        /// <summary>
        /// Keeps the caller's list itself, so later changes the caller makes to it show up here.
        /// </summary>
        public DriveSpaceInfoValueEventArgs (List<DriveSpaceInfo> infos)
        {
            DriveSpaceInfos = infos;
        }

        /// <summary>
        /// Parameterless constructor for deserialization; it starts with an empty list rather than
        /// null.
        /// </summary>
        public DriveSpaceInfoValueEventArgs ()
        {
            DriveSpaceInfos = new List<DriveSpaceInfo>();
        }

        #region Properties - default
        [ProtoMember (1)][DataMember] public List<DriveSpaceInfo> DriveSpaceInfos { get; private set; }
        #endregion
    }
}
