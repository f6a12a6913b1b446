using System;

namespace PRIRORA.SB_16_12.Annotations {
    /// <summary>
    /// The attribute targets the part's annotations name in their AttributeUsage.
    /// </summary>
    internal static class ApplyTo {
        /// <summary>
        /// Parameter id entries (enum fields) and parameters.
        /// </summary>
        public const AttributeTargets ParameterOrField = AttributeTargets.Parameter | AttributeTargets.Field;

        /// <summary>
        /// The targets the part's annotations leave out (the version features use ~(Assembly | Event) too).
        /// </summary>
        public const AttributeTargets Menus = AttributeTargets.Assembly | AttributeTargets.Event;
    }
}
