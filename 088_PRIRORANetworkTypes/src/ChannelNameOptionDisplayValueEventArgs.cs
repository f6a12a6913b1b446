/*
 * Extends the long and short name display args with five channel label strings and returns one of
 * them for a ChannelNameOption value. The copy constructor seeds only the base names, so a caller
 * builds an instance from existing NameDisplayValueEventArgs, then fills the labels through their
 * public setters, and GetName reads back the label that matches the chosen option.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class ChannelNameOptionDisplayValueEventArgs : NameDisplayValueEventArgs
    {
        /// <summary>
        /// Returns false since every label property here has a public setter and can change after
        /// construction.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        // Protobuf
        public ChannelNameOptionDisplayValueEventArgs()
        {
        }

        /// <summary>
        /// Copies only the long and short name fields of the base. FormatCompString and the label
        /// properties are not copied.
        /// </summary>
        public ChannelNameOptionDisplayValueEventArgs(NameDisplayValueEventArgs baseClassArgs)
            : base(baseClassArgs.LongNameEditStatus, baseClassArgs.LongName, baseClassArgs.ShortNameEditStatus,
                   baseClassArgs.ShortName)
        {
        }

        /// <summary>
        /// Protobuf numbers 1–5 here belong to this subtype's own message, reached through the
        /// base's ProtoInclude tag 100, so they do not clash with the base's fields 1–5; they must
        /// stay fixed for data already serialized.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public string UserLabel { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public string InheritedLabel { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string IoLogicalDevice { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public string IoPhysicalDevice { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public string PathNumber { get; set; }

        public string GetName(ChannelNameOption option)
        {
            switch (option)
            {
                case ChannelNameOption.UserLabel:
                    return UserLabel;

                case ChannelNameOption.InheritedLabel:
                    return InheritedLabel;

                case ChannelNameOption.IoLogicalDevice:
                    return IoLogicalDevice;

                case ChannelNameOption.IoPhysicalDevice:
                    return IoPhysicalDevice;

                case ChannelNameOption.PathNumber:
                    return PathNumber;

                // Any option value outside the five handled cases throws NotImplementedException
                // instead of returning null.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
