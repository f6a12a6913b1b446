using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Non-standard <see cref="AssignerFunction"/> that forwards all received events 
    /// to a function selected from a group of functions by the value of a selection control.
    /// Display and prepare data of the currently selected function are passed on to the controls of this function.
    /// </summary>
    public partial class FunctionForwardingAssignerFunction<TSelectionValueEventArgs> : AssignerFunction where TSelectionValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Called to work out which index the selection <see cref="ValueEventArgs"/> value corresponds with.
        /// </summary>
        /// <param name="args"><see cref="ValueEventArgs"/> to be converted.</param>
        /// <returns>Selection index or -1 if conversion could not be achieved.</returns>
        public delegate int ValueEventArgsToIndex(TSelectionValueEventArgs args);

        /// <summary>
        /// Construct a <see cref="FunctionForwardingAssignerFunction{TSelectionValueEventArgs}"/> object.
        /// </summary>
        /// <param name="functionName">Name for this function.</param>
        /// <param name="functionRegularity">Regularity number for this function.</param>
        /// <param name="functionRegular">Regular number for this function.</param>
        /// <param name="functionIndex">Index for this function.</param>
        /// <param name="selectorFunctionId">Identity of selection control.</param>
        /// <param name="selectorFunctionLocation">Location of selection control.</param>
        /// <param name="valueEventArgsToIndex">Handler to convert selection control value into index of function to forward to.</param>
        /// <param name="switchedFunctionsLocation">Location of function which are to be forwarded to, e.g. routers.</param>
        /// <param name="switchedFunctionsIds">Ids of functions to be forwarded to.</param>
        public FunctionForwardingAssignerFunction(string functionName, AssignerRegularity functionRegularity, int functionRegular, int functionIndex, FunctionId selectorFunctionId, AssignerFunctionLocation selectorFunctionLocation, ValueEventArgsToIndex valueEventArgsToIndex, AssignerFunctionLocation switchedFunctionsLocation, params FunctionId[] switchedFunctionsIds)
            : this(new FunctionId(functionName, functionRegularity, functionRegular, functionIndex), selectorFunctionId, selectorFunctionLocation, valueEventArgsToIndex, switchedFunctionsLocation, switchedFunctionsIds)
        {
        }

        /// <summary>
        /// Used when no prepare data has yet been taken from the selected function: input is not
        /// required and no output is available.
        /// </summary>
        private static readonly PrepareEventArgs DefaultPrepareData = new PrepareEventArgs { InputValid = InputValidity.InputValidUnknown, OutputValid = OutputValidity.OutputInvalid };

        private readonly EventAssignerControl[] m_switchedControls;
        private EventAssignerControl m_selectedControl;
        private readonly ValueEventArgsToIndex m_valueEventArgsToIndex;
        private readonly Dictionary<EventAssignerControl, PrepareEventArgs> m_prepareDataByControl;
        private readonly object m_prepareDataLock;

        private void ApplyPrepareData(PrepareEventArgs prepareData)
        {
            // A clone is stored so that later changes to the cached prepare data of a switched
            // control do not alter this function's own PrepareData.
            PrepareData = (PrepareEventArgs)prepareData.Clone();
            // Displays are not refreshed here; the caller refreshes the selected control's display
            // itself where needed.
            PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        /// <summary>
        /// Supplies default prepare data if none has been taken from the selected function.
        /// </summary>
        protected override void CollatePrepareData()
        {
            if (PrepareData == null)
            {
                PrepareData = DefaultPrepareData;
            }
        }

        private void SelectorPrepared(object sender, PrepareEventArgs e)
        {
        }

        private void SelectorValueChanged(object sender, ValueEventArgs e)
        {
            TSelectionValueEventArgs selectionValue = e as TSelectionValueEventArgs;
            int index = m_valueEventArgsToIndex(selectionValue);
            // An index outside the range of switched controls, including the -1 returned when
            // conversion fails, clears the selection, so inputs are then dropped.
            m_selectedControl = index >= 0 && index < m_switchedControls.Length ? m_switchedControls[index] : null;
            // The field is copied to a local so that a concurrent reselection cannot change the
            // control between the null check and its use below.
            EventAssignerControl selectedControl = m_selectedControl;
            if (selectedControl != null)
            {
                PrepareEventArgs prepareData = null;
                lock (m_prepareDataLock)
                {
                    // Prepare data cached from the control's last Prepare event; a control that
                    // has never prepared leaves this null, and the current PrepareData is kept.
                    m_prepareDataByControl.TryGetValue(selectedControl, out prepareData);
                }
                if (prepareData != null)
                {
                    ApplyPrepareData(prepareData);
                }
                // Asks the newly selected control to resend its display so this function's
                // displays show the new selection's state straight away.
                selectedControl.RefreshDisplay();
            }
        }

        private void SwitchedControlPrepared(object sender, PrepareEventArgs e)
        {
            EventAssignerControl control = sender as EventAssignerControl;
            if (control != null)
            {
                lock (m_prepareDataLock)
                {
                    // Cached for every switched control, selected or not, so that selecting one
                    // later can apply its latest prepare data at once.
                    m_prepareDataByControl[control] = e;
                }
                // Only the selected control's prepare data reaches this function's own controls.
                if (m_selectedControl == control)
                {
                    ApplyPrepareData(e);
                }
            }
        }

        private void SwitchedControlDisplay(object sender, ValueEventArgs e)
        {
            // Display data from unselected controls is ignored, so only the current selection
            // drives the displays.
            if (m_selectedControl == sender as EventAssignerControl)
            {
                SendToDisplays(e);
            }
        }

        /// <summary>
        /// Receive an <see cref="ValueEventArgs"/> event and forward it to the selected function.
        /// </summary>
        /// <param name="e"><see cref="ValueEventArgs"/> received.</param>
        protected internal override void Input(ValueEventArgs e)
        {
            // Read once into a local because the selection can change on another event while this
            // input is being forwarded.
            EventAssignerControl selectedControl = m_selectedControl;
            if (selectedControl != null)
            {
                selectedControl.Send(e);
            }
        }
    }
}
