/*
 * Shows a fixed-length window onto a string list. Two controls, one for the list and one for the
 * index of the visible entry, each store their latest value and then rebuild the window. The
 * rebuilt window is sent as a list of strings to a read-only string list function. The window is
 * placed so the visible entry appears at position windowIndex, and positions falling outside the
 * list are blank.
 */
namespace PRIRORA.AssignerLib.Adaptors
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using NetworkTypes;
    using Severity;

    /// <summary>
    /// The string list window.
    /// </summary>
    public class StringListWindow
    {
        private static readonly SeverityTraceSource s_ts = new SeverityTraceSource(nameof(StringListWindow), SourceLevels.Information);

        /// <summary>
        /// The m_list assigner function.
        /// </summary>
        private readonly ReadonlyStringListAssignerFunction m_listAssignerFunction;
        /// <summary>
        /// The m_window index.
        /// </summary>
        private readonly int m_windowIndex;

        /// <summary>
        /// The m_window list length.
        /// </summary>
        private readonly int m_windowListLength;

        /// <summary>
        /// The m_visible index.
        /// </summary>
        private int? m_visibleIndex;

        /// <summary>
        /// The m_list string collection.
        /// </summary>
        private List<string> m_listStringCollection;

        /// <summary>
        /// windowListLength sets how many strings each update sends; windowIndex is the window
        /// position where the visible entry is placed.
        /// </summary>
        public StringListWindow(string basename, AssignerRegularity regularity, int regular, int index, int windowListLength, int windowIndex)
        {
            DisplayIfValidEventAssignerControl listControl = new DisplayIfValidEventAssignerControl($"{basename}.List", regularity, regular, index);
            listControl.DisplayIfValidChanged += this.ListControlOnDisplayChanged;

            DisplayIfValidEventAssignerControl visibleControl =
                new DisplayIfValidEventAssignerControl($"{basename}.VisibleIndex", regularity, regular, index);
            visibleControl.DisplayIfValidChanged += this.VisibleControlOnDisplayChanged;

            m_listAssignerFunction = new ReadonlyStringListAssignerFunction($"{basename}.Window", regularity, regular, index, null, null);

            m_windowListLength = windowListLength;
            m_windowIndex = windowIndex;
        }

        private void VisibleControlOnDisplayChanged(object sender, ValueEventArgs e)
        {
            // A null event clears the index so the whole window goes blank; an event of the wrong
            // type is logged and the previous index kept, but the window is still resent.
            if (e != null)
            {
                if (e is IntValueEventArgs intArgs)
                {
                    m_visibleIndex = intArgs.IntValue;
                }
                else
                {
                    ((TraceSource)s_ts).TraceEvent(
                        TraceEventType.Warning,
                        0,
                        $"VisibleControlOnDisplayChanged: Control \"{((AssignerControl)sender)?.Name}\" : Expected IntValueEventArgs but got [{e?.GetType()}]");
                }
            }
            else
            {
                m_visibleIndex = null;
            }

            SendWindowUpdateStrings();
        }

        private void ListControlOnDisplayChanged(object sender, ValueEventArgs e)
        {
            // The list is handled the same way: null clears it, and a wrong type keeps the
            // previous list.
            if (e != null)
            {
                if (e is StringListValueEventArgs lsArgs)
                {
                    m_listStringCollection = lsArgs.StringListValue;
                }
                else
                {
                    ((TraceSource)s_ts).TraceEvent(
                        TraceEventType.Warning,
                        0,
                        $"ListControlOnDisplayIfValidChanged: Control \"{((AssignerControl)sender)?.Name}\" : Expected StringListValueEventArgs but got [{e?.GetType()}]");
                }
            }
            else
            {
                m_listStringCollection = null;
            }

            SendWindowUpdateStrings();
        }

        private void SendWindowUpdateStrings()
        {
            // A new list with exactly m_windowListLength entries is built on every update; a zero
            // or negative length sends an empty list.
            var listStrings = new List<string>();
            for (var i = 0; i < m_windowListLength; i++)
            {
                listStrings.Add(GetString(i));
            }

            m_listAssignerFunction.SendValue(listStrings);
        }

        /// <summary>
        /// Gets the string shown at the given position of the window.
        /// </summary>
        private string GetString(int index)
        {
            // Until both a visible index and a list are known, every position is blank.
            if (m_visibleIndex == null || m_listStringCollection == null)
            {
                return string.Empty;
            }
            else
            {
                // For example, with visible index 5, window index 2 and window length 4, positions
                // 0 to 3 read list entries 3, 4, 5 and 6, so entry 5 lands at position 2.
                int requiredIndex = m_visibleIndex.Value - m_windowIndex + index;

                // Positions before the start of the list or past its end, as happens near its
                // first or last entries, show an empty string instead of indexing out of range.
                if (requiredIndex < 0 || requiredIndex > m_listStringCollection.Count - 1)
                {
                    return string.Empty;
                }
                else
                {
                    return m_listStringCollection[requiredIndex];
                }
            }
        }
    }
}
