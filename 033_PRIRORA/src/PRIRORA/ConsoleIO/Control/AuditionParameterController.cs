/*
 * A boolean parameter controller whose private generic function is matched under "Aud " or
 * "Audition". It uses relative grouping, no storage, and can be linked to actions.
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
    public class AuditionParameterController : BoolParameterController
    {
        /// <summary>
        /// The function is built from the same FunctionId and AutoSection passed to this
        /// controller.
        /// </summary>
        public AuditionParameterController(FunctionId functionId, AutoSection autoSection) : base(new VectorCollection(functionId, autoSection))
        {
        }

        [Grouping("Relative")]
        [Storage("None")]
        [ActionLinkable(true)]
        private sealed class VectorCollection : BoolParameterControlBoolGenericFunction
        {
            public VectorCollection(FunctionId nameToken, AutoSection reasonCount) : base(nameToken, nextUri, reasonCount, false)
            {
            }
            /// <summary>
            /// The short name keeps its trailing space.
            /// </summary>
            private static readonly String[] nextUri = { "Aud ", "Audition", };
        }
    }
}
