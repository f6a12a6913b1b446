/*
 * Carries a preset command with a file path, an optional command argument and a string argument,
 * stamped with where and when it was created. Both building constructors set OriginInfoStr from
 * the executable info and the local time, while the parameterless one leaves every property for
 * the serializer to fill.
 */
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class PresetCmdAssignerArgs : ValueEventArgs
    {
        /// <summary>
        /// Returns false because every property has a public setter.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        

        public PresetCmdAssignerArgs(PresetCommand cmd, string filepath, PresetCommandArg presetCommand, string stringArg = "")
        {
            PresetCmd = cmd;
            PathArgument = filepath;
            CommandArg = presetCommand;
            StringArgument = stringArg;
            // Produces text of the form "<executable info> (<local date and time>)", with the date
            // formatted by the current culture.
            OriginInfoStr = string.Format("{0} ({1})", ProcessUtil.ExecutableInfoString, System.DateTime.Now) ;
        }

        /// <summary>
        /// Leaves CommandArg at its default value.
        /// </summary>
        public PresetCmdAssignerArgs(PresetCommand cmd, string filePath, string stringArg)
        {
            PresetCmd = cmd;
            PathArgument = filePath;
            StringArgument = stringArg;
            OriginInfoStr = string.Format("{0} ({1})", ProcessUtil.ExecutableInfoString, System.DateTime.Now);
        }

        // Protobuf
        public PresetCmdAssignerArgs()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public PresetCommand PresetCmd { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public string PathArgument { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string StringArgument { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public PresetCommandArg CommandArg { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public string OriginInfoStr { get; set; }
    }
}
