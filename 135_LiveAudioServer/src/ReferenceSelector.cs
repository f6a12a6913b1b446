using System;
using System.Linq;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Parameters;
using LiveAudioServer.IO;

namespace LiveAudioServer
{
    /// <summary>
    /// An input source control's "Active" function: it forwards to one of its source parameters'
    /// functions, chosen by the family of the input's host that the control's "Family" function shows.
    /// </summary>
    sealed class ReferenceSelector : FunctionForwardingAssignerFunction<EnumValueEventArgs<Families>>
    {
        /// <summary>
        /// Forwards to the first or second source's function, by the index the family gives. The
        /// sources and the family function sit beside the active function: the same regularity,
        /// regular and index, and the same name past each id's function name stem.
        /// </summary>
        public ReferenceSelector(InputSourceControlParameterId first, InputSourceControlParameterId second, FunctionId parameter,
            Func<EnumValueEventArgs<Families>, int> familyToIndex)
            : base(parameter, Beside(parameter, InputSourceControlParameterId.Family, string.Empty), AssignerFunctionLocation.AudioServer,
                args => familyToIndex(args), AssignerFunctionLocation.AudioServer,
                Beside(parameter, first, string.Empty), Beside(parameter, second, string.Empty))
        {
        }

        /// <summary>
        /// Forwards to one source's function (its name prefixed), whatever the family.
        /// </summary>
        public ReferenceSelector(InputSourceControlParameterId source, string prefix, FunctionId parameter,
            Func<InputSourceControlParameterId, string, FunctionId> buildIdFromName)
            : base(parameter, buildIdFromName(InputSourceControlParameterId.Family, string.Empty), AssignerFunctionLocation.AudioServer,
                args => 0, AssignerFunctionLocation.AudioServer, buildIdFromName(source, prefix))
        {
        }

        /// <summary>
        /// The function of <paramref name="parameterId"/> (with a name prefix) beside <paramref name="parameter"/>:
        /// the active function's name past its own stem (the longest stem its name starts with) follows the
        /// id's stem.
        /// </summary>
        static FunctionId Beside(FunctionId parameter, InputSourceControlParameterId parameterId, string prefix)
        {
            var ownStem = InputSourceControlParameterNames.FunctionNameStems
                .Where(stem => parameter.Name.StartsWith(stem, StringComparison.Ordinal))
                .OrderByDescending(stem => stem.Length)
                .First();
            return new FunctionId(parameter, prefix + parameterId.ToFunctionNameStem() + parameter.Name.Substring(ownStem.Length));
        }
    }
}
