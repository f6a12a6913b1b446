using System;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Joins a parameter attached to it (<see cref="Parameter.Attach"/>) to a generic function: the
    /// function shows the parameter's value and, with control, sets it. With no parameter, or with
    /// no control level, the function's displays and input are invalid; with a monitor level its
    /// input is.
    /// </summary>
    public abstract class ParameterController : IMapsToParameter
    {
        private readonly object m_syncRoot = new object();
        private readonly IParameterControllerFunction m_function;
        private Parameter m_parameter;
        private ControlLevel m_controlLevel;
        private bool m_outputEnabled;

        protected ParameterController(IParameterControllerFunction function)
        {
            PriroraAssert.Assert(function != null);

            m_function = function;
            m_function.ParameterController = this;
            UpdateValidity();
        }

        public GenericFunction GenericFunction
        {
            get { return m_function.GenericFunction; }
        }

        public Parameter Parameter
        {
            get
            {
                lock (m_syncRoot)
                {
                    return m_parameter;
                }
            }
        }

        /// <summary>
        /// Whether the function's values are requested on the attached parameter.
        /// </summary>
        protected bool HasControl
        {
            get
            {
                lock (m_syncRoot)
                {
                    return m_parameter != null && m_controlLevel >= ControlLevel.Limited;
                }
            }
        }

        /// <summary>
        /// The key of the parameter the controller maps to, given by the factory that makes it.
        /// </summary>
        public ParameterMappingKey MappingKey { get; set; }

        /// <summary>
        /// Whether the function shows the parameter: one is attached with a control level other
        /// than none.
        /// </summary>
        public bool OutputEnabled
        {
            get
            {
                lock (m_syncRoot)
                {
                    return m_parameter != null && m_controlLevel != ControlLevel.None;
                }
            }
        }

        /// <summary>
        /// Raised when <see cref="OutputEnabled"/> changes.
        /// </summary>
        public event EventHandler OutputEnabledChanged;

        /// <summary>
        /// Whether, attached with control, a controller whose function recalls its value from the
        /// snapshots requests that value on the parameter (the function holds the primary state).
        /// By default the parameter's value is shown instead, as the device holds the state;
        /// controllers of values that come from the device say no as well.
        /// </summary>
        protected virtual bool AppliesValueToParameterUponAttachmentAsPrimaryStateRecaller
        {
            get { return false; }
        }

        /// <summary>
        /// Whether a slave of one grouping master requests on its parameter the values applied to
        /// its function. Controllers of values that come from the device say no.
        /// </summary>
        protected virtual bool AppliesParameterValuesViaGroupingMasterWhenMonoSlave
        {
            get { return true; }
        }

        /// <summary>
        /// The function's grouping masters, or none when its grouping is not a master/slave one.
        /// </summary>
        protected System.Collections.Generic.IReadOnlyList<GenericFunction> GroupingMasterFunctions
        {
            get
            {
                var grouping = GenericFunction.GenericGrouping as MasterSlaveGenericGrouping;
                return grouping == null ? new GenericFunction[0] : grouping.GetMasterFunctions();
            }
        }

        /// <summary>
        /// The function's grouping slaves, or none when its grouping is not a master/slave one.
        /// </summary>
        protected System.Collections.Generic.IReadOnlyList<GenericFunction> GroupingSlaveFunctions
        {
            get
            {
                var grouping = GenericFunction.GenericGrouping as MasterSlaveGenericGrouping;
                return grouping == null ? new GenericFunction[0] : grouping.GetSlaveFunctions();
            }
        }

        /// <summary>
        /// Calls the action for the controller function of each of the function's grouping masters.
        /// </summary>
        public void ForAllGroupingMasterFunctions(Action<IParameterControllerFunction> action)
        {
            foreach (var master in GroupingMasterFunctions.OfType<IParameterControllerFunction>())
            {
                action(master);
            }
        }

        /// <summary>
        /// Whether a parameter of this type can be attached.
        /// </summary>
        public abstract bool Controls(Parameter parameter);

        /// <summary>
        /// Whether the function may be given input in the mode; any mode, unless a controller
        /// refuses it.
        /// </summary>
        protected virtual bool MayEnterInputProcessingMode(InputProcessingMode inputProcessingMode)
        {
            return true;
        }

        /// <summary>
        /// Starts following the attached parameter; the function then shows its value.
        /// </summary>
        protected abstract void OnAttached(Parameter parameter);

        /// <summary>
        /// Stops following the parameter detached.
        /// </summary>
        protected abstract void OnDetached(Parameter parameter);

        void IMapsToParameter.MapToParameter(Parameter parameter, ControlLevel controlLevel)
        {
            PriroraAssert.Assert(parameter != null);

            if (!Controls(parameter))
            {
                throw new System.ArgumentException("The parameter is not of a type this controller controls.", nameof(parameter));
            }

            lock (m_syncRoot)
            {
                var previous = m_parameter;
                m_controlLevel = controlLevel;

                // Attaching the same parameter again only changes the control level.
                if (previous != parameter)
                {
                    if (previous != null)
                    {
                        OnDetached(previous);
                    }

                    m_parameter = parameter;
                }

                UpdateValidity();

                if (previous != parameter)
                {
                    OnAttached(parameter);
                }
            }
        }

        void IMapsToParameter.UnmapFromParameter(Parameter parameter)
        {
            lock (m_syncRoot)
            {
                if (m_parameter != parameter)
                {
                    return;
                }

                m_parameter = null;
                OnDetached(parameter);
                UpdateValidity();
            }
        }

        /// <summary>
        /// For a master section's controller, whose own parameter is of no interest to the server:
        /// its function shows and takes values when any of its grouping slaves' controllers does.
        /// </summary>
        public void RefreshEnabledStatesAsMaster()
        {
            var slaveControllers = GroupingSlaveFunctions.OfType<IParameterControllerFunction>()
                .Select(slave => slave.ParameterController).Where(controller => controller != null).ToList();
            var visible = slaveControllers.Any(controller => controller.OutputEnabled);
            var controlled = slaveControllers.Any(controller => controller.HasControl);

            GenericFunction.GenericAssignerFunction.SetValidity(
                controlled ? InputValidity.InputValid : InputValidity.InputInvalid,
                visible ? OutputValidity.OutputValid : OutputValidity.OutputInvalid);
        }

        private void UpdateValidity()
        {
            var visible = m_parameter != null && m_controlLevel != ControlLevel.None;
            var controlled = visible && m_controlLevel >= ControlLevel.Limited;

            GenericFunction.GenericAssignerFunction.SetValidity(
                controlled ? InputValidity.InputValid : InputValidity.InputInvalid,
                visible ? OutputValidity.OutputValid : OutputValidity.OutputInvalid);

            if (visible != m_outputEnabled)
            {
                m_outputEnabled = visible;
                OutputEnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
