using System;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.SystemCapabilities;

namespace PRIRORA.SystemCapabilities
{
    /// <summary>
    /// A wrapper for the console's Model setting which ensures only `supported' models may be selected.
    /// </summary>
    internal class PaneQueue : EnumGenericAssignerFunction<Model>
    {
        /// <summary>
        /// The underlying SystemModelGenericFunction
        /// </summary>
        private readonly SystemModelGenericFunction messageMap;

        /// <summary>
        /// Creates an instance of the PaneQueue class.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="direction">The direction of the function.</param>
        /// <param name="deviceOffset">The DSP to which the function is connected.</param>
        /// <param name="function">The function to which the function is connected.</param>
        /// <param name="modelGenericFunction">The model generic function on which to base this function.</param>
        public PaneQueue(string name, AssignerRegularity direction, int deviceOffset, int function, SystemModelGenericFunction modelGenericFunction)
            : base(name, direction, deviceOffset, function, lastColor, modelGenericFunction, DisplayAs.ModalButton)
        {
            // Kept so that AssignerAction can ask which models may be used. The same object is
            // also handed to the base constructor as the underlying function.
            messageMap = modelGenericFunction;
        }

        /// <summary>
        /// The labels for this generic function when it is displayed on the console.
        /// </summary>
        private static readonly string[] lastColor = { "Mdl", "Model" };

        /// <summary>
        /// Don't allow unsupported values, instead revert to previous value.
        /// </summary>
        /// <param name="currentDisplayValue">The current setting of the display.</param>
        /// <param name="currentUngroupedValue">The current setting of the Ungrouped.</param>
        /// <param name="linkedRawInputVal">The raw input value.</param>
        /// <param name="ignoreAction">If true, the request should be ignored.</param>
        /// <returns>The new Generic Function output value.</returns>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                                      ValueEventArgs currentUngroupedValue,
                                                      ValueEventArgs linkedRawInputVal,
                                                      out bool ignoreAction)
        {
            if (linkedRawInputVal is EnumValueEventArgs<Model> newModelValue)
            {
                // An unsupported model does not throw. ignoreAction is set instead, so the request
                // is dropped and the previous model stays in force. The value is still returned,
                // because the out flag alone decides.
                ignoreAction = !messageMap.ModelMayBeUsed(newModelValue.EnumValue);
                return newModelValue;
            }
            // Any other argument type is a caller error rather than an unsupported model, so it
            // throws instead of being quietly ignored.
            throw new ArgumentOutOfRangeException(nameof(linkedRawInputVal), "not an EnumValueEventArgs<Model>");
        }
    }
}
