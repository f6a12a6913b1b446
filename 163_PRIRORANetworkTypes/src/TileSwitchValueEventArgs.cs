using System.Globalization;
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
// -----------------------------------------------------------------------------
//
// TileSwitchValueEventArgs.cs
//
// This class is used to send/receive a single switch value over the 
// network and through the event bus while still incorporating the 
// switch event type and the event bus counter from the base class. The 
// inclusion of the switch event type allows multiple event buses to
// exist for different types of switches.
//
// One ValueType (switch value), one TileId, event counter.
//
// -----------------------------------------------------------------------------


    [DataContract]
    [ProtoContract]
    public class TileSwitchValueEventArgs : SwitchValueEventArgs
    {
        /// <summary>
        /// The id is wrapped in TileInfo so it is serialized as a nested message in field 1 of this
        /// type.
        /// </summary>
        public TileSwitchValueEventArgs(SwitchEventType switchValue, int originatingTileId)
            : base(switchValue)
        {
            m_originatingTileInfo = new TileInfo(originatingTileId);
        }

        /// <summary>
        /// Used only by the serializers. Until deserialization fills it, OriginatingTileInfo is
        /// null and ToString prints only the base text.
        /// </summary>
        public TileSwitchValueEventArgs()
        {
        }

        public TileInfo OriginatingTileInfo
        {
            get
            {
                return m_originatingTileInfo;
            }
        }

        /// <summary>
        /// Readonly and private, but the serializers still write it through reflection on
        /// deserialize.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly TileInfo m_originatingTileInfo;

        public override string ToString()
        {
            return base.ToString() + " " + OriginatingTileInfo;
        }

        /// <summary>
        /// Nested contract holding the originating tile id. Its field 1 numbering is separate from
        /// the outer type's field 1.
        /// </summary>
        [ProtoContract]
        [DataContract]
        public class TileInfo
        {
            public TileInfo(int tileId)
            {
                TileId = tileId;
            }

            public TileInfo()
            {
            }
            
            // Id of tile that initiated switch change.
            [DataMember]
            [ProtoMember(1)]
            private int m_tileId;
            public int TileId
            {
                get { return m_tileId; }
                private set { m_tileId = value; }
            }

            /// <summary>
            /// Invariant culture keeps the id text the same on every machine locale.
            /// </summary>
            public override string ToString()
            {
                return TileId.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
