using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// The main constructor of <see cref="FunctionForwardingAssignerFunction{TSelectionValueEventArgs}"/>,
    /// which the name/regularity/regular/index constructor chains to.
    /// </summary>
    public partial class FunctionForwardingAssignerFunction<TSelectionValueEventArgs>
    {
        /// <summary>
        /// Construct a <see cref="FunctionForwardingAssignerFunction{TSelectionValueEventArgs}"/> object.
        /// One control is assigned to each switched function and one to the selector function;
        /// the selector's displayed value picks the switched function that inputs go to.
        /// </summary>
        /// <param name="functionId">Identity of this function.</param>
        /// <param name="selectorFunctionId">Identity of selection control.</param>
        /// <param name="selectorFunctionLocation">Location of selection control.</param>
        /// <param name="valueEventArgsToIndex">Handler to convert selection control value into index of function to forward to.</param>
        /// <param name="switchedFunctionsLocation">Location of function which are to be forwarded to, e.g. routers.</param>
        /// <param name="switchedFunctionsIds">Ids of functions to be forwarded to.</param>
        public FunctionForwardingAssignerFunction(FunctionId functionId, FunctionId selectorFunctionId, AssignerFunctionLocation selectorFunctionLocation, ValueEventArgsToIndex valueEventArgsToIndex, AssignerFunctionLocation switchedFunctionsLocation, params FunctionId[] switchedFunctionsIds)
            : base(functionId, DisplayAs.DisplayAsProxy)
        {
            m_valueEventArgsToIndex = valueEventArgsToIndex;
            m_prepareDataLock = new object();
            m_prepareDataByControl = new Dictionary<EventAssignerControl, PrepareEventArgs>();
            m_switchedControls = new EventAssignerControl[switchedFunctionsIds.Length];

            Assigner assigner = Assigner.TheAssigner;
            for (int i = 0; i < switchedFunctionsIds.Length; i++)
            {
                var switchedControl = new EventAssignerControl(functionId.Name + ".Switched" + i, functionId.Regularity, functionId.Regular, functionId.Index);
                switchedControl.PrepareChanged += SwitchedControlPrepared;
                switchedControl.DisplayChanged += SwitchedControlDisplay;
                m_switchedControls[i] = switchedControl;
                assigner.AssignById(switchedControl, switchedFunctionsIds[i], switchedFunctionsLocation);
            }

            // The selector is assigned last, so its first value finds every switched control.
            var selectorControl = new EventAssignerControl(functionId.Name + ".Selector", functionId.Regularity, functionId.Regular, functionId.Index);
            selectorControl.PrepareChanged += SelectorPrepared;
            selectorControl.DisplayChanged += SelectorValueChanged;
            assigner.AssignById(selectorControl, selectorFunctionId, selectorFunctionLocation);
        }
    }
}
