/*
 * Tracks which single path is selected on the tablet and reflects it through a per-console
 * assigner control. One TabletPathSelectFunction is built for every regular of every layerable
 * path regularity. When one asks to be selected, function_OnSelect deselects the previous one and
 * sends its regularity and regular on the control, and a NotSet value clears the selection. Values
 * arriving on the control from elsewhere move m_currentSelected the same way, and
 * SwitchSelectedPathBase reassigns the control between the small screen's selection and this
 * block's own per-console function.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIConfig;

namespace PRIRORA.LiveTabletBridge
{
    public class TabletSelectedPathBlock
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TabletSelectedPathBlock");

        private readonly AutoEventAssignerControl m_selectionBlockCtrl;
        /// <summary>
        /// At most one function is held here, and every path that changes it first turns the
        /// previous one's Selected off.
        /// </summary>
        private TabletPathSelectFunction m_currentSelected;

        private readonly string m_instancePrefix;
        /// <summary>
        /// Filled once in the constructor and keyed by regularity and regular; lookups for pairs
        /// not created here return null.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, TabletPathSelectFunction> m_isSelectedFunctionsNew =
        new Dictionary<RegularAndRegularity, TabletPathSelectFunction>();

        public TabletSelectedPathBlock(string instancePrefix)
        {
            m_instancePrefix = instancePrefix;

            foreach (var pathRegularity in PathRegularityConfig.AllLayerablePathRegularities)
            {
                var regulars = AssignerRegularityHelper.AllRegulars(pathRegularity);
                foreach (var pathRegular in regulars)
                {
                    m_isSelectedFunctionsNew[new RegularAndRegularity(pathRegularity, pathRegular)] = BuildIsSelectedFunctionNew(pathRegularity, pathRegular);
                }
            }

            // The control is assigned to a function named with the instance prefix, so instances
            // with different prefixes do not share a selection function.
            m_selectionBlockCtrl = new AutoEventAssignerControl(m_instancePrefix + "TabletSelectedPathBlockCtrl", AssignerRegularity.PerConsole);
            m_selectionBlockCtrl.DisplayChanged += selectionBlockCtrl_DisplayChanged;
            m_selectionBlockCtrl.PrepareChanged += m_selectionBlockCtrl_PrepareChanged;
            Assigner.TheAssigner.AssignByName(
                m_selectionBlockCtrl,
                m_instancePrefix + "TabletSelectedPath",
                AssignerRegularity.PerConsole, 
                0,
                0,
                AssignerFunctionLocation.Here);
        }

        /// <summary>
        /// With followsSmallScreen true, the local selection is dropped and the control follows the
        /// front panel's small-screen selected path. With false, the control goes back to the same
        /// prefixed per-console function the constructor assigned.
        /// </summary>
        public void SwitchSelectedPathBase(bool followsSmallScreen)
        {
            NetworkFunctionId assignedFunctionId;

            const int assignableFunctionRegular = 0;

            if (followsSmallScreen)
            {
                if (m_currentSelected != null)
                {
                    m_currentSelected.Selected = false;
                    m_currentSelected = null;
                }
                
                const int smallScreenRegular = 0;

                assignedFunctionId = new NetworkFunctionId("SmallScreenSelectedPath",
                                                            AssignerRegularity.PerConsole,
                                                            smallScreenRegular,
                                                            0,
                                                            AssignerFunctionLocation.FrontPanel);
            }
            else
            {
                assignedFunctionId = new NetworkFunctionId(m_instancePrefix + "TabletSelectedPath",
                    AssignerRegularity.PerConsole,
                    assignableFunctionRegular,
                    0,
                    AssignerFunctionLocation.Here);
            }
            
            Assigner.TheAssigner.AssignByName(
              m_selectionBlockCtrl,
              assignedFunctionId.Name,
              assignedFunctionId.Regularity,
              assignedFunctionId.Regular,
              assignedFunctionId.Index,
              assignedFunctionId.Location);
        }

        /// <summary>
        /// When the control prepares, the current selection is sent again on it; when nothing is
        /// selected, nothing is sent.
        /// </summary>
        void m_selectionBlockCtrl_PrepareChanged(object sender, PrepareEventArgs e)
        {
            if (m_currentSelected == null)
                return;

            m_selectionBlockCtrl.Send(
                new RegularityRegularValueEventArgs(
                    m_currentSelected.Regularity,
                    m_currentSelected.Regular));
        }

        // responsible for updating m_currentSelected based on value passed through
        // m_selectionBlockCtrl
        void selectionBlockCtrl_DisplayChanged(object sender, ValueEventArgs e)
        {
            var selectedPath = e as RegularityRegularValueEventArgs;
            if (selectedPath == null)
                return;

            // NotSet clears the selection without sending anything back on the control.
            if (selectedPath.Regularity == AssignerRegularity.NotSet)
            {
                if (m_currentSelected != null)
                {
                    m_currentSelected.Selected = false;
                    m_currentSelected = null;
                }
            }
            else
            {
                // GetIsSelectedFunction traces an unknown pair, and the value is then ignored,
                // leaving the current selection as it was.
                var newSelected = GetIsSelectedFunction(selectedPath.Regularity, selectedPath.Regular);
                if (newSelected == null)
                    return;

                // Selected is set directly rather than through InputSelect, so nothing is sent
                // back on the control; if the path was already current, the method stops here.
                newSelected.Selected = true;

                if (ReferenceEquals(m_currentSelected, newSelected))
                    return;

                if (m_currentSelected != null)
                {
                    m_currentSelected.Selected = false;
                }

                m_currentSelected = newSelected;
            }
        }

        public TabletPathSelectFunction GetIsSelectedFunction(AssignerRegularity regularity,
                                                       int regular)
        {
            TabletPathSelectFunction mGetIsSelectedFunction;
            if (!m_isSelectedFunctionsNew.TryGetValue(new RegularAndRegularity(regularity, regular),
                out mGetIsSelectedFunction))
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    0,
                    "No Selected Function exists for {0} {1}.",
                    regularity,
                    regular);
            }
            return mGetIsSelectedFunction;
        }

        private TabletPathSelectFunction BuildIsSelectedFunctionNew(AssignerRegularity pathRegularity, int pathRegular)
        {
            return new TabletPathSelectFunction(
                    m_instancePrefix + "IsTabletSelectedPath",
                    pathRegularity,
                    pathRegular,
                    0,
                    this
                    );
        }
        /// <summary>
        /// Always returns true, so InputSelect always applies the requested state. Deselecting a
        /// function that is not the current one sends nothing.
        /// </summary>
        public bool function_OnSelect(TabletPathSelectFunction function,
            bool selected)
        {
            if (selected)
            {
                if (!ReferenceEquals(m_currentSelected, function))
                {
                    var oldSelected = m_currentSelected;
                    m_currentSelected = function;
                    // The displaced function is cleared through its Selected setter, which only
                    // updates its LED and so does not re-enter this method.
                    if (oldSelected != null)
                    {
                        oldSelected.Selected = false; // needed to make logic work
                    }
                }

                // The selection is sent even when the function was already current.
                m_selectionBlockCtrl.Send(new RegularityRegularValueEventArgs(
                    function.Regularity,
                    function.Regular)
                    );
            }
            else if (ReferenceEquals(m_currentSelected, function))
            {
                m_currentSelected = null;
                // Regularity NotSet with regular 0 is the value meaning no path is selected, which
                // matches the check in selectionBlockCtrl_DisplayChanged.
                m_selectionBlockCtrl.Send(new RegularityRegularValueEventArgs(
                    AssignerRegularity.NotSet,
                    0)
                    );
            }
            return true;

        }
    }
}
