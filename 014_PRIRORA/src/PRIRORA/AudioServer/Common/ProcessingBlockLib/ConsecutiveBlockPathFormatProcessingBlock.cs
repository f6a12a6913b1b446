/*
 * Base for Format-section blocks that share format managers for each regularity. The constructor
 * hands setup to PathBuilder as a callback tied to the block's regularity. That callback finds or
 * builds one path-format manager and one regularity-format manager in static dictionaries keyed by
 * regularity, then registers the block with the regularity manager. ApplyLatestFormat hands this
 * block's regular to the regularity manager. ApplyFormatToPath resolves a FormatId and sets the
 * format for this regular through the shared path-format manager.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AudioServer.Common.SiblingFormattedPath;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    public abstract class ConsecutiveBlockPathFormatProcessingBlock : ProcessingBlock, IAppliesPathFormat
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ConsecutiveBlockPathFormatProcessingBlock", SourceLevels.Information);

        /// <summary>
        /// Static and keyed by regularity, so every block of one regularity shares the same two
        /// managers. Each dictionary is guarded by its own lock.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, ConsecutiveBlockPathFormatManager> s_consecutiveBlockPathFormatManagers = new Dictionary<AssignerRegularity, ConsecutiveBlockPathFormatManager>();
        private static readonly Dictionary<AssignerRegularity, ConsecutiveBlockRegularityFormatManager> s_consecutiveBlockRegularityFormatManagers = new Dictionary<AssignerRegularity, ConsecutiveBlockRegularityFormatManager>();
        /// <summary>
        /// Stays null until the PathBuilder callback has run.
        /// </summary>
        private ConsecutiveBlockPathFormatManager m_pathFormatManager;
        protected ConsecutiveBlockRegularityFormatManager RegularityFormatManager { get; private set; }

        protected ConsecutiveBlockPathFormatProcessingBlock(AssignerRegularity regularity, int regular, bool defaultToStereo, bool formatsStartOnOddPaths, bool restrictToMaxStereo)
            : base(regularity, regular, AutoSection.Format)
        {
            // Manager setup waits for this callback, so until it runs, ApplyLatestFormat takes its
            // error path.
            PathBuilder.Instance.CallWhenRegularityCreated(regularity, managerRegularity =>
            {
                FindOrBuildFormatManagers(managerRegularity, defaultToStereo, formatsStartOnOddPaths, restrictToMaxStereo);
            });
        }

        private void FindOrBuildFormatManagers(AssignerRegularity regularity, bool defaultToStereo, bool formatsStartOnOddPaths, bool restrictToMaxStereo)
        {
            // The lock covers the lookup and the add together, so two blocks racing here share the
            // one manager that the first of them builds.
            lock (s_consecutiveBlockPathFormatManagers)
            {
                // TryGetValue leaves the out value null when the key is missing, which leads to
                // the build branch below.
                s_consecutiveBlockPathFormatManagers.TryGetValue(regularity, out m_pathFormatManager);

                if (m_pathFormatManager == null)
                {
                    m_pathFormatManager = new ConsecutiveBlockPathFormatManager(regularity, PathBuilder.Instance.PathStore);
                    s_consecutiveBlockPathFormatManagers.Add(regularity, m_pathFormatManager);
                }
            }

            // Uses the same find-or-add pattern. The stereo and odd-path flags take effect only
            // for the block that builds the manager; later blocks with other flags reuse the
            // existing one.
            lock (s_consecutiveBlockRegularityFormatManagers)
            {
                s_consecutiveBlockRegularityFormatManagers.TryGetValue(regularity, out ConsecutiveBlockRegularityFormatManager consecutiveBlockRegularityFormatManager);
                RegularityFormatManager = consecutiveBlockRegularityFormatManager;

                if (RegularityFormatManager == null)
                {
                    RegularityFormatManager = new ConsecutiveBlockRegularityFormatManager(regularity, defaultToStereo, formatsStartOnOddPaths, restrictToMaxStereo);
                    s_consecutiveBlockRegularityFormatManagers.Add(regularity, RegularityFormatManager);
                }
            }

            // Runs after both locks are released. Every block registers, including blocks that
            // reused an existing manager.
            RegularityFormatManager.RegisterFormatProcessingBlock(this);
        }

        void IAppliesPathFormat.ApplyLatestFormat(FormatChangeType formatChangeOrigin)
        {
            // Covers a call made before the callback has set up the managers.
            if (RegularityFormatManager == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, $"ApplyLatestFormat: No FormatManager registered for {Regularity}, {Regular}.");
                return;
            }

            RegularityFormatManager.ApplyFormat(Regular, formatChangeOrigin);
        }

        public virtual void ApplyFormatToPath(FormatId formatId, FormatChangeType formatChangeOrigin)
        {
            // A null FormatId is ignored without a trace. An id that Format.FindById cannot
            // resolve logs an error.
            if (formatId != null)
            {
                Format inputFormat = Format.FindById(formatId);

                if (inputFormat != null)
                {
                    m_pathFormatManager.SetFormat(Regular, inputFormat, formatChangeOrigin);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, $"Failed to find Format from {formatId} for {Regularity}, {Regular}");
                }
            }
        }
    }
}
