/*
 * Holds a list of layer names plus a selected layer index. The list is mutable, so the type
 * reports that it is not immutable and its Clone copies the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class LayerCueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// False because LayerNames is a settable, mutable list.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;
        [DataMember]
        [ProtoMember(1)]
        public List<string> LayerNames {get; set;}
        [DataMember]
        [ProtoMember(2)]
        public int SelectedLayer{get;set;}
        public LayerCueEventArgs(List<string> layerNames, int selectedLayer)
        {
            // The caller's list is stored by reference, so later changes to it show through this
            // object.
            LayerNames = layerNames;
            SelectedLayer = selectedLayer;
        }
        public LayerCueEventArgs()
        {
            LayerNames = new List<string>();
        }

        /// <summary>
        /// The clone starts from base.Clone and is then given a new list holding the same strings.
        /// Adding to or removing from either list leaves the other alone. LayerNames must not be
        /// null here.
        /// </summary>
        public override object Clone()
        {
            object res = base.Clone();
            LayerCueEventArgs lcresult = res as LayerCueEventArgs;
            lcresult.LayerNames = new List<string>(LayerNames.Count);
            LayerNames.ForEach(item =>
            {
                lcresult.LayerNames.Add(item);
            });
            return lcresult;
        }

        public override string ToString()
        {
            return base.ToString() + " " + SelectedLayer.ToString() + " " + LayerNames.AsString();
        }
    }
}
