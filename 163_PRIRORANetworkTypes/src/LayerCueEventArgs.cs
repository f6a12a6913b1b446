/*
 * Carries a list of layer names plus the index of the selected layer. Clone gives the copy its own
 * names list, and ToString appends the index and then the names formatted by AsString.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;


namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class LayerCueEventArgs : ValueEventArgs
    {
        public LayerCueEventArgs(List<string> layerNames, int selectedLayer)
        {
            LayerNames = layerNames;
            SelectedLayer = selectedLayer;
        }

        /// <summary>
        /// Starts with an empty list so that Clone and ToString can read LayerNames without a null
        /// check; SelectedLayer stays 0.
        /// </summary>
        public LayerCueEventArgs()
        {
            LayerNames = new List<string>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<string> LayerNames { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public int SelectedLayer { get; set; }

        /// <summary>
        /// Replacing LayerNames with a new list means adding or removing names on the clone leaves
        /// this instance's list untouched; the strings themselves are shared, which is harmless
        /// because strings are immutable.
        /// </summary>
        public override object Clone()
        {
            var result = base.Clone() as LayerCueEventArgs;

            result.LayerNames = new List<string>(LayerNames.Count);
            LayerNames.ForEach(item => result.LayerNames.Add(item));

            return result;
        }

        public override string ToString()
        {
            return base.ToString() + " " + SelectedLayer.ToString() + " " + LayerNames.AsString(section: true);
        }
    }
}
