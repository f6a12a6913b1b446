/*
 * Describes a path with two inputs for export, building one route entry per format leg on each
 * input and listing them in pairs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class DualInputPathExportData : PathExportData
    {
        public DualInputPathExportData(AssignerRegularity regularity, int displayRegular, string name, string[] formatNames)
            : base(regularity, displayRegular, name)
        {
            // The count of format names sets FormatWidth and both array lengths; the base
            // constructor has already set PathName, Regularity and DisplayRegular.
            FormatWidth = formatNames.Length;
            Input1RouteInfo = new InputRouteInfo[FormatWidth];
            Input2RouteInfo = new InputRouteInfo[FormatWidth];

            for (int i = 0; i < FormatWidth; i++)
            {
                // For name "Mic" and formats {"L","R"}, Input1 gets "Mic L" as leg 1 and "Mic R"
                // as leg 2 at RoutingPoint.Input, and Input2 gets the same at RoutingPoint.Input2.
                Input1RouteInfo[i] = new InputRouteInfo(new RegularAndRegularity(Regularity, DisplayRegular), RoutingPoint.Input, 
                    PathName + " " + formatNames[i], i + 1);
                Input2RouteInfo[i] = new InputRouteInfo(new RegularAndRegularity(Regularity, DisplayRegular), RoutingPoint.Input2, 
                    PathName + " " + formatNames[i], i + 1);
            }
        }

        public DualInputPathExportData()
        {
            Input1RouteInfo = Array.Empty<InputRouteInfo>();
            Input2RouteInfo = Array.Empty<InputRouteInfo>();
        }

        [DataMember]
        [ProtoMember(1)]
        public InputRouteInfo[] Input1RouteInfo { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public InputRouteInfo[] Input2RouteInfo { get; private set; }

        public override IEnumerable<InputRouteInfo> GetAllRouteInfos()
        {
            // Yields lazily and interleaves the inputs leg by leg (Input1[0], Input2[0],
            // Input1[1], and so on); with FormatWidth 0 it yields nothing.
            for (int i = 0; i < FormatWidth; i++)
            {
                yield return Input1RouteInfo[i];
                yield return Input2RouteInfo[i];
            }
        }
    }
}
