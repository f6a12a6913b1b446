/*
 * Records where one format leg of an export path is routed: its regular and regularity, path name,
 * routing point and leg number. It also holds device and patch text, which callers set after
 * construction through the public setters.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class InputRouteInfo
    {
        public InputRouteInfo(RegularAndRegularity regInfo, RoutingPoint routingPoint, string inputPathName, int formatLeg)
        {
            InputRegularRegularity = regInfo;
            InputRoutingPoint = routingPoint;
            InputPathName = inputPathName;
            // LegNumber is 1-based where DualInputPathExportData supplies it as i + 1.
            LegNumber = formatLeg;
        }

        [DataMember]
        [ProtoMember(1)]
        public RegularAndRegularity InputRegularRegularity { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string InputPathName { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public RoutingPoint InputRoutingPoint { get; private set; }

        /// <summary>
        /// Blank if the input isn't being patched.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public string DeviceName { get; set; }

        /// <summary>
        /// Blank if the input isn't being patched.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        public string PatchInfo { get; set; }

        /// <summary>
        /// The format leg this input corresponds to
        /// </summary>
        [DataMember]
        [ProtoMember(6)]
        public int LegNumber { get; private set; }

        public override string ToString()
        {
            // Shows regular and regularity, routing point, device, patch and leg in quotes joined
            // by underscores, leaving out InputPathName; an unset DeviceName or PatchInfo appears
            // as empty quotes.
            return string.Format(
                "['{0}'_'{1}'_'{2}'_'{3}'_'{4}']",
                InputRegularRegularity, InputRoutingPoint, DeviceName, PatchInfo, LegNumber);
        }
    }
}
