/*
 * A boolean parameter controller for auto pad, with a public default of false. Its private generic
 * function is matched under "AtPd" or "AutoPad".
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleIO.Control
{
    /// <summary>
    /// There's a "hard" conversion from <see cref="BoolParameterControlBoolGenericFunction"/> to <see cref="BoolParameterController"/>.
    /// </summary>
    public sealed class AutoPadParameterController : BoolParameterController
    {
        /// <summary>
        /// The function is built from the same FunctionId and AutoSection given to this controller.
        /// </summary>
        public AutoPadParameterController(FunctionId functionId, AutoSection autoSection) : base(new StubSerializer(functionId, autoSection))
        {
        }

        /// <summary>
        /// Public constant so callers can read the default without an instance.
        /// </summary>
        public const Boolean DefaultValue = false;

        /// <summary>
        /// Unlike the Attention and Audition functions, grouping is "None" here, with no storage,
        /// and it can be linked to actions.
        /// </summary>
        [Grouping("None")]
        [Storage("None")]
        [ActionLinkable(true)]
        private sealed class StubSerializer : BoolParameterControlBoolGenericFunction
        {
            public StubSerializer(FunctionId nameToken, AutoSection reasonCount) : base(nameToken, nextUri, reasonCount, false)
            {
            }
            private static readonly String[] nextUri = { "AtPd", "AutoPad" };
        }
    }
}
