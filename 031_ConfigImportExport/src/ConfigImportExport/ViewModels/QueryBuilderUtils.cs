/*
 * Static helpers that turn route information into inputs for the two remote lookups. Routing
 * subjects are built either from each InputRouteInfo's own regularity data, or from a
 * PathExportData's regularity and display values combined with each route info's input routing
 * point. Every routing subject uses IoStyle.ShowDestination. Addressed subjects pair each
 * looked-up address with the route info at the same index, keeping the address fields and taking
 * the leg number from the route info.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;

namespace ConfigImportExport.ViewModels
{
    public static class QueryBuilderUtils
    {
        public static RoutingSubject MakeRoutingSubjectForPathInputIdentifier(InputRouteInfo info)
        {
            return new RoutingSubject(info.InputRegularRegularity.Regularity,
                                      info.InputRegularRegularity.Regular,
                                      info.InputRoutingPoint,
                                      IoStyle.ShowDestination);
        }

        public static IEnumerable<RoutingSubject> MakeRoutingSubjectForPathInputIdentifiers(
            IEnumerable<InputRouteInfo> infos)
        {
            // Deferred Select: nothing is built until the sequence is enumerated, and each
            // enumeration builds new subjects.
            return infos.Select(MakeRoutingSubjectForPathInputIdentifier);
        }

        public static AddressedSubject MakeAddressedSubjectForPathInputIdentifier(Address ioAddressOfPathInput,
                                                                                   InputRouteInfo info)
        {
            // Copies five fields of the looked-up address and puts the leg number in the last
            // position; in an unchecked context the ushort cast wraps out-of-range values, so
            // 65537 becomes 1.
            return new AddressedSubject(new Address(ioAddressOfPathInput.HostID,
                                                    ioAddressOfPathInput.SubHost,
                                                    ioAddressOfPathInput.Slot,
                                                    ioAddressOfPathInput.IOStyle,
                                                    ioAddressOfPathInput.IoIndexZeroBased,
                                                    (ushort)info.LegNumber));
        }

        public static IEnumerable<AddressedSubject> MakeAddressedSubjectsForAllPathInputIdentifiers(
            Address[] ioAddressesOfParentPath, InputRouteInfo[] legInfos)
        {
            // Pairing is by index, so both arrays must be non-empty, have the same length and
            // follow the same order; as an iterator, this check runs only when the result is
            // enumerated.
            if (ioAddressesOfParentPath.Any() && ioAddressesOfParentPath.Length == legInfos.Length)
            {
                for (int i = 0; i < legInfos.Length; i++)
                {
                    var legInfo = legInfos[i];
                    yield return MakeAddressedSubjectForPathInputIdentifier(ioAddressesOfParentPath[i], legInfo);
                }
            }
            else
            {
                yield return null;
            }
        }

        public static List<RoutingSubject> PathDataToRoutingSubjects(PathExportData pathExportData)
        {
            var routingSubjects = new List<RoutingSubject>();
            // Produces one subject per route info; all of them share the export data's regularity
            // and display values and differ only in routing point.
            routingSubjects.AddRange(pathExportData.GetAllRouteInfos()
                                                   .Select(info => MakeRoutingSubjectForPathExportData(pathExportData,
                                                                                                       info.
                                                                                                           InputRoutingPoint)));
            return routingSubjects;
        }

        public static RoutingSubject MakeRoutingSubjectForPathExportData(PathExportData pathExportData,
                                                                         RoutingPoint rPoint)
        {
            return new RoutingSubject(pathExportData.Regularity,
                                      pathExportData.DisplayRegular,
                                      rPoint,
                                      IoStyle.ShowDestination);
        }
    }
}
