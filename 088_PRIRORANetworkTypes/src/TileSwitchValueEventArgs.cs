using System;
using System.Runtime.Serialization;
using ProtoBuf;
// ReSharper disable InconsistentNaming

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// A switch event that also records the id of the tile it came from.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class TileSwitchValueEventArgs : SwitchValueEventArgs
    {
        /// <summary>
        /// Info on the tile where the switch originated.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly TileInfo m_originatingTileInfo;
        public TileInfo OriginatingTileInfo
        {
            get { return m_originatingTileInfo; }
        }

        public TileSwitchValueEventArgs(SwitchEventType switchValue, Int32 originatingTileId)
            : base(switchValue)
        {
            // A readonly field is set only here in code; deserializers write it directly.
            m_originatingTileInfo = new TileInfo(originatingTileId);
        }

        //  Must have default ctor for DataContract.
        public TileSwitchValueEventArgs(){}

        public override string ToString()
        {
            // The default constructor leaves the tile info null, so "?." leaves an empty tail
            // instead of throwing.
            return base.ToString() + " " + OriginatingTileInfo?.ToString();
        }

        /// <summary>
        /// Tile info for a know tile.
        /// </summary>
        [DataContract]
        [ProtoContract]
        public class TileInfo
        {
            [DataMember]
            [ProtoMember(1)]
            private Int32 m_tileId;
            public Int32 TileId
            {
                get { return m_tileId; }
                private set { m_tileId = value; }
            }

            public TileInfo(Int32 tileId)
            {
                TileId = tileId;
            }

            //  Must have default ctor for DataContract.
            public TileInfo(){}

            /// <summary>
            /// Returns the tileId as a decimal string.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Invariant culture keeps the id free of locale grouping.
                return TileId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
         }
    }
}
