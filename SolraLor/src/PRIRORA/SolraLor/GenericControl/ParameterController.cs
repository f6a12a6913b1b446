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

        private void UpdateValidity()
        {
            var visible = m_parameter != null && m_controlLevel != ControlLevel.None;
            var controlled = visible && m_controlLevel >= ControlLevel.Limited;

            GenericFunction.GenericAssignerFunction.SetValidity(
                controlled ? InputValidity.InputValid : InputValidity.InputInvalid,
                visible ? OutputValidity.OutputValid : OutputValidity.OutputInvalid);
        }
    }
}
