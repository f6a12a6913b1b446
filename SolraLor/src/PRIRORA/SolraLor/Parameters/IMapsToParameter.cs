using PRIRORA.SolraLor.Permissions;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A controller that a parameter can be attached to (<see cref="Parameter.Attach"/>), e.g. a
    /// parameter controller that shows the parameter on an assigner function. It maps to one
    /// parameter at a time.
    /// </summary>
    public interface IMapsToParameter
    {
        /// <summary>
        /// The parameter attached, or null.
        /// </summary>
        Parameter Parameter { get; }

        /// <summary>
        /// The key of the parameter this maps to, or null when none was given.
        /// </summary>
        ParameterMappingKey MappingKey { get; }

        /// <summary>
        /// Called by <see cref="Parameter.Attach"/>: maps to the parameter with the control level
        /// given, in place of any parameter mapped before.
        /// </summary>
        void MapToParameter(Parameter parameter, ControlLevel controlLevel);

        /// <summary>
        /// Called by <see cref="Parameter.Detach"/> for the parameter this maps to.
        /// </summary>
        void UnmapFromParameter(Parameter parameter);
    }
}
