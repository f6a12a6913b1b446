/*
 * Helpers that turn path input route information into query subjects for the routing service.
 * Every RoutingSubject built here is an Input subject, with its regularity and regular taken
 * either from the route info or from the path export data. Addressed subjects are built from an IO
 * address whose last component is replaced by the leg number, then passed in string form.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.Routing.Remote;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using SolraLor = PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Static class for collecting some of the unsightly functions we need when constructing a query
    /// </summary>
    public static class QueryBuilderUtils
    {
        public static RoutingSubject MakeRoutingSubjectForPathInputIdentifier(InputRouteInfo info)
        {
            // Regularity and regular come from the info's own InputRegularRegularity, not from a
            // parent path.
            return new RoutingSubject(info.InputRegularRegularity.Regularity,
                                                     info.InputRegularRegularity.Regular,
                                                     info.InputRoutingPoint,
                                                     RoutingAssignerArgs.IoStyle.Input);
        }


        /// <summary>
        /// Lazy iterator: subjects are built only as the caller enumerates, and again on each
        /// enumeration.
        /// </summary>
        public static IEnumerable<RoutingSubject> MakeRoutingSubjectForPathInputIdentifiers(IEnumerable<InputRouteInfo> infos)
        {
            foreach (InputRouteInfo info in infos)
            {
                yield return MakeRoutingSubjectForPathInputIdentifier(info);
            }
        }

        
        public static AddressedSubject MakeAddressedSubjectForPathInputIdentifier(
            Address ioAddressOfPathInput, InputRouteInfo info)
        {
            // create a routing address for the Path input Identifier
            var pathInputAddress
                = new Address(ioAddressOfPathInput.HostID,
                              ioAddressOfPathInput.SubHost,
                              ioAddressOfPathInput.Slot,
                              ioAddressOfPathInput.IOStyle,
                              ioAddressOfPathInput.IO,
                              (ushort)info.LegNumber);
            // The subject is identified by the address's string form.
            return new AddressedSubject(pathInputAddress.ToString());
        }

        /// <summary>
        /// Pairs addresses with leg infos by index. For example, two addresses and two infos give
        /// two subjects. Two addresses and three infos, or empty arrays, give one null element
        /// instead of an empty sequence. The length check runs only when enumeration starts.
        /// </summary>
        public static IEnumerable<AddressedSubject> MakeAddressedSubjectsForAllPathInputIdentifiers(
            Address[] ioAddressesOfParentPath, InputRouteInfo[] legInfos)
        {
            if ( ioAddressesOfParentPath.Any() 
                 && ioAddressesOfParentPath.Length == legInfos.Length)
            {
                for (int i = 0; i < legInfos.Length; i++)
                {
                    yield return MakeAddressedSubjectForPathInputIdentifier(ioAddressesOfParentPath[i],
                                                                            legInfos[i]);
                }
            }
            else
            {
                yield return null;
            }
        }

        public static List<RoutingSubject> PathDataToRoutingSubjects(PathExportData pathExportData)
        {
            var result = new List<RoutingSubject>();
            // One subject per route info; all share the path's Regularity and DisplayRegular and
            // differ only in routing point.
            result.AddRange(
                    pathExportData.GetAllRouteInfos()
                        .Select(delegate(InputRouteInfo input)
                                   {
                                       return MakeRoutingSubjectForPathExportData(
                                            pathExportData, input.InputRoutingPoint);
                                   }));
            return result;
        }


        public static RoutingSubject MakeRoutingSubjectForPathExportData(
           PathExportData pathExportData, RoutingAssignerArgs.RoutingPoint rPoint)
        {
            // Unlike MakeRoutingSubjectForPathInputIdentifier, the regularity and regular come
            // from the export data rather than from the route info.
            return new RoutingSubject(
                pathExportData.Regularity, pathExportData.DisplayRegular,
                rPoint, RoutingAssignerArgs.IoStyle.Input);
        }

    }
}
