using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    public class DefaultXyPannerPanRoutes : Singleton<DefaultXyPannerPanRoutes>
    {
        /// <summary>
        /// A route of -1 means no source leg feeds that destination leg. It is returned for
        /// out-of-range legs and where every source gives zero gain.
        /// </summary>
        public const int SilenceLegNumber = -1;

        private static readonly SeverityTraceSource s_tracer = new SeverityTraceSource(
            "DefaultXyPannerPanRoutes", SourceLevels.Information);
        private readonly IDefaultXyPanner m_defaultXyPanner;
        private readonly Dictionary<SourceDestFormatPair, IReadOnlyList<int>> m_routesDictionary =
            new Dictionary<SourceDestFormatPair, IReadOnlyList<int>>();
        private readonly object m_routesLock = new object();
        private int m_routesGeneration;

        public DefaultXyPannerPanRoutes()
        {
            // Routes come from the panner that owns its own separate folddown parameters, so
            // changes to the shared defaults do not alter routing.
            m_defaultXyPanner = FixedFolddownDefaultXyPanner.Instance;
            // Any change to those parameters clears every cached route, because the best source
            // per leg may move.
            m_defaultXyPanner.DefaultGainsChanged += OnDefaultGainsChanged;
        }

        /// <summary>
        /// Gets the source format leg number to be used for a given destination format leg,
        /// based on the significant roles of the legs (i.e./ the source leg is routed to the
        /// dest leg which is panned-onto strongest by the default XyPanner.
        /// </summary>
        /// <param name="sourceFormat">Source/input format containing a given leg</param>
        /// <param name="destFormat">Destination format containing a given leg</param>
        /// <param name="destLegNumber">Leg number that are going to be panned onto; you
        /// will need the route for this in order to pass it to AudioSlotOnPairsAudioInstance</param>
        /// <returns>Leg/channel number of the source leg that should be routed to the
        /// given dest leg.</returns>
        public int GetRoute(Format sourceFormat, Format destFormat, int destLegNumber)
        {
            int result;
            var routes = GetRoutes(sourceFormat, destFormat);
            // A leg number that is out of range is logged as an error and routed to silence; it
            // does not throw.
            if ((destLegNumber >= 0) && (destLegNumber < routes.Count))
            {
                result = routes[destLegNumber];
            }
            else
            {
                s_tracer.TraceEvent(TraceEventType.Error,
                    "GetRoute: dest leg number {0} not valid for dest format {1}",
                    destLegNumber, destFormat);
                result = SilenceLegNumber;
            }
            return result;
        }

        /// <summary>
        /// Gets the default XyPanner Pan Routes
        /// </summary>
        /// <param name="sourceFormat">The source format.</param>
        /// <param name="destFormat">The dest format.</param>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        public IReadOnlyList<int> GetRoutes(Format sourceFormat, Format destFormat)
        {
            var fmtPair = new SourceDestFormatPair(sourceFormat, destFormat);

            IReadOnlyList<int> result;
            int generation;
            lock (m_routesLock)
            {
                generation = m_routesGeneration;
                // The lock is released while routes are calculated. Two threads may both calculate
                // the same pair; the last one to write wins, and both results are equal.
                m_routesDictionary.TryGetValue(fmtPair, out result);
            }

            if (result == null)
            {
                // Calculate routes, add to dictionary
                result = CalculateRoutes(sourceFormat, destFormat);
                lock(m_routesLock)
                {
                    if (generation == m_routesGeneration)
                    {
                        m_routesDictionary[fmtPair] = result;
                    }
                }
            }

            if (s_tracer.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                s_tracer.TraceEvent(TraceEventType.Verbose,
                    "GetRoutes {0} to {1} returning: {2}",
                    sourceFormat?.ToString() ?? "null", destFormat?.ToString() ?? "null",
                    result.AsString(false, false, " "));
            }

            return result;
        }

        /// <summary>
        /// Calculates the routes to be used for a given source and destination format:
        /// </summary>
        /// <param name="sourceFormat">A source format (must return non-zero leg count)</param>
        /// <param name="destFormat">A destination format</param>
        /// <returns>Source format leg/channel numbers; at each index, indicating the
        /// required source leg to pan onto the dest leg at that index</returns>
        private IReadOnlyList<int> CalculateRoutes(Format sourceFormat, Format destFormat)
        {
            s_tracer.TraceEvent(TraceEventType.Verbose,
                "CalculateRoutes called for {0} to {1}",
                sourceFormat, destFormat);

            // A null format counts as having no legs. A null destination gives an empty route
            // list, and a null source routes every leg to silence.
            var numSourceLegs = sourceFormat?.NumComponents ?? 0;
            var numDestLegs = destFormat?.NumComponents ?? 0;
            var result = new int[numDestLegs];

            for (var destLeg = 0; destLeg < numDestLegs; destLeg++)
            {
                var destComponent = destFormat.FormatComponents[destLeg];
                int bestSourceLeg = SilenceLegNumber;
                double bestGain = 0;
                FormatComponent bestSourceComponent = null;

                for (var sourceLeg = 0; sourceLeg < numSourceLegs; sourceLeg++)
                {
                    var replaceBest = false;
                    var sourceComponent = sourceFormat.FormatComponents[sourceLeg];
                    var currentGain = m_defaultXyPanner.GetGain(sourceComponent, destComponent);
                    // Only a strictly positive gain can be chosen, so a destination that every
                    // source feeds at zero stays silent.
                    if (currentGain > 0)
                    {
                        if(bestSourceComponent == null)
                        {
                            replaceBest = true;
                        }
                        else if(currentGain.ApproximatelyEquals(bestGain))
                        {
                            // If both gains are equivalent, prefer the source nearest the dest:
                            // first on the z-axis, then the y-axis, then the x-axis
                            var currentDelta = Math.Abs(sourceComponent.ZPos - destComponent.ZPos);
                            var bestDelta = Math.Abs(bestSourceComponent.ZPos - destComponent.ZPos);
                            // A lower-priority axis is checked only when this axis ties.
                            // A closer best on Z stops a closer Y from replacing it.
                            if (!currentDelta.ApproximatelyEquals(bestDelta) && (currentDelta < bestDelta))
                            {
                                replaceBest = true;
                            }
                            if (!replaceBest && currentDelta.ApproximatelyEquals(bestDelta))
                            {
                                currentDelta = Math.Abs(sourceComponent.YPos - destComponent.YPos);
                                bestDelta = Math.Abs(bestSourceComponent.YPos - destComponent.YPos);
                                if (!currentDelta.ApproximatelyEquals(bestDelta) && (currentDelta < bestDelta))
                                {
                                    replaceBest = true;
                                }
                            }
                            if (!replaceBest && currentDelta.ApproximatelyEquals(bestDelta))
                            {
                                currentDelta = Math.Abs(sourceComponent.XPos - destComponent.XPos);
                                bestDelta = Math.Abs(bestSourceComponent.XPos - destComponent.XPos);
                                if (!currentDelta.ApproximatelyEquals(bestDelta) && (currentDelta < bestDelta))
                                {
                                    replaceBest = true;
                                }
                            }
                        }
                        else if(currentGain > bestGain)
                        {
                            replaceBest = true;
                        }
                    }
                    if (replaceBest)
                    {
                        bestGain = currentGain;
                        bestSourceLeg = sourceLeg;
                        bestSourceComponent = sourceComponent;
                    }
                }
                result[destLeg] = bestSourceLeg;
            }
            return result;
        }


        private void OnDefaultGainsChanged(object sender, EventArgs e)
        {
            ClearDefaultRoutes();
        }

        private void ClearDefaultRoutes()
        {
            lock(m_routesLock)
            {
                m_routesDictionary.Clear();
                m_routesGeneration++;
            }
        }
    }
}
