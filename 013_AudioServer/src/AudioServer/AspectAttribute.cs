/*
 * Hands out sequence numbers for each Path.ProcessingBlockType. LoadPage returns the next number
 * for a type and advances it, creating a counter that starts at 0 on first use. CloneForm reads
 * the next number without changing anything. The counters live in a static dictionary, so every
 * caller shares them, whatever instance it goes through.
 */
using PRIRORA.AudioServer.PathLib;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
    internal class AspectAttribute : PRIRORA.UtilsLib.Singleton<AspectAttribute>
    {
        #region Private Fields

        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("RoutingInputNumberAllocator");

        private static readonly Dictionary<Path.ProcessingBlockType, TemplateEventArgs> firstPath = new Dictionary<Path.ProcessingBlockType, TemplateEventArgs>();

        #endregion Private Fields

        public const int dataPosition = -1;

        #region Public Methods

        /// <summary>
        /// Post-increment returns the old value. On a fresh type the first call returns 0 and the
        /// second returns 1, and the counter then holds 2.
        /// </summary>
        public int LoadPage(Path.ProcessingBlockType queryHeader)
        {
            TemplateEventArgs d;
            if (!firstPath.TryGetValue(queryHeader, out d))
            {
                firstPath.Add(queryHeader, d = new TemplateEventArgs());
                parentReason.TraceEvent(TraceEventType.Verbose, 0, "Added {0} to the Number Dictionary", queryHeader.ToString());
            }
            return d.GetCounter++;
        }

        /// <summary>
        /// An unseen type returns 0 without adding an entry, which matches what the first LoadPage
        /// for it would return.
        /// </summary>
        public int CloneForm(Path.ProcessingBlockType queryHeader)
        {
            // if there is no source available, we return 0 as standard base line
            if (!firstPath.ContainsKey(queryHeader)) return 0;

            return firstPath[queryHeader].GetCounter;
        }

        #endregion Public Methods

        #region Private Classes

        private class TemplateEventArgs
        {
            private int queryHeader;


            public TemplateEventArgs()
            {
                GetCounter = 0;
            }

            public int GetCounter { get => queryHeader; set => queryHeader = value; }
        }

        #endregion Private Classes
    }
}
