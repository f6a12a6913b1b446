using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Contravariant in T, so a handler for a base type can be used where a derived value type is
    /// raised.
    /// </summary>
    public delegate void AssignerVariableValueChanged<in T>(string name, T value);

    public enum AssignerLatencyMode
    {
        Normal,
        SustainedLowWhenThingsChange,
        AlwaysSustainedLow
    }

    /// <summary>
    /// Defines the state of a function, whether its enabled and disabled
    /// </summary>
    public enum FunctionEnableState
    {
        /// <summary>
        /// Function is Disabled
        /// </summary>
        Disabled,
        /// <summary>
        /// Function is Enabled
        /// </summary>
        Enabled,
    }
}
