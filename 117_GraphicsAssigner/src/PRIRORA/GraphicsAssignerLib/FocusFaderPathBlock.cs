using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PRIRORA.GraphicsAssignerLib
{
    using FilteredFunctionTuple = Tuple<AssignerRegularity, int>;
    /// <summary>
    /// Keeps the FocusFader path selection in step with its selection functions.
    /// </summary>
    public class FocusFaderPathBlock : Singleton<FocusFaderPathBlock>
    {
        #region Private Variables

        private static readonly SeverityTraceSource s_Logger = new SeverityTraceSource("FocusFaderPathBlock");
        /// <summary>
        /// One control per block, assigned by name to FocusFaderPath when the singleton is built.
        /// </summary>
        private readonly AutoEventAssignerControl m_FoldOut;
        private SelectionFunction m_CurrentSelectionFunc;
        private readonly Dictionary<FilteredFunctionTuple, SelectionFunction> m_SelectionDictionary = new Dictionary<FilteredFunctionTuple, SelectionFunction>();

        #endregion Variables

        #region Constructor
        /// <summary>
        /// Creates the control and assigns it to the FocusFaderPath function.
        /// </summary>
        public FocusFaderPathBlock()
        {
            m_FoldOut = new AutoEventAssignerControl("FocusFaderPathBlockCtrl", AssignerRegularity.PerConsole, 0, 0);

            m_FoldOut.DisplayChanged += OnDisplayChanged;
            m_FoldOut.PrepareChanged += OnPrepareChanged;

            Assigner.TheAssigner.AssignByName(m_FoldOut, "FocusFaderPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        }
        #endregion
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
            // Values of any other type are ignored.
            if (!(e is RegularityRegularValueEventArgs rrArgs))
            {
                return;
            }
            // Clear the current selection.
            if (rrArgs.Regularity == AssignerRegularity.NotSet)
            {
                // NoRegularity clears the selection without sending anything back to the control.
                if (m_CurrentSelectionFunc != null)
                {
                    m_CurrentSelectionFunc.Selected = false;
                    m_CurrentSelectionFunc = null;
                }
                return;
            }

            // Asking for the function with select true may raise OnSelect, which can already
            // change the current function and echo it to the control.
            var selectionFunction = GetSelectedFunction(rrArgs.Regularity, rrArgs.Regular, true);

            // This only steps in when no OnSelect callback has already made the function current.
            if (m_CurrentSelectionFunc != selectionFunction)
            {
                if (m_CurrentSelectionFunc != null)
                {
                    m_CurrentSelectionFunc.Selected = false;
                }
                m_CurrentSelectionFunc = selectionFunction;
            }

        }

        /// <summary>
        /// Select or deselect a selection function
        /// </summary>
        /// <param name="selectionFunction">Function to select</param>
        /// <param name="select">Select or deselect</param>
        private void OnSelect(SelectionFunction selectionFunction, bool select)
        {
            // Only one function is current at a time; turning the old one off happens before the
            // new one is recorded.
            if (select)
            {
                if(m_CurrentSelectionFunc != selectionFunction)
                {
                    if (m_CurrentSelectionFunc != null )
                    {   // deselect current function
                        m_CurrentSelectionFunc.Selected = false;    
                    }

                    m_CurrentSelectionFunc = selectionFunction;     // New current function
                }

                // send whatever current function is on controller
                m_FoldOut.Send(new RegularityRegularValueEventArgs(selectionFunction.Regularity, selectionFunction.Regular));
            }
            else
            {
                // deselected - clear the FocusFader selection on the controller
                m_FoldOut.Send(new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0));
            }

        }

        /// <summary>
        /// Get SelectionFunction
        /// </summary>
        /// <param name="regularity">AssignerRegularity of function</param>
        /// <param name="regular">Regular value associated to function index</param>
        /// <param name="select">SelectionFunction </param>
        /// <returns></returns>
        public SelectionFunction GetSelectedFunction(AssignerRegularity regularity, int regular, bool select = false)
        {
            // Create tuple
            var filterFunctionTuple = new FilteredFunctionTuple(regularity, regular);

            // If function isn't in dictionary, create selection function        
            if (!m_SelectionDictionary.ContainsKey(filterFunctionTuple))
            {
                // Created on first request and kept for the life of the block, so each address
                // maps to exactly one function.
                var function = new SelectionFunction("FocusFaderPath()", regular, regularity, 0, select, true );
                function.OnSelect += OnSelect;
                m_SelectionDictionary.Add(filterFunctionTuple, function);
            }

            // If value is true, select new selection function
            if (select)
            {
                // Setting Selected to true on every select request can raise OnSelect again even
                // when this function is already current.
                m_SelectionDictionary[filterFunctionTuple].Selected = true;
            }

            // Return selection Function
            return m_SelectionDictionary[filterFunctionTuple];
        }
    }
}
