/*
 * Wraps a list of tile descriptions as one value event. Show prints the tile count and then calls
 * each tile's own Show, so derived tile types add their extra lines.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class TileListValueEventArgs : ValueEventArgs
    {
        private List<TileValueEventArgs> m_tileList;
        public override bool CanBeConsideredImmutable => false;
        [DataMember]
        [ProtoMember(1)]
        public List<TileValueEventArgs> TileList
        {
            get { return m_tileList; }
            private set { m_tileList = value; }
        }

        /// <summary>
        /// The list is stored by reference. Show requires it to be non-null.
        /// </summary>
        public TileListValueEventArgs(List<TileValueEventArgs> tileList)
        {
            TileList = tileList;
        }

        public TileListValueEventArgs()
        {
            // An empty list makes Show print a count of 0 and no tiles.
            TileList = new List<TileValueEventArgs>();
        }

        public void Show()
        {
            Console.WriteLine("Tile List ({0} tiles):", TileList.Count);
            foreach (TileValueEventArgs tileInfo in TileList)
            {
                tileInfo.Show();
            }
        }
    }
}
