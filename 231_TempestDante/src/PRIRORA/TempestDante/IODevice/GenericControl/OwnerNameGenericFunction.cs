/*
 * A text control for an owner name that starts empty and gets its value through a parameter
 * controller rather than from hardware. The constructor wires an assigner function carrying the
 * "Ownr"/"Owner" legends, no storage, and either the supplied grouping or none. It then marks the
 * assigner input invalid. The interface members store the controller reference and wrap incoming
 * strings in TextValueEventArgs. The hardware-update handler is dropped and UpdateHardware does
 * nothing, so value changes produce no hardware output from this class.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    public class OwnerNameGenericFunction : TextGenericFunction, IParameterControllerFunction<string>
    {
        #region Construction and Initialization
        public OwnerNameGenericFunction(
            FunctionId functionId,
            Func<GenericFunction, GenericGrouping> genericGroupingFactory = null)
            : base(DefaultValue,false)
        {
            // The static DefaultValue and Legends are initialised before any instance constructor
            // runs, so both are ready here.
            SetFunctions(
                new TextGenericAssignerFunction(functionId, Legends,
                    this),
                new NoGenericStorage(this),
                genericGroupingFactory != null
                    ? genericGroupingFactory.Invoke(this)
                    : new NoGenericGrouping(this)
            );
            // This runs after SetFunctions, because GenericAssignerFunction is only available once
            // the assigner has been set.
            GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
        }
        #endregion

        #region Static Data
        private static readonly TextValueEventArgs DefaultValue = new TextValueEventArgs(String.Empty);
        private static readonly string[] Legends = new []
        {
            "Ownr",
            "Owner",
        };

        #endregion

        #region Properties
        public GenericFunction GenericFunction { get { return this; } }
        #endregion

        #region IParameterControllerFunction implementation
        ParameterController IParameterControllerFunction.ParameterController
        {
            get { return parameterController; }
            set { parameterController = value; }
        }
        private ParameterController parameterController = null;

        /// <summary>
        /// The value is read from the base class's current text, not from the stored controller.
        /// </summary>
        string IParameterControllerFunction<string>.CurrentValue
        {
            get { return CurrentTextValue.TxtValue; }
        }

        void IParameterControllerFunction<string>.SetValue(string value)
        {
            SetValue(new TextValueEventArgs(value), true);
        }

        void IParameterControllerFunction<string>.SetUpdateHardwareHandler(Action<string> handler)
        {
        }
        #endregion

        #region Overrides of TextGenericFunction
        protected override void UpdateHardware()
        {
        }
        #endregion
    }
}
