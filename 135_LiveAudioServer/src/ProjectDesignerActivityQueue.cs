using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal static class ProjectDesignerActivityQueue
    {
        /// <summary>
        /// Maps parameter IDs to <see cref="DisplayAs"/> values.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayAsByParameter =
            AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, DisplayAsAttribute>()
            .ToDictionary(j => j.Key, j => j.Value.DisplayAs);

        /// <summary>
        /// Returns a string representation of this parameter ID.
        /// </summary>
        /// <param name="parameterId">Parameter ID to convert.</param>
        /// <returns>String representation of this parameter ID.</returns>
        public static string BuildAssistant(this InputSourceControlParameterId parameterId)
        {
            // The stem is the enum member name, so renaming a member changes the function name
            // that clients look up.
            return parameterId.ToString();
        }

        /// <summary>
        /// Must stay below displayAsByParameter, because static fields initialise in text order and
        /// an earlier position would read a null dictionary.
        /// </summary>
        private static readonly HashSet<string> functionNameStems = new HashSet<string>(displayAsByParameter.Keys.Select(BuildAssistant));

        /// <summary>
        /// Gets a collection of all possible function name stems supported by this parameter controller.
        /// </summary>
        /// <remarks>
        /// This context can be indexed by <see cref="HashSet{T}.Contains"/> to check that a given function name stem is valid
        /// for <see cref="BuildParameterControllers"/>.
        /// Bear in mind that this doesn't check whether any rules associated with provision of a particular setting have vioalted.
        /// </remarks>
        public static HashSet<string> FreeCondition => functionNameStems;
    }
}
