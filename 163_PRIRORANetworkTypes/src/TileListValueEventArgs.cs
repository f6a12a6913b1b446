/*
 * Wraps a list of TileValueEventArgs so they can be sent as one message. Show prints a count
 * header, then each tile's own Show output, to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class TileListValueEventArgs : ValueEventArgs
    {
        public TileListValueEventArgs()
        {
            // Starting with an empty list means Show prints a count of 0 instead of failing when
            // no tiles were added.
            TileList = new List<TileValueEventArgs>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<TileValueEventArgs> TileList
        {
            get { return m_tileList; }
            set { m_tileList = value; }
        }

        private List<TileValueEventArgs> m_tileList;

        public void Show()
        {
            Console.WriteLine("Tile List ({0} tiles):", TileList.Count);

            foreach (TileValueEventArgs tile in TileList)
            {
                tile.Show();
            }            
        }
    }
}
