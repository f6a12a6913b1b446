using System;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.UIConfig;
using AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Represents a set of page asssigner groups of the same hierarchy but
    /// different pages, all controlled by a single master paged group assigner
    /// function. The master page group assigner function controls which page is visible
    /// in all the assigner groups that are part of the PageSet.
    /// </summary>
    public class TextFileTable
    {
        /// <summary>
        /// Create a new PageSet.
        /// </summary>
        /// <param name="setName">Name of the control groups that make up the page set.</param>
        /// <param name="level">Hierarchy level</param>
        /// <param name="firstSubgroup">First subgroup of the sub-hierarchy</param>
        /// <param name="lastSubgroup">Last subgroup of the sub-hierarchy</param>
        /// <param name="layerName">Name of layer that the assigner functions
        /// belong to.</param>
        /// <param name="masterId">Unique id for the master
        /// paged group assigner function.</param>
        /// <param name="minVisibility">Visibility to use for the pages while the
        /// master paged group assigner function is invisible.</param>
        /// <param name="emptyTypeId">Group to show on a page that has no
        /// function group to show.</param>
        public TextFileTable(string setName, AssignerRegularity level, int firstSubgroup, int lastSubgroup,
            string layerName, NetworkFunctionId masterId,
            AssignerRegularity minVisibility = AssignerRegularity.Invisible, FunctionGroupId emptyTypeId = null)
        {
            // When the master is invisible, this visibility stands in for it, so the pages can
            // still show groups; left at Invisible, every page shows the empty group.
            m_emptyTypeLimit = minVisibility;
            m_emptyTypeId = emptyTypeId;
            // One page per subgroup, inclusive at both ends; firstSubgroup 2 and lastSubgroup 5
            // give four pages. A last below the first gives no pages.
            m_pages = new List<ServerLayout>(1 + lastSubgroup - firstSubgroup);
            for (int i = firstSubgroup; i <= lastSubgroup; ++i)
            {
                var groupId = new ControlGroupId(setName, level, i, 0);
                var group = Singleton<GroupSite>.Instance.ExtractProject(groupId);
                if (group == null)
                {
                    PagedGroupAssignerTrace.TraceEvent(TraceEventType.Error, 0,
                        "PagedGroupAssigner: Cannot find control group {0}", groupId);
                    // A missing group fails the whole set, so a set never runs with a gap in its
                    // page list.
                    throw new ArgumentException("PagedGroupAssigner: Cannot find control group " + groupId);
                }
                m_pages.Add(group);
            }
            // Cached because GetPageId divides by it; with no pages that division would throw on
            // every update.
            m_pageCount = m_pages.Count;

            m_masterName = layerName;

            // Set up the assign thread
            Thread thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = $"SelectedPathGroupAssigner {setName} Assign Thread"
            };
            // The thread is started before the master is assigned, so it is already waiting when
            // the first DisplayChanged arrives.
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();

            m_auto = new AutoEventAssignerControl("Automatic", AssignerRegularity.AutomaticToAssignerFunction, 0, 0);
            m_auto.DisplayChanged += OnMasterDisplayChanged;
            // Assignment comes last so the handler is attached before any master value can be
            // delivered.
            Assigner.TheAssigner.AssignById(m_auto, masterId, masterId.Location);
        }
        /// <summary>
        /// Logging of paged group assigner messages.
        /// </summary>
        private static readonly SeverityTraceSource PagedGroupAssignerTrace = new SeverityTraceSource("PagedGroupAssigner", true);

        /// <summary>
        /// Callback to catch latest values of the master page number
        /// assigner function.
        /// </summary>
        private void OnMasterDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs values = e as RegularityRegularValueEventArgs;
            if (values != null)
            {
                // m_first forces the first callback through even when it matches the defaults (Vis
                // default, value -1), so the pages are set at least once.
                bool valuesNew = (values.Regularity != m_targetVis ||
                        values.Regular != m_targetValue ||
                        m_first);
                if (valuesNew)
                {
                    // New values
                    m_targetVis = values.Regularity;
                    m_targetValue = values.Regular;
                    m_first = false;
                    // Tell the assign thread it has something to do.
                    SignalUpdate();
                }
            }
        }

        private void SignalUpdate()
        {
            // Atomically update the latest values
            lock (m_lock)
            {
                // Both fields are written under the lock so the assign thread never reads a
                // visibility from one update with a value from another.
                m_v.visibility = m_targetVis;
                m_v.value = m_targetValue;
            }
            // Wake-up assign thread.
            m_updateEvent.Set();
        }

        /// <summary>
        /// Maps the master's visibility and value to the function group for one page, or to
        /// m_emptyTypeId (possibly null) when there is nothing to show.
        /// </summary>
        private FunctionGroupId GetPageId(AssignerRegularity targetVis, int targetValue, int page)
        {
            FunctionGroupId page_id;
            AssignerRegularity actualTargetVis;
            int actualTargetValue;
            if (targetVis == AssignerRegularity.Invisible)
            {
                actualTargetVis = m_emptyTypeLimit;
                // With the master invisible, the fallback visibility starts at its first page
                // block.
                actualTargetValue = actualTargetVis.Min();
            }
            else
            {
                actualTargetVis = targetVis;
                actualTargetValue = targetValue;
            }

            if (actualTargetVis == AssignerRegularity.Invisible)
            {
                // Nothing to show, so use the empty group.
                page_id = m_emptyTypeId;
            }
            else
            {
                // Rounds the value down to the start of its block of m_pageCount values. With Min
                // 1, four pages and value 7: offset (7-1)/4 = 1, so page 2 gets 1*4+2+1 = 7.
                int offset = (actualTargetValue - actualTargetVis.Min()) / m_pageCount;
                int targetPage = offset * m_pageCount + page + actualTargetVis.Min();
                // Only the upper end is checked; in the last block, pages beyond Max show the
                // empty group while the earlier ones still show groups.
                if (targetPage > actualTargetVis.Max())
                {
                    // Requests outside the range show the empty group.
                    page_id = m_emptyTypeId;
                }
                else
                {
                    // Make a group id given visibility, level, value
                    page_id = new FunctionGroupId(m_masterName, actualTargetVis,
                        targetPage, 0);
                }
            }

            return page_id;
        }

        /// <summary>
        /// Thread callback which waits on an event, sent when any of the parameters
        /// controlling the master paged group assigner function have changed. It then
        /// picks the function group for each page given the master parameters and
        /// assigns it to that page, or clears the page if there is none.
        /// </summary>
        private void AssignThread()
        {
            // Reduce the scheduling priority of this thread to normal.
            ToolbarEventArgsServerLayout.UncheckMethod();

            TextFileTable.Value latest = new TextFileTable.Value();
            // Runs for the life of the process; as a background thread it does not keep the
            // process alive.
            while (m_updateEvent.WaitOne())
            {
                try
                {
                    // Atomic update of the latest values
                    lock (m_lock) latest.CopyFrom(m_v);
                    // Light the correct page
                    for (int i = 0; i < m_pages.Count; ++i)
                    {
                        ServerLayout page = m_pages[i];
                        FunctionGroupId pageId = GetPageId(latest.visibility, latest.value, i);
                        PartitionEventArgs pageEvent;
                        if (pageId != null)
                        {
                            // A lookup that fails is logged and the page is then cleared, so it
                            // never keeps showing a stale group.
                            pageEvent = Singleton<GroupSite>.Instance.AllocatePlugin(pageId);
                            if (pageEvent == null)
                            {
                                PagedGroupAssignerTrace.TraceEvent(TraceEventType.Error, 0,
                                    "Failed to find FunctionGroup {0}", pageId);
                            }
                        }
                        else
                        {
                            pageEvent = null;
                        }
                        if (pageEvent != null)
                        {
                            // A particular paged group assigner function should be assigned to this
                            // particular group assigner page.
                            Singleton<GroupSite>.Instance.ExtractTreeNode(page, pageEvent);
                        }
                        else
                        {
                            // No paged group assigner should be visible on this page assigner
                            // group.
                            Singleton<GroupSite>.Instance.AttachMenuItem(page);
                        }
                    }
                }
                catch (Exception ex)
                {
                    PagedGroupAssignerTrace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        /// <summary>
        /// Master switch.
        /// </summary>
        private readonly AutoEventAssignerControl m_auto;
        /// <summary>
        /// Array of handles to the individual page group assigners.
        /// </summary>
        private readonly List<ServerLayout> m_pages;
        /// <summary>
        /// Count of the number of pages.
        /// </summary>
        private readonly int m_pageCount;
        /// <summary>
        /// Name of the layer of the function groups shown on the pages.
        /// </summary>
        private readonly string m_masterName;
        /// <summary>
        /// Group id to use to represent an empty
        /// </summary>
        private readonly FunctionGroupId m_emptyTypeId;
        /// <summary>
        /// Visibility to use when the page set is made invisible.
        /// </summary>
        private readonly AssignerRegularity m_emptyTypeLimit;
        /// <summary>
        /// Object to use for atomic update of the latest mastered control values.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Event to use to wake up the thread which updates the control screens.
        /// </summary>
        private readonly AutoResetEvent m_updateEvent = new AutoResetEvent(false);
        /// <summary>
        /// Structure holding the values of the master control.
        /// </summary>
        private struct Value
        {
            /// <summary>
            /// Written only under m_lock by SignalUpdate and read only through CopyFrom under the
            /// same lock.
            /// </summary>
            public AssignerRegularity visibility;
            public int value;
            /// <summary>
            /// Copies the values of another instance.
            /// </summary>
            /// <param name="other">Values to copy</param>
            public void CopyFrom(Value other)
            {
                this.visibility = other.visibility;
                this.value = other.value;
            }
        }
        /// <summary>
        /// The previous value of the master control.TargetValue attribute.
        /// </summary>
        private int m_targetValue = -1;
        /// <summary>
        /// The previous value of the master control.TargetVis attribute.
        /// </summary> 
        private AssignerRegularity m_targetVis;
        /// <summary>
        /// The value of the master control.
        /// </summary>
        private Value m_v = new Value();
        /// <summary>
        /// Flag to indicate first callback to get master control visibility and
        /// value after Pmac functions are assigned by PmacAssigner.
        /// </summary>
        private bool m_first = true;
    } // end of class TextFileTable
}
