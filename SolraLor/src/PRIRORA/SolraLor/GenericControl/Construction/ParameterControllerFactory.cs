using System;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.SolraLor.GenericControl.Construction
{
    /// <summary>
    /// Builds the controller of a parameter of one type, registered with the
    /// <see cref="Profiler"/>.
    /// </summary>
    public abstract class ParameterControllerFactory
    {
        /// <summary>
        /// What a controller is built from.
        /// </summary>
        public sealed class Args
        {
            internal Args(FunctionId functionId)
            {
                FunctionId = functionId;
            }

            /// <summary>
            /// The id of the controller's function.
            /// </summary>
            public FunctionId FunctionId { get; private set; }
        }

        /// <summary>
        /// The parameters of this type, and of types derived from it, are controlled by this
        /// factory's controllers.
        /// </summary>
        protected abstract Type ControlledParameterType { get; }

        protected abstract ParameterController Build(Args args);

        internal bool Controls(Parameter parameter)
        {
            return ControlledParameterType.IsInstanceOfType(parameter);
        }

        internal ParameterController Create(FunctionId functionId)
        {
            return Build(new Args(functionId));
        }
    }
}
