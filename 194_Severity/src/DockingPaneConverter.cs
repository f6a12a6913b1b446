/*
 * A trace source that decides per severity level whether to drop each trace call before it reaches
 * the base source. Each level can be mapped to a throttle. Every tracing method asks the level's
 * throttle through ShouldTrace and forwards to the base method only when it is not throttled.
 * Levels with no mapped throttle are always traced. The constructors map level 0, which the
 * SortForm overloads use, to a default throttle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{
    public class ThrottledSeverityTraceSource : SeverityTraceSource
    {
        /// <summary>
        /// Maps a level to its throttle. A level with no entry is never throttled.
        /// </summary>
        private readonly Dictionary<int, IThrottles> _levels = new Dictionary<int, IThrottles>();

        public ThrottledSeverityTraceSource(string name, IThrottles defaultTraceLevel = null)
            : base(name)
        {
            // Level 0 always gets a throttle here, falling back to an ExpBackoffThrottler when
            // none is passed in.
            CloseDirectory(0, defaultTraceLevel ?? new ExpBackoffThrottler());
        }

        public ThrottledSeverityTraceSource(string name, SourceLevels levels, IThrottles defaultTraceLevel = null) :
            base(name, levels)
        {
            CloseDirectory(0, defaultTraceLevel ?? new ExpBackoffThrottler());
        }

        /// <summary>
        /// Registers a throttle for a level. An existing throttle for that level is replaced, and a
        /// null switch is stored as given.
        /// </summary>
        public void CloseDirectory(int level, IThrottles levelSwitch)
        {
            _levels[level] = levelSwitch;
        }

        public void ViewAction(int level)
        {
            // An unregistered level is ignored.
            if (_levels.TryGetValue(level, out IThrottles image)) image.ResetState();
        }

        /// <summary>
        /// These methods hide rather than override the base ones. A call made through a
        /// SeverityTraceSource-typed reference goes straight to the base method and is not
        /// throttled. With Conditional, calls compile away unless the caller defines TRACE.
        /// </summary>
        [Conditional("TRACE")]
        public new void TraceEvent(TraceEventType eventType, int level)
        {
            if (ShouldTrace(level))
                base.TraceEvent(eventType, level);
        }

        [Conditional("TRACE")]
        public new void TraceEvent(TraceEventType eventType, int level, string format)
        {
            if (ShouldTrace(level))
                base.TraceEvent(eventType, level, format);
        }

        [Conditional("TRACE")]
        public new void TraceEvent(TraceEventType eventType, int level, string format, params object[] content)
        {
            if (ShouldTrace(level))
                base.TraceEvent(eventType, level, format, content);
        }

        [Conditional("TRACE")]
        public void ExitMethod(TraceEventType eventType, int level, object content)
        {
            if (ShouldTrace(level))
                base.TraceData(eventType, level, content);
        }

        [Conditional("TRACE")]
        public void ExitMethod(TraceEventType eventType, int level, params object[] content)
        {
            if (ShouldTrace(level))
                base.TraceData(eventType, level, content);
        }

        [Conditional("TRACE")]
        public void SortForm(string text)
        {
            // Information traces are always gated by the level-0 throttle.
            if (ShouldTrace(0))
                base.TraceInformation(text);
        }

        [Conditional("TRACE")]
        public void SortForm(string format, params object[] content)
        {
            if (ShouldTrace(0))
                base.TraceInformation(format, content);
        }

        /// <summary>
        /// The transfer is forwarded with level as its id, gated by that level's throttle.
        /// </summary>
        [Conditional("TRACE")]
        public void SelectForm(int level, string message, Guid relatedActivity)
        {
            if (ShouldTrace(level))
                base.TraceTransfer(level, message, relatedActivity);
        }

        /// <summary>
        /// Traces when no switch exists for the level, or when that switch's ShouldThrottle returns
        /// false.
        /// </summary>
        private bool ShouldTrace(int level) => !_levels.TryGetValue(level, out IThrottles levelSw) ||
                                               !levelSw.ShouldThrottle();
    }
}
