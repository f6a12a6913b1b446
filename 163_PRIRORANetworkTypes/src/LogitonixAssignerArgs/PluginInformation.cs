using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
    ///<summary>
    /// Encapsulates the DAW reported information about a PluginInstance. Please see OPB-11804
    /// for more information about the difference between this class, and <see cref="PluginInstance"/>
    ///</summary>
    [DataContract, ProtoContract]
    public class PluginInformation
    {
        /// <summary>
        /// Only this constructor sets DawTrackIndex. The other leaves it at 0, so DisplayIndex then
        /// falls back to PluginSlot.
        /// </summary>
        public PluginInformation(AssignerRegularity pluginRegularity, int pluginRegular, string trackName, int pluginSlot, int dawTrackIndex)
        {
            PluginRegularity = pluginRegularity;
            PluginRegular = pluginRegular;
            TrackName = trackName;
            PluginSlot = pluginSlot;
            DawTrackIndex = dawTrackIndex;
        }

        public PluginInformation(RegularAndRegularity pluginRegularAndRegularity, string trackName, int pluginSlot)
        {
            PluginRegularity = pluginRegularAndRegularity.Regularity;
            PluginRegular = pluginRegularAndRegularity.Regular;
            TrackName = trackName;
            PluginSlot = pluginSlot;
        }

        public PluginInformation() { }

        /// <summary>
        /// The setters are private, and the protobuf and data-contract serialisers fill these
        /// values after construction.
        /// </summary>
        [DataMember, ProtoMember(1)]
        public AssignerRegularity PluginRegularity { get; private set; }

        [DataMember, ProtoMember(2)]
        public int PluginRegular { get; private set; }

        /// <summary>
        /// Name of the track that the plugin is hosted on. NOTE: This can sometimes include
        /// the name of the track output device - i.e. "TrackName->DeviceName". This has not yet
        /// been observed with DAWs other than ProTools.
        /// </summary>
        [DataMember, ProtoMember(3)]
        public string TrackName { get; private set; }

        [DataMember, ProtoMember(4)]
        public int PluginSlot { get; private set; }

        /// <summary>
        /// Most DAWs report that each track in the DAW has an assigned number, this is that number
        /// Of course, protools does something odd and provides the plugin slot instead, so we cope
        /// with it!
        /// </summary>
        [DataMember, ProtoMember(5)]
        public int DawTrackIndex { get; private set; }

        public int DisplayIndex
        {
            get
            {
                // A track index of 0 or below counts as not reported. In that case the plugin slot
                // is shown instead, so for example index 0 with slot 3 gives 3.
                return DawTrackIndex > 0 ? DawTrackIndex : PluginSlot;
            }
        }

        public bool Equals(PluginInformation other)
        {
            if (other == null)
                return false;
            // Only exact types compare equal, so a subclass never equals a base instance.
            if (other.GetType() != GetType())
            {
                return false;
            }
            return PluginRegularity.Equals(other.PluginRegularity) && PluginRegular.Equals(other.PluginRegular) && Equals(TrackName, other.TrackName) && PluginSlot.Equals(other.PluginSlot) && DawTrackIndex.Equals(other.DawTrackIndex);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;
            return Equals(obj as PluginInformation);
        }

        public override int GetHashCode()
        {
            var hashCode = TrackName?.GetHashCode() ?? 0;
            // C# binds + before << and ^, so this shifts by sums of the fields, not the layout the
            // spacing suggests. Equal objects still get equal hashes, because every field used
            // here is compared in Equals.
            return (int)PluginRegularity << 20 + PluginRegular << 10 + PluginSlot + DawTrackIndex ^ hashCode;
        }

        public override string ToString()
        {
            return $"[{PluginRegularity} {PluginRegular} '{TrackName}' {PluginSlot}]";
        }
    }

    /// <summary>
    /// Convenience conversions from plugin info to the regularity and regular event value.
    /// </summary>
    public static class PluginInformationEx
    {
        public static RegularityRegularValueEventArgs GetValueEventArgs(this PluginInformation info)
        {
            return new RegularityRegularValueEventArgs(info.PluginRegularity, info.PluginRegular);
        }

        public static List<RegularityRegularValueEventArgs> GetValueEventArgsList(this List<PluginInformation> infos)
        {
            // A null list throws here. The result has one entry per plugin, in the same order.
            return infos.ConvertAll(i => i.GetValueEventArgs());
        }

        public static string GetNameAndPosStr(this PluginInformation info)
        {
            return $"[{info.TrackName} {info.DisplayIndex}]";
        }
    }
}
