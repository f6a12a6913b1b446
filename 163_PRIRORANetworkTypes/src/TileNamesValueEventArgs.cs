using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class TileNamesValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Keeps the caller's list. The tuple pairs are a tile id and the text drawn for it.
        /// </summary>
        public TileNamesValueEventArgs(List<Tuple<int, string>> tiles)
        {
            Tiles = tiles;
        }

        /// <summary>
        /// Empty list for deserialization and for a message with no tiles.
        /// </summary>
        public TileNamesValueEventArgs()
        {
            Tiles = new List<Tuple<int, string>>();
        }

        /// <summary>
        /// List of tiles used by the iGUI. The id is the unique identifying key. 
        /// The string is the text that will be drawn on the screen in the iGUI.
        /// Only master tiles are in the list. 
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public List<Tuple<int, string>> Tiles
        {
            get { return m_tiles; }
            set { m_tiles = value; }
        }
        private List<Tuple<int, string>> m_tiles;
    }
}
