using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.GenericControl.Annotations;
using LiveAudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Common code that needs to identify the function name stems of InputSourceControlParameterId.
    /// </summary>
    static class InputSourceControlParameterNames
    {
        /// <summary>
        /// Only enum entries that carry a DisplayAs attribute are included, so entries without it
        /// have no stem here.
        /// </summary>
        static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayAsByParameter =
            AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, DisplayAsAttribute>().ToDictionary(pair => pair.Key, pair => pair.Value.DisplayAs);

        /// <summary>
        /// Extension method. If you want to get the function name stem from InputSourceControlParameterId, call this method.
        /// </summary>
        /// <param name="parameterId">The parameter.</param>
        /// <returns>The function name stem.</returns>
        public static string ToFunctionNameStem(this InputSourceControlParameterId parameterId)
        {
            return parameterId.ToString();
        }

        /// <summary>
        /// This is declared after displayAsByParameter because static fields initialise in textual
        /// order. Moving it above would read a null dictionary.
        /// </summary>
        static readonly HashSet<string> functionNameStems =
            new HashSet<string>(displayAsByParameter.Keys.Select(parameterId => parameterId.ToFunctionNameStem()));

        /// <summary>
        /// Function name stems of InputSourceControlParameterId as a HashSet
        /// </summary>
        public static HashSet<string> FunctionNameStems
        {
            get { return functionNameStems; }
        }
    }
}
