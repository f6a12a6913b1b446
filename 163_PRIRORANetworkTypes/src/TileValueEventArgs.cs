using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Tag 100 carries ChanTileValueEventArgs fields in protobuf. It must not collide with the
    /// member numbers and must never change, or stored and remote data will no longer match.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(ChanTileValueEventArgs))]
    [KnownType(typeof(ChanTileValueEventArgs))]
    [DataContract]
    public class TileValueEventArgs : ValueEventArgs
    {
        public TileValueEventArgs()
        {
            // The control list starts empty so Show can iterate it safely.
            ControlList = new List<ControlId>();
        }

        [DataMember]
        [ProtoMember(1)]
        public int TileId { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public TileType TileType { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public List<ControlId> ControlList { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public bool IsConnected { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public string TileSerial { get; set; }

        [ProtoMember(6)]
        [DataMember]
        public bool IsDoingFirmwareUpdate { get; set; }

        /// <summary>
        /// A tile that is mid firmware update counts as present even while disconnected.
        /// </summary>
        public bool IsPresent
        {
            get { return IsConnected || IsDoingFirmwareUpdate; }
        }

        /// <summary>
        /// Console dump for diagnostics. Derived types insert their own lines before the control
        /// list.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("");
            Console.WriteLine("Tile Id {0}", TileId);
            Console.WriteLine("Tile Type {0}", TileType);
            Console.WriteLine("Firmware update in progress: {0}", IsDoingFirmwareUpdate);                
            ShowDerivedInfo();
            foreach (ControlId controlId in ControlList)
            {
                Console.WriteLine("  {0}", controlId);
            }
            Console.WriteLine("");
        }

        public override string ToString()
        {
            // Prints the id as four hex digits, so 300 becomes 0x012C.
            return string.Format("Tile ID 0x{0:X4}, type {1}, connected {2}.", TileId, TileType, IsConnected);
        }

        protected virtual void ShowDerivedInfo()
        { }
    }

    /// <summary>
    /// Network type containing tile state information for sending over the network. 
    /// The list of tiles is sent infrequently compared to other network types. This state 
    /// is used by client apps running on other machines (e.g. iGUI on the iPad).
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ChanTileValueEventArgs : TileValueEventArgs
    {
        /// <summary>
        /// Its member numbers 1 to 3 sit inside the tag-100 sub-message, so they do not clash with
        /// the base class fields 1 to 6.
        /// </summary>
        public ChanTileValueEventArgs() 
        { }
        
        [DataMember]
        [ProtoMember(1)]
        public int BayRegular { get; set; }
        
        [DataMember]
        [ProtoMember(2)]
        public int NumStrips { get; set; }
        
        [DataMember]
        [ProtoMember(3)]
        public int StripOffset { get; set; }

        protected override void ShowDerivedInfo()
        {
            Console.WriteLine("Bay Regular {0}", BayRegular);
        }  
    }

    /// <summary>
    /// Network type containing tile state information for sending over the network. 
    /// The list of tiles is sent infrequently compared to other network types. This state 
    /// is used by client apps running on other machines (e.g. iGUI on the iPad).
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class LogitonixTileValueEventArgs : TileValueEventArgs
    {
        /// <summary>
        /// There is no ProtoInclude on the base for this type, so protobuf-net cannot carry it as a
        /// subtype.
        /// </summary>
        public LogitonixTileValueEventArgs()
        {}


        [DataMember]
        [ProtoMember(1)]
        public int TileRegular { get; set; }
        
        protected override void ShowDerivedInfo()
        {
            Console.WriteLine(string.Format("Tile Regular {0}", TileRegular));
        }  
    }
}
