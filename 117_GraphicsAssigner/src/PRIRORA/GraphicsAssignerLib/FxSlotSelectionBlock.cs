using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Keeps an Fx slot selection in step with its selection functions.
    /// </summary>
    public class FxSlotSelectionBlock
    {
        #region Private Variables
        private static readonly SeverityTraceSource s_Logger = new SeverityTraceSource("FxSlotSelectionBlock");
        /// <summary>
        /// One block is shared for each combination of name, location and index.
        /// </summary>
        private static readonly Dictionary<string, FxSlotSelectionBlock> m_FxSlotDisplayBlocks = new Dictionary<string, FxSlotSelectionBlock>();
        private readonly AutoEventAssignerControl m_FoldOut;
        private SelectionFunction m_CurrentSelectionFunc;
        private readonly Dictionary<ulong, SelectionFunction> m_SelectionDictionary = new Dictionary<ulong, SelectionFunction>();
        private string m_strName;
        private AssignerFunctionLocation m_AssignmentFunctionLocation;
        private int m_iAssignedIndex;
        #endregion Variables

        #region Constructor
        /// <summary>
        /// Creates the control and assigns it to the named selected regular function.
        /// </summary>
        private FxSlotSelectionBlock(string name, AssignerFunctionLocation location, int index)
        {
            m_strName = name;
            m_AssignmentFunctionLocation = location;
            m_iAssignedIndex = index;
            // Each block has its own control, assigned to name plus ".SelectedRegular" at its own
            // index and location.
            m_FoldOut = new AutoEventAssignerControl("SelectionBlockCtrl", AssignerRegularity.PerAutomatic, 0, 0);

            m_FoldOut.DisplayChanged += OnDisplayChanged;
            m_FoldOut.PrepareChanged += OnPrepareChanged;

            Assigner.TheAssigner.AssignByName(m_FoldOut, name + ".SelectedRegular", AssignerRegularity.PerConsole, 0, index, location);
        }
        #endregion

        #region public Section


        /// <summary>
        /// Resends the current selection when the control is prepared
        /// </summary>
        /// <param name="sender">control source</param>
        /// <param name="evArgs">Event action arguments</param>
        private void OnPrepareChanged(object sender, PrepareEventArgs evArgs)
        {
            if (m_CurrentSelectionFunc != null)
            {
                m_FoldOut.Send(new RegularityRegularValueEventArgs(m_CurrentSelectionFunc.Regularity, m_CurrentSelectionFunc.Regular));
            }
        }
        /// <summary>
        /// Handles a selection received from the control
        /// </summary>
        /// <param name="sender">control source</param>
        /// <param name="e">Event action arguments</param>
        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            if (!(e is RegularityRegularValueEventArgs rrArgs))
            {
                return;
            }

            // Unlike the focus fader block, NoRegularity is ignored here and the current selection
            // stays.
            if (rrArgs.Regularity != AssignerRegularity.NotSet)
            {
                // Lookups from the control use the block's own index, not one sent with the value.
                var selectionFunction = GetSelectedFunction(rrArgs.Regularity, rrArgs.Regular, m_iAssignedIndex, true);

                if (m_CurrentSelectionFunc != selectionFunction)
                {
                    if (m_CurrentSelectionFunc != null)
                    {
                        m_CurrentSelectionFunc.Selected = false;
                    }
                    m_CurrentSelectionFunc = selectionFunction;
                }
            }
        }

        /// <summary>
        /// Create the Fx slot selection block for a name, index and location
        /// </summary>
        /// <param name="name">name of function used to make block</param>
        /// <param name="location">assignment function location</param>
        /// <param name="index">Index of the function</param>
        /// <returns>Relevent fx slot selection block</returns>
        public static FxSlotSelectionBlock GetBlock(string name, AssignerFunctionLocation location, int index)
        {
            // The key prefixes the name with its length and separates the index, so distinct
            // triples produce distinct keys.
            string strDictKey = new StringBuilder().Append(name.Length).Append(':').Append(name).Append(location).Append(',').Append(index).ToString();
            FxSlotSelectionBlock block = null;
            // The registry is static and shared by all callers, so creation is locked to keep a
            // single block per key.
            lock (m_FxSlotDisplayBlocks)
            {
                if (!m_FxSlotDisplayBlocks.TryGetValue(strDictKey, out block))
                {
                    block = new FxSlotSelectionBlock(name, location, index);
                    m_FxSlotDisplayBlocks.Add(strDictKey, block);
                }
            }
            return block;
        }

        /// <summary>
        /// Get the selected function from the block for a regularity and regular, and 
        /// create it, and think about sending changes, if necessary.
        /// </summary>
        /// <param name="assignmentName">assignment name</param>
        /// <param name="regularity">regularity</param>
        /// <param name="regular">regular</param>
        /// <param name="index">index (index of screen)</param>
        /// <param name="location">assignment function location (Last G2 Widgets)</param>
        /// <returns>Relevent selection function</returns>
        public static SelectionFunction GetSelectedFunction(string assignmentName, AssignerRegularity regularity, int regular, int index, AssignerFunctionLocation location)
        {
            // Lookups from outside never select; they only create or fetch the function.
            return GetBlock(assignmentName, location, index).GetSelectedFunction(regularity, regular, index,false);
        }

        /// <summary>
        /// Get the selected function associated with the regular
        /// </summary>
        /// <param name="regularity">Assigner regularity of function</param>
        /// <param name="regular">Regular value associated with function</param>
        /// <param name="index">index (of screen)</param>
        /// <param name="select">Select or deselect associated slot selection function</param>
        /// <returns>Relevent selection function</returns>
        public SelectionFunction GetSelectedFunction(AssignerRegularity regularity, int regular, int index, bool select)
        {
            // The context name includes the block's name, location and index, so functions from
            // different blocks get different ids.
            string strContext = new StringBuilder("Selected(").Append(m_strName).Append(',').Append(m_AssignmentFunctionLocation.ToString()).Append(',').Append(m_iAssignedIndex).Append(')').ToString();
            FunctionId resID = new FunctionId(strContext, regularity, regular, index);

            // Functions are keyed by the 64-bit hash of the id, so two ids with the same hash
            // would share one function.
            ulong idU64 = resID.HashU64;
            if (!m_SelectionDictionary.ContainsKey(idU64))
            {
                SelectionFunction function;
                function = new SelectionFunction(strContext, regular, regularity, index, select, false);

                function.OnSelect += OnSelect;
                m_SelectionDictionary.Add(idU64, function);
            }

            if (select)
            {
                m_SelectionDictionary[idU64].Selected = true;
            }

            return m_SelectionDictionary[idU64];
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Select the command
        /// </summary>
        /// <param name="selectionFunction">SelectionFunction that was created</param>
        /// <param name="select">select or deselect</param>
        private void OnSelect(SelectionFunction selectionFunction, bool select)
        {
            // Deselect sends nothing, so the controller keeps showing the last selection.
            if (select)
            {
                if (m_CurrentSelectionFunc != selectionFunction)
                {
                    if (m_CurrentSelectionFunc != null)
                    {
                        m_CurrentSelectionFunc.Selected = false;
                    }

                    m_CurrentSelectionFunc = selectionFunction;
                }

                // send whatever current function is on controller
                m_FoldOut.Send(new RegularityRegularValueEventArgs(selectionFunction.Regularity, selectionFunction.Regular));
            }
        }

        #endregion

    }
}
