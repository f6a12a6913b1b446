/*
 * Creates one DawPath for each regular of a single AssignerRegularity, registering each with the
 * shared PathManager and keeping it in a local lookup keyed by regular. FindPath answers lookups
 * only for that same type. Two DAW control events drive updates: each carries a port, which
 * GetDawPaths turns into the paths of that port's regulars via DawPortChanMapping, and each of
 * those paths is then refreshed. The handlers are attached only after every path has been created,
 * so the lookup is complete before this instance handles any event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DawControl;
using PRIRORA.DawControl.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ActivitySite : IStoresPaths
    {
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("DawPathManager");

        private readonly AssignerRegularity instanceType;
        private readonly IDawControlConfig dawControl;
        /// <summary>
        /// Filled once in the constructor and only read afterwards; a duplicate regular from
        /// AllRegulars would make Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<int, DawPath> pathLookup = new Dictionary<int, DawPath>();

        public ActivitySite(AssignerRegularity type)
        {
            instanceType = type;

            dawControl = ServerTable.InsertEmulator.DawControlConfigBlock;

            foreach (int regular in type.AllRegulars())
            {
                var path = new DawPath(instanceType, regular);
                Singleton<PathManager>.Instance.Add(path);
                pathLookup.Add(regular, path);
            }

            dawControl.DawPortDawDeassigned += DawPortDawDeassigned;
            dawControl.DawPortDawAssignmentChanged += DawPortDawAssignmentChanged;
        }

        public Path FindPath(
            AssignerRegularity deviceType,
            int regular
        )
        {
            DawPath path = null;
            // Returns null for any other type, or for a regular that has no path, rather than
            // throwing.
            if (deviceType == instanceType)
            {
                pathLookup.TryGetValue(regular, out path);
            }

            return path;
        }

        /// <summary>
        /// Gets all DawPaths mapped to a port.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <returns>The DawPaths.</returns>
        private List<DawPath> GetDawPaths(int port)
        {
            // Resolves each channel index from 0 to count-1 to a regular; with 2 regulars per
            // port, port 3 yields GetRegular(type, 3, 0) and GetRegular(type, 3, 1).
            int count = DawPortChanMapping.GetRegularsPerPort(instanceType);
            var paths = new List<DawPath>(count);
            for (int i = 0; i < count; i++)
            {
                int regular = DawPortChanMapping.GetRegular(instanceType, port, i);

                if (pathLookup.TryGetValue(regular, out var otherPath))
                {
                    paths.Add(otherPath);
                }
                else
                {
                    // A regular missing from the lookup is logged and asserted, then skipped, so
                    // the returned list can be shorter than count.
                    Logger.TraceEvent(TraceEventType.Error, 0,
                        "Failed to find DawPath {0} {1} for port {2}, port chan {3}.",
                        instanceType, regular, port, i);
                    PriroraAssert.Assert(false);
                }
            }

            return paths;
        }

        private void DawPortDawDeassigned(
            object sender,
            EventArgs e
        )
        {
            // The handler accepts plain EventArgs; any argument that is not DawPortEventArgs is
            // logged and otherwise ignored.
            var args = e as DawPortEventArgs;
            if (args != null)
            {
                foreach (DawPath path in GetDawPaths(args.Port))
                {
                    path.SetDeviceImageIndex();
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Error, 0,
                    "DawPortDawDeassigned called with invalid EventArgs {0}.", e);
            }
        }

        private void DawPortDawAssignmentChanged(
            object sender,
            EventArgs e
        )
        {
            var args = e as DawPortEventArgs;
            if (args != null)
            {
                int port = args.Port;

                int _;
                // Port selection is checked once per event and the same flag is sent to every path
                // of the port; the out value is discarded.
                bool isRegularRouted = dawControl.IsPortSelected(port, out _);

                foreach (DawPath path in GetDawPaths(args.Port))
                {
                    path.SendDriverApplicationName(isRegularRouted);
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Error, 0,
                    "DawPortDawAssignmentChanged called with invalid EventArgs {0}.", e);
            }
        }
    }
}
