/*
 * Static helpers that resolve routing subjects to domains and look up provider names. ContextScope
 * maps a subject's display number to a regular through the number map viewer. AddCommand then
 * finds the named IO domain for that regular. The other lookup first resolves the path's master
 * path and finds that master's domain through AddCommand. It then picks the sub-domain matching
 * the subject's position among the master's paths. CleanAspect picks a name from a provider table
 * keyed by regularity and routing point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.CoreComponentsImporter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    static class PluginCollection
    {
        public delegate string StoreProvider(AssignerRegularity regularity, RoutingAssignerArgs.RoutingPoint routingPoint);

        private static readonly Dictionary<AssignerRegularity, QueueContext.MethodProvider[]> primaryProviders = QueueContext.DisposeFunction;

        private static readonly Dictionary<AssignerRegularity, QueueContext.MethodProvider[]> secondaryProviders =
            QueueContext.PrintMenu;

        public static IEnumerable<AssignerRegularity>
            CheckComponent(this IEnumerable<AssignerRegularity> regularities)
        {
            // Select is deferred, so the slave regularities are computed only as the result is
            // enumerated, and again on each enumeration.
            return regularities.Select(o => o.GetSlaveRegularity());
        }

        private class ContextScope
        {
            private readonly StoreProvider storeProvider;

            public ContextScope(StoreProvider storeProvider)
            {
                this.storeProvider = storeProvider;
            }

            internal Domain AddCommand(RoutingSubject subject)
            {
                var name = this.storeProvider(subject.Regularity, subject.RoutingPoint);
                int regular;
                // Without a name there is nothing to search for, so the lookup stops before
                // touching the number map.
                if (name == null)
                    return null;
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(subject.Regularity);
                // Null is also returned when the regularity has no display map or the display
                // number is not in it.
                return displayToRegular == null ||
                       !displayToRegular.TryGetValue(subject.DisplayNumber, out regular)
                    ? null
                    : IoDomainLookup.GetIODomains(subject.Regularity, regular, subject.IOStyle)
                        .FindByName(name);
            }

            internal Domain CheckComponent(RoutingSubject subject)
            {
                int regular;
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(subject.Regularity);
                if (displayToRegular == null ||
                    !displayToRegular.TryGetValue(subject.DisplayNumber, out regular))
                    return null;
                var path = DiskLoader.IncreaseProject.DeploySymbol(subject.Regularity, regular);
                if (path == null)
                    return null;
                var formatter = path.ProcessLine();
                // Unlike the other misses, a path without a formatter throws instead of returning
                // null.
                if (formatter == null)
                    throw new Exception(string.Format("No PathFormatter for \"{0}\"", path));
                var masterPath = formatter.UpdateWindow;
                var displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(masterPath.Regularity, masterPath.Regular);
                if (displayNumber == -1)
                    return null;
                // The master subject keeps the original routing point and IO style; only the
                // regularity and display number change to the master's.
                var masterSubject = new RoutingSubject(masterPath.Regularity, displayNumber, subject.RoutingPoint,
                    subject.IOStyle);
                var node = AddCommand(masterSubject);
                if (node == null)
                    return null;
                // First throws if the subject's regular number is not among the formatter's paths;
                // the first entry gives index 1.
                var subIndex = formatter.InsertPath
                                        .Select((item, index) => new ToolbarConverter<MenuItemEventArgs, int>(item, index))
                                        .First(o => o.slave.Regular == regular).index + 1;
                // For example, if the formatter's paths have regulars 7, 8 and 9 and the subject's
                // regular is 9, subIndex is 3, and the sub-domain with Index 3 is returned, or
                // null if none has it.
                return DomainsManager.GetSubDomains(node.Address, default(RoutingAssignerArgs.IoStyle), default(PRIRORA.SolraLor.Signals))
                    .FirstOrDefault(o => o.Index == subIndex);
            }
        }

        [Export(typeof(IRegistersSubjectToDomainConverters))]
        internal class TreeNodeLoader : IRegistersSubjectToDomainConverters
        {
        }

        public static string CleanAspect(
            this Dictionary
                <AssignerRegularity, QueueContext.MethodProvider
                    []> providers, AssignerRegularity pathRegularity,
            RoutingAssignerArgs.RoutingPoint routingPoint)
        {
            // An unknown regularity throws, whereas a known regularity without a matching routing
            // point gives an empty string.
            if (!providers.ContainsKey(pathRegularity))
            {
                throw new ArgumentException(
                    "MasterPathRouting is not responsible for provided regularity", "pathRegularity");
            }

            // When several providers match the routing point, the first in array order wins.
            QueueContext.MethodProvider provider;
            try
            {
                // If no provider matches, First throws and the handler below supplies the result.
                provider = providers[pathRegularity].First(o => o.syncObjectLength == routingPoint);
            }
            catch (InvalidOperationException)
            {
                return string.Empty;
            }

            return provider.nameToken;
        }
    }
}
