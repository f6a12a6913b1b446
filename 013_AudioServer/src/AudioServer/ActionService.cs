/*
 * Extension helpers over assigner regularities, plus a nested class that resolves a routing
 * subject to a domain or a sub-domain. ShowNetwork maps regularities to their slave regularities.
 * AttachWindow returns the lockCache of the entry that matches a routing point in a per-regularity
 * table. The nested class turns a subject's display number into a regular number through the path
 * number map viewer. GetSubDomain builds a second subject from the formatter's free command and
 * then reuses GetDomain on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.CoreComponentsImporter;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PathNumMapViewer = PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer;

namespace AudioServer
{
    static class ActionService
    {
        /// <summary>
        /// Select is deferred, so GetSlaveRegularity runs for each item only as the result is
        /// enumerated, and runs again each time it is re-enumerated.
        /// </summary>
        public static IEnumerable<AssignerRegularity> ShowNetwork(this IEnumerable<AssignerRegularity> regularities)
        {
            return regularities.Select(AssignerRegularityHelper.GetSlaveRegularity);
        }
        public static string AttachWindow(this Dictionary<AssignerRegularity, MenuDesigner.ResourceProvider[]> lutByRegularity,
                                         AssignerRegularity pathRegularity,
                                         RoutingAssignerArgs.RoutingPoint userDataMap)
        {
            // A regularity missing from the table throws, while a regularity that is present but
            // has no matching entry yields an empty string.
            if (!lutByRegularity.ContainsKey(pathRegularity))
            {
                throw new ArgumentException("MasterPathRouting is not responsible for provided regularity", "pathRegularity");
            }

            MenuDesigner.ResourceProvider pathinfo;
            try
            {
                // First throws when nothing matches, so an unmatched routing point gives the
                // empty string below.
                pathinfo = lutByRegularity[pathRegularity].First(ft => ft.userDataMap == userDataMap);
            }
            catch (InvalidOperationException)
            {
                return String.Empty;
            }
            return pathinfo.lockCache;
        }

        /// <summary>
        /// Resolves subjects to domains, with the LineEditor delegate supplying the mapping name
        /// for a regularity and routing point; both lookups return null at the first step that
        /// finds nothing.
        /// </summary>
        class AssemblyAttribute
        {
            private readonly ActionService.LineEditor lineEditor;

            public AssemblyAttribute(ActionService.LineEditor lineEditor)
            {
                this.lineEditor = lineEditor;
            }

            internal Domain GetDomain(RoutingSubject subject)
            {
                // A null name means the delegate has no mapping for this regularity and routing
                // point, so there is no domain to look for.
                var mappingName = this.lineEditor(subject.Regularity, subject.RoutingPoint);
                if (mappingName == null)
                {
                    return null;
                }
                var valueMapContext = PathNumMapViewer.TheViewer.GetDisplayToRegular(subject.Regularity);
                if (valueMapContext == null)
                {
                    return null;
                }
                int num;
                // The subject carries a display number, but IO domains are fetched by regular
                // number, so an unmapped display number ends the lookup.
                if (!valueMapContext.TryGetValue(subject.DisplayNumber, out num))
                {
                    return null;
                }
                // The cast requires the subject to be a Routing.Remote.Subject at run time; any
                // other RoutingSubject throws InvalidCastException here.
                return IoDomainLookup.GetIODomains(subject.Regularity, num, ((PRIRORA.Routing.Remote.Subject)subject).IOStyle).FindByName(mappingName);
            }

            internal Domain GetSubDomain(RoutingSubject subject)
            {
                int num;
                var valueMapContext = PathNumMapViewer.TheViewer.GetDisplayToRegular(subject.Regularity);
                if (valueMapContext == null || !valueMapContext.TryGetValue(subject.DisplayNumber, out num))
                {
                    return null;
                }
                var function = StubService.DisconnectPackage.NavigateMemory(subject.Regularity, num);
                if (function == null)
                {
                    return null;
                }
                // A function with no formatter throws instead of returning null, unlike the other
                // misses in this method.
                var listing = function.ProcessPane();
                if (listing == null)
                {
                    throw new Exception(string.Format("No PathFormatter for \"{0}\"", function));
                }
                var to = listing.FreeCommand;
                // The free command's regular number is turned back into a display number because
                // GetDomain expects display numbers; -1 means there is no mapping.
                var displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(to.Regularity, to.Regular);
                if (displayNumber == -1)
                {
                    return null;
                }
                // The new subject keeps the original routing point and IO style, so the delegate
                // is asked for the same routing point on the free command's regularity.
                var from = new RoutingSubject(to.Regularity, displayNumber, subject.RoutingPoint, ((PRIRORA.Routing.Remote.Subject)subject).IOStyle);
                var domain = this.GetDomain(from);
                if (domain == null)
                {
                    return null;
                }

                // Ports are one-based: if num is the third entry of DeployLine (index 2),
                // portNumber is 3. First throws if num is not in DeployLine.
                var portNumber = listing.DeployLine
                    .Select((t, _) => new { slave = t, index = _ })
                    .First(ft => ft.slave.Regular == num).index + 1;
                return DomainsManager.GetSubDomains(
                        domain.Address,
                        RoutingAssignerArgs.IoStyle.Npc,
                        Signals.None)
                    .FirstOrDefault(subDomain => subDomain.Index == portNumber);
            }
        }

        /// <summary>
        /// Exported through MEF, so a composition container can supply it wherever an
        /// IRegistersSubjectToDomainConverters import is declared.
        /// </summary>
        [Export(typeof(IRegistersSubjectToDomainConverters))]
        internal class ProjectStream : IRegistersSubjectToDomainConverters
        {
            public ProjectStream()
            {
            }
        }

        /// <summary>
        /// Returns the mapping name for a regularity and routing point, or null when there is none;
        /// GetDomain relies on that null.
        /// </summary>
        public delegate string LineEditor(AssignerRegularity regularity, RoutingAssignerArgs.RoutingPoint routingPoint);

        private static readonly Dictionary<AssignerRegularity, MenuDesigner.ResourceProvider[]> symbolTable = MenuDesigner.ChangeSymbol;
        private static readonly Dictionary<AssignerRegularity, MenuDesigner.ResourceProvider[]> selectionTable = MenuDesigner.ChangeSelection;
    }
}
