/*
 * Abstract base for path export records, holding the path's regularity, displayed regular, name
 * and format width, while subclasses supply the route entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// ProtoInclude 100 registers DualInputPathExportData so protobuf-net can restore the concrete
    /// subtype from a base reference; tag 100 must stay clear of the member tags 1 to 4.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(DualInputPathExportData))]
    public abstract class PathExportData
    {
        public abstract IEnumerable<InputRouteInfo> GetAllRouteInfos();

        protected PathExportData(
            AssignerRegularity regularity, 
            int displayRegular, 
            string name)
            : this()
        {
            Regularity = regularity;
            DisplayRegular = displayRegular;
            PathName = name;
        }

        protected PathExportData()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public AssignerRegularity Regularity { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public int DisplayRegular { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public string PathName { get; private set; }

        /// <summary>
        /// The protected setter lets a subclass set the width after base construction, as
        /// DualInputPathExportData does from its format names.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public int FormatWidth { get; protected set; }

        public override string ToString()
        {
            return string.Format(
                "{0} {1} {2} {3}", Regularity, DisplayRegular, PathName, FormatWidth);
        }
    }
}
