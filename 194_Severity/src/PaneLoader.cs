/*
 * Wraps a severity trace source so that each public trace call first asks a per-id token whether
 * to drop the message. Tokens are kept in a dictionary keyed by event id. Both constructors
 * register one under id 0, using a new DatabaseStack when no token is passed. Every DetachPane,
 * ShowXmlFile, ProcessTeltanex and RegisterMenu overload calls ToggleDevice before forwarding to
 * the matching base TraceEvent, TraceData, TraceInformation or TraceTransfer call. Ids with no
 * registered token are always traced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{
    /// <summary>
    ///     Trace source whose messages can be switched off per event id through registered toggles.
    /// </summary>
    public class PaneLoader : PRIRORA.Severity.SeverityTraceSource
    {
        /// <summary>
        /// Maps an event id to the token that decides whether that id is suppressed; the id 0 entry
        /// also gates both ProcessTeltanex overloads.
        /// </summary>
        private readonly Dictionary<int, OptionsToken> toggles =
            new Dictionary<int, OptionsToken>();

        public PaneLoader(string name, bool option = true,
            OptionsToken token = null) :
            base(name, option)
        {
            int defaultId = 0;
            OptionsToken defaultToken = token;
            if (token == null)
                defaultToken = new DatabaseStack();
            // Registering under id 0 means id 0 events and ProcessTeltanex messages are gated by
            // this token from construction on.
            SearchMenuItem(defaultId, defaultToken);
        }

        public PaneLoader(string name, SourceLevels levels, bool primaryOption = true,
            bool secondaryOption = false, OptionsToken token = null) :
            base(name, levels, primaryOption, secondaryOption)
        {
            int defaultId = 0;
            OptionsToken defaultToken = token;
            if (token == null)
                defaultToken = new DatabaseStack();
            SearchMenuItem(defaultId, defaultToken);
        }

        public void SearchMenuItem(int id, OptionsToken token)
        {
            // Indexer assignment replaces any token already held for the same id instead of
            // throwing on a duplicate.
            this.toggles[id] = token;
        }

        public void HideActivity(int id)
        {
            // An id with no registered token is silently ignored here.
            if (toggles.TryGetValue(id, out OptionsToken token))
                token.ShowXmlFile();
        }

        /// <summary>
        /// Because of Conditional("TRACE"), calls to this and the other overloads are removed when
        /// the calling code is compiled without TRACE, so the toggle is not consulted either.
        /// </summary>
        [Conditional("TRACE")]
        public void DetachPane(TraceEventType eventType, int id)
        {
            if (ToggleDevice(id))
                TraceEvent(eventType, id);
        }

        [Conditional("TRACE")]
        public void DetachPane(TraceEventType eventType, int id, string message)
        {
            if (ToggleDevice(id))
                TraceEvent(eventType, id, message);
        }

        [Conditional("TRACE")]
        public void DetachPane(TraceEventType eventType, int id, string format,
            params object[] args)
        {
            if (ToggleDevice(id))
                TraceEvent(eventType, id, format, args);
        }

        [Conditional("TRACE")]
        public void ShowXmlFile(TraceEventType eventType, int id, object data)
        {
            if (ToggleDevice(id))
                TraceData(eventType, id, data);
        }

        [Conditional("TRACE")]
        public void ShowXmlFile(TraceEventType eventType, int id, params object[] data)
        {
            if (ToggleDevice(id))
                TraceData(eventType, id, data);
        }

        [Conditional("TRACE")]
        public void ProcessTeltanex(string message)
        {
            if (ToggleDevice(0))
                TraceInformation(message);
        }

        [Conditional("TRACE")]
        public void ProcessTeltanex(string format, params object[] args)
        {
            if (ToggleDevice(0))
                TraceInformation(format, args);
        }

        [Conditional("TRACE")]
        public void RegisterMenu(int id, string message, Guid relatedActivityId)
        {
            if (ToggleDevice(id))
                TraceTransfer(id, message, relatedActivityId);
        }

        private bool ToggleDevice(int id)
        {
            // True when no token exists for the id or its DetachPane returns false; for example,
            // an id of 5 that was never registered is always traced.
            return !toggles.TryGetValue(id, out OptionsToken token) || !token.DetachPane();
        }
    }
}
