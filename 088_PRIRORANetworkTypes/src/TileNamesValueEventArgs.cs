using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// A class to attach tile names to. This is used to send a list of tiles with their
    /// tile Ids (locations) and their friendly serial numbers.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class TileNamesValueEventArgs:ValueEventArgs
    {
        private List<Tuple<int, string>> m_tiles;

        public override bool CanBeConsideredImmutable => false;

        /// <summary>
        /// Per the summary, Item1 is the tile id and Item2 its serial.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public List<Tuple<Int32, string>> Tiles
        {
            get { return m_tiles; }
            set { m_tiles = value; }
        }

        /// <summary>
        /// The list is stored as given, not copied.
        /// </summary>
        public TileNamesValueEventArgs(List<Tuple<Int32, string>> tiles)
        {
            Tiles = tiles;
        }

        public TileNamesValueEventArgs()
        {
            Tiles = new List<Tuple<int, string>>();
        }
    }
}
