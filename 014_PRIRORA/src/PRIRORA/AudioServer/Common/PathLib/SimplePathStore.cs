/*
 * In-memory path store that indexes paths first by regularity and then by regular, with both
 * operations serialised by locking the outer dictionary.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.PathLib
{
    public class SimplePathStore : IStoresPaths
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SimplePathStore", SourceLevels.Information);
        private readonly Dictionary<AssignerRegularity, Dictionary<int, Path>> m_pathRegularityAndRegularPathCache = new Dictionary<AssignerRegularity, Dictionary<int, Path>>();

        public SimplePathStore()
        {
        }

        /// <summary>
        /// Returns null when either the regularity or the regular is unknown.
        /// </summary>
        public Path FindPath(AssignerRegularity regularity, int regular)
        {
            Path result = null;
            lock (m_pathRegularityAndRegularPathCache)
            {
                Dictionary<int, Path> subMap;
                if (m_pathRegularityAndRegularPathCache.TryGetValue(regularity, out subMap))
                {
                    subMap.TryGetValue(regular, out result);
                }
            }

            return result;
        }

        /// <summary>
        /// The key is read from the path once, at storing time.
        /// </summary>
        public void StorePath(Path path)
        {
            AssignerRegularity regularity = path.Regularity;
            int regular = path.Regular;
            lock (m_pathRegularityAndRegularPathCache)
            {
                Dictionary<int, Path> subMap;
                if (!m_pathRegularityAndRegularPathCache.TryGetValue(regularity, out subMap))
                {
                    // The inner map for a regularity is created with the first path stored for it.
                    m_pathRegularityAndRegularPathCache.Add(regularity, subMap = new Dictionary<int, Path>());
                }

                // The first path stored for a key is kept; a duplicate is not stored and is only
                // reported through the trace source.
                if (!subMap.ContainsKey(regular))
                {
                    subMap.Add(regular, path);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error,
                                       $"Attempt to store Path {path} but it's already stored.");
                }
            }
        }
    }
}
