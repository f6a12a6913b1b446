using System;
using System.IO;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    ///     Arguments (POD) passed from a client to the server instructing it to prepare a particular project for use as kind
    ///     requested.
    /// </summary>
    [DataContract]
    [ProtoContract(SkipConstructor = false, IgnoreListHandling = false, ImplicitFields = ImplicitFields.None)]
    public class ProjectCmdAssignerArgs : ValueEventArgs {
        [DataMember]
        [ProtoMember(1)]
        public ProjectCommand ProjCmd { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public string PathArgument { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string StringArgument { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public string OriginInfoStr { get; set; }
		/// <summary>
		/// Properties have public setters, so instances may change after being raised.
		/// </summary>
		public override bool CanBeConsideredImmutable => false;

        /// <summary>
        /// Origin info records the executable and local time at creation, letting the receiver
        /// identify the sender.
        /// </summary>
        public ProjectCmdAssignerArgs(ProjectCommand cmd, string pathArg) {
            ProjCmd = cmd;
            PathArgument = pathArg;

            // Will uniquely identify who generated this file without the needed to refer to enums defined elsewhere
            OriginInfoStr = $"{PRIRORA.UtilsLib.ProcessUtil.ExecutableInfoString} ({DateTime.Now})";
        }

        public ProjectCmdAssignerArgs(ProjectCommand cmd, string pathArg, string stringArg) : this(cmd, pathArg) {
            StringArgument = stringArg;
        }

        /// <summary>
        /// Parameterless constructor for serialisers; it leaves OriginInfoStr null.
        /// </summary>
        public ProjectCmdAssignerArgs() { }

        public override string ToString() {
			return base.ToString() +
				$" Cmd:{ProjCmd} Path:\"{PathArgument}\" Origin:\"{OriginInfoStr}\"";
        }
    }
}
