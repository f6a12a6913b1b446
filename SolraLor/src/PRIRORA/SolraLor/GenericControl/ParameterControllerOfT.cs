using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Joins a parameter of values of type T to a function of the same type: each value update of
    /// the parameter is shown on the function, and each value applied to the function is requested
    /// on the parameter while the controller has control.
    /// </summary>
    public class ParameterController<T> : ParameterController, IControlsParameter<T>
    {
        private readonly IParameterControllerFunction<T> m_function;

        public ParameterController(IParameterControllerFunction<T> function)
            : base(function)
        {
            m_function = function;
            m_function.SetUpdateHardwareHandler(OnFunctionValueApplied);
        }

        public override bool Controls(Parameter parameter)
        {
            return parameter is Parameter<T>;
        }

        protected override void OnAttached(Parameter parameter)
        {
            var typedParameter = (Parameter<T>)parameter;
            typedParameter.ValueUpdated += OnParameterValueUpdated;

            // A function whose value is recalled from the snapshots holds the primary state: with
            // control, the parameter is set to it; otherwise the function shows the parameter.
            T value;
            if (AppliesValueToParameterUponAttachmentAsPrimaryStateRecaller && HasControl
                && GenericFunction.GenericStorage is SnapshotStorageGenericStorage)
            {
                typedParameter.RequestSet(m_function.CurrentValue);
            }
            else if (typedParameter.GetValue(out value))
            {
                m_function.SetValue(value);
            }
        }

        /// <summary>
        /// The controller functions of the function's grouping slaves; noSlavesHaveExpectedValue
        /// tells whether none of them holds this function's value.
        /// </summary>
        public IEnumerable<IParameterControllerFunction> GetSlaveParameterControllerFunctions(out bool noSlavesHaveExpectedValue)
        {
            var slaves = GroupingSlaveFunctions.OfType<IParameterControllerFunction<T>>().ToArray();
            var expected = m_function.CurrentValue;
            noSlavesHaveExpectedValue = !slaves.Any(slave => EqualityComparer<T>.Default.Equals(slave.CurrentValue, expected));
            return slaves;
        }

        /// <summary>
        /// The value a grouping master's parameter takes from its slaves: by default, when every
        /// grouping slave holds one value, that value; false when the slaves differ or there are
        /// none. A controller may give the master another value.
        /// </summary>
        protected virtual bool ApplyParameterValuesToGroupingMasterWhenAllSlavesHaveValue(out T parameterValue)
        {
            var slaves = GroupingSlaveFunctions.OfType<IParameterControllerFunction<T>>().ToArray();
            parameterValue = slaves.Length > 0 ? slaves[0].CurrentValue : default(T);
            var first = parameterValue;
            return slaves.Length > 0 && slaves.All(slave => EqualityComparer<T>.Default.Equals(slave.CurrentValue, first));
        }

        /// <summary>
        /// As a grouping master, requests on the parameter the value its slaves give it.
        /// </summary>
        private void ApplyParameterValuesToGroupingMaster()
        {
            T value;
            if (ApplyParameterValuesToGroupingMasterWhenAllSlavesHaveValue(out value))
            {
                RequestOnParameter(value);
            }
        }

        protected override void OnDetached(Parameter parameter)
        {
            ((Parameter<T>)parameter).ValueUpdated -= OnParameterValueUpdated;
        }

        private void OnParameterValueUpdated(object sender, ParameterValueUpdatedEventArgs<T> e)
        {
            m_function.SetValue(e.Value);
        }

        private void OnFunctionValueApplied(T value)
        {
            // A slave's new value may settle its grouping masters' parameters.
            ForAllGroupingMasterFunctions(master => (master.ParameterController as ParameterController<T>)?.ApplyParameterValuesToGroupingMaster());

            if (!AppliesParameterValuesViaGroupingMasterWhenMonoSlave && GroupingMasterFunctions.Count == 1)
            {
                return;
            }

            RequestOnParameter(value);
        }

        private void RequestOnParameter(T value)
        {
            var parameter = Parameter as Parameter<T>;
            if (parameter == null || !HasControl)
            {
                return;
            }

            // A value the parameter already holds, such as one it has just shown, is not asked
            // for again.
            T current;
            if (parameter.GetValue(out current) && EqualityComparer<T>.Default.Equals(current, value))
            {
                return;
            }

            parameter.RequestSet(value);
        }
    }
}
