using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.GenericControl.GenericFunctions
{
    /// <summary>
    /// An integer function joined to an integer parameter by an <see cref="IntParameterController"/>,
    /// limited to its range. The derived class sets its assigner function, storage and grouping.
    /// </summary>
    public abstract class ParameterControlIntRealGenericFunction : IntRealGenericFunction, IParameterControllerFunction<int>
    {
        private ParameterController m_parameterController;
        private Action<int> m_updateHardwareHandler;

        protected ParameterControlIntRealGenericFunction(int initialValue, int minimum, int maximum)
            : base(new RealValueEventArgs(initialValue), minimum, maximum)
        {
        }

        /// <summary>
        /// The controller of the function.
        /// </summary>
        public ParameterController ParameterController
        {
            get { return m_parameterController; }
        }

        /// <summary>
        /// Hands the applied value to the controller, which requests it on the parameter.
        /// </summary>
        protected override void UpdateHardware()
        {
            m_updateHardwareHandler?.Invoke(CurrentIntValue);
        }

        ParameterController IParameterControllerFunction.ParameterController
        {
            get { return m_parameterController; }
            set { m_parameterController = value; }
        }

        GenericFunction IParameterControllerFunction.GenericFunction
        {
            get { return this; }
        }

        int IParameterControllerFunction<int>.CurrentValue
        {
            get { return CurrentIntValue; }
        }

        void IParameterControllerFunction<int>.SetValue(int value)
        {
            SetValue(new RealValueEventArgs(value), true);
        }

        void IParameterControllerFunction<int>.SetUpdateHardwareHandler(Action<int> handler)
        {
            m_updateHardwareHandler = handler;
        }
    }
}
