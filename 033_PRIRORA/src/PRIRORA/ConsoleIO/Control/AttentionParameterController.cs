/*
 * A boolean parameter controller whose generic function is the private ServerLoader, matched under
 * the "Att!" and "Attention" names. When grouping, it always pushes false to the master.
 */
using System;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleIO.Control
{
    /// <summary>
    /// There's a "hard" conversion from <see cref="BoolParameterControlBoolGenericFunction"/> to <see cref="BoolParameterController"/>.
    /// </summary>
    public class AttentionParameterController : BoolParameterController
    {
        public AttentionParameterController(FunctionId functionId, AutoSection autoSection) : base(new ServerLoader(functionId, autoSection))
        {
        }

        /// <summary>
        /// Returns true with false, whatever values the slaves hold, so the master is always driven
        /// off.
        /// </summary>
        protected override bool ApplyParameterValuesToGroupingMasterWhenAllSlavesHaveValue(out bool parameterValue)
        {
            parameterValue = false; // ATT!always off in engine land
            return true;
        }

        /// <summary>
        /// Relative grouping with no storage for this function.
        /// </summary>
        [Grouping("Relative")]
        [Storage("None")]
        private sealed class ServerLoader : BoolParameterControlBoolGenericFunction
        {
            public ServerLoader(FunctionId nameToken, AutoSection reasonCount) : base(nameToken, nextUri, reasonCount, false)
            {
            }

            /// <summary>
            /// "Att!" always comes first. The long name is "Attention!" for the live family and
            /// "Attention" otherwise, and it is chosen once when the type is initialized.
            /// </summary>
            private static readonly String[] nextUri = new[] { "Att!" }.Concat(
                Options.Options.IsLiveFamily ? new[] { "Attention!" } : new[] { "Attention" }).ToArray();
        }
    }
}
