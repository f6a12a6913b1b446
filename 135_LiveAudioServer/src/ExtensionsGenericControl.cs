/*
 * Reads the DisplayAsAttribute of each InputSourceControlParameterId entry once, at type
 * initialisation, and derives from those entries the set of base function names that KnownNames
 * returns.
 */
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    static class ExtensionsGenericControl
    {
        static readonly Dictionary<InputSourceControlParameterId, DisplayAs> DisplayAsByParameterId = AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, DisplayAsAttribute>().ToDictionary(p => p.Key, p => p.Value.DisplayAs);
        /// <summary>
        /// Only entries carrying the attribute contribute; each name is the enum entry's ToString,
        /// so renaming an entry changes its function name.
        /// </summary>
        static readonly HashSet<string> KnownFunctionNames = new HashSet<string>(DisplayAsByParameterId.Keys.Select(p => p.GetBaseFunctionName()));

        public static string GetBaseFunctionName(this InputSourceControlParameterId parameterId)
        {
            return parameterId.ToString();
        }

        public static HashSet<string> KnownNames
        {
            get { return ExtensionsGenericControl.KnownFunctionNames; }
        }
    }
}
