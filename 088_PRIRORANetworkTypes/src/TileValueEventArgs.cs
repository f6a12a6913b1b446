using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

// ReSharper disable InconsistentNaming

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// ProtoInclude tags 100 and 101 identify the subtypes on the wire. They must not clash with
    /// member numbers here or be renumbered.
    /// </summary>
    [KnownType(typeof(ChanTileValueEventArgs))]
    [KnownType(typeof(LogitonixTileValueEventArgs))]
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(ChanTileValueEventArgs))]
    [ProtoInclude(101, typeof(LogitonixTileValueEventArgs))]
    public class TileValueEventArgs : ValueEventArgs
    {
        public override bool CanBeConsideredImmutable => false;
        /// <summary>
        /// The Moxi tile Id of the tile.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public int TileId { get; set; }

        /// <summary>
        /// The PRIRORA tile type.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public TileType TileType { get; set; }

        /// <summary>
        /// What controls the tile has available.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public List<ControlId> ControlList { get; set; }

        /// <summary>
        /// Is the tile currently connected to the moxi device.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public bool IsConnected { get; set; }

        /// <summary>
        /// Serial number of the tile as a string.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        public string TileSerial { get; set; }

        /// <summary>
        /// Is the tile in the middle of a firmware update?
        /// </summary>
        [DataMember]
        [ProtoMember(6)]
        public bool IsDoingFirmwareUpdate { get; set; }

        /// <summary>
        /// Is the tile a virtual tile?
        /// </summary>
        [DataMember]
        [ProtoMember(7)]
        public bool IsVirtualTile { get; set; }

        /// <summary>
        /// Default ctor.
        /// </summary>
        public TileValueEventArgs()
        {
            ControlList = new List<ControlId>();
        }

        /// <summary>
        /// A tile updating firmware counts as present even when it is not connected.
        /// </summary>
        public bool IsPresent
        {
            get { return IsConnected || IsDoingFirmwareUpdate; }
        }

        /// <summary>
        /// Generic code to output useful information for development.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("");
            Console.WriteLine("Tile Id {0}", TileId);
            Console.WriteLine("Tile Type {0}", TileType);
            Console.WriteLine("Firmware update in progress: {0}", IsDoingFirmwareUpdate);
            Console.WriteLine("IsVirtualTile: {0}", IsVirtualTile);
            // Derived details print before the control list.
            ShowDerivedInfo();
            foreach (ControlId control in ControlList)
            {
                Console.WriteLine("  {0}", control);
            }
            Console.WriteLine("");
        }

        public override string ToString()
        {
            // Prints the id as four hex digits, e.g. 43 gives "0x002B".
            return string.Format("Tile ID 0x{0:X4}, type {1}, connected {2}.", 
                TileId, TileType, IsConnected);
        }
        /// <summary>
        /// Virtual function that derived classes can override to show any derived
        /// class specific info.
        /// </summary>
        protected virtual void ShowDerivedInfo()
        {
            // Do nowt in the base class, allow derived classes to override.
        }
    }

    /// <summary>
    /// A class describing a Moxi Tile.
    /// Currently returns only basic details.
    /// May be added to or replaced.
    /// </summary>

    [DataContract]
    [ProtoContract]
    public class ChanTileValueEventArgs : TileValueEventArgs
    {
        /// <summary>
        /// Bay regular represents the tiles positions reading from left to 
        /// right starting in position 0x0B.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public int BayRegular { get; set; }

        /// <summary>
        /// How many strips does the tile possess?
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public int NumStrips { get; set; }

        /// <summary>
        /// What is the first valid strip on the tile?
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public int StripOffset { get; set; }


        public ChanTileValueEventArgs() {}

        /// <summary>
        /// Derived class specific implementation.
        /// </summary>
        protected override void ShowDerivedInfo()
        {
            Console.WriteLine("Bay Regular {0}", BayRegular); 
        }
    }

    /// <summary>
    /// Has its own field 1, kept apart from the base fields by ProtoInclude 101.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class LogitonixTileValueEventArgs : TileValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public int TileRegular { get; set; }

        public LogitonixTileValueEventArgs(){}

        protected override void ShowDerivedInfo()
        {
            Console.WriteLine(string.Format("Tile Regular {0}", TileRegular));
        }
    }
}
