using System;
using System.Globalization;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.GenericControl.GenericFunctions
{
    /// <summary>
    /// A real function joined to a real parameter (a gain held as a double or a float) by a
    /// <see cref="ParameterController{T}"/>, limited to its range. The derived class sets its
    /// assigner function, storage and grouping, and may show the parameter's value moved
    /// (<see cref="ToShownValue"/>, <see cref="ToParameterValue"/>).
    /// </summary>
    public abstract class ParameterControlRealGenericFunction<T> : RealGenericFunction, IParameterControllerFunction<T>
        where T : struct, IConvertible
    {
        private ParameterController m_parameterController;
        private Action<T> m_updateHardwareHandler;

        protected ParameterControlRealGenericFunction(double initialValue, double minimum, double maximum)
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
        /// The value the function shows for a value of the parameter.
        /// </summary>
        protected virtual double ToShownValue(T parameterValue)
        {
            return parameterValue.ToDouble(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value of the parameter a value the function shows stands for.
        /// </summary>
        protected virtual T ToParameterValue(double shownValue)
        {
            return (T)Convert.ChangeType(shownValue, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Hands the applied value to the controller, which requests it on the parameter.
        /// </summary>
        protected override void UpdateHardware()
        {
            m_updateHardwareHandler?.Invoke(ToParameterValue(CurrentRealValue.RealValue));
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

        T IParameterControllerFunction<T>.CurrentValue
        {
            get { return ToParameterValue(CurrentRealValue.RealValue); }
        }

        void IParameterControllerFunction<T>.SetValue(T value)
        {
            SetValue(new RealValueEventArgs(ToShownValue(value)), true);
        }

        void IParameterControllerFunction<T>.SetUpdateHardwareHandler(Action<T> handler)
        {
            m_updateHardwareHandler = handler;
        }
    }
}
