/*
 * Defines a boolean generic function that starts as false, is set up as a switch assigner function
 * with showfile storage and no grouping, and passes every hardware update to a callback supplied
 * by its creator.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner.GenericFunctions;
using PRIRORA.OscControl.Assigner;
using System;

namespace PRIRORA.OscControl.Assigner.GenericFunctions
{
    class OscControlEnabledFunction : BoolGenericFunction
    {
        private readonly Action m_valueChangedHandler;

        public OscControlEnabledFunction(FunctionId functionId, string[] legends, Action valueChangedHandler)
            : base(BoolValueEventArgs.False, false)
        {
            // Initialise the necessary functions.
            SetFunctions
            (
                new SwitchGenericAssignerFunction
                (
                    functionId,
                    legends,
                    this
                ),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this)
            );

            // Register the value change handler.
            m_valueChangedHandler = valueChangedHandler;
        }

        /// <summary>
        /// Runs the constructor's handler each time the base class asks for a hardware update, so
        /// the handler must not be null.
        /// </summary>
        protected override void UpdateHardware()
        {
            m_valueChangedHandler.Invoke();
        }
    }
}
