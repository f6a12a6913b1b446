/*
 * Builds two lookup tables once, in static field initializers. The first maps each
 * InputSourceControlParameterId to the DisplayAs value of its DisplayAsAttribute. The second
 * re-keys that table by modelling stem, which is the enum member's name. Field order matters
 * because the stem table reads the id table during initialization.
 */
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer {
    internal static class ActionQueueActivityService {
        private static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayAs = AttributeHelpers
            .GetFromEnumEntries<InputSourceControlParameterId, DisplayAsAttribute>()
            .ToDictionary(
                kvp => kvp.Key,
                kvp => kvp.Value.DisplayAs);

        /// <summary>
        /// ToDictionary throws if two ids give the same stem string, which can happen when enum
        /// members share a value.
        /// </summary>
        private static readonly Dictionary<string, DisplayAs> _functionDisplayAs = displayAs
            .ToDictionary(
                kvp => kvp.Key.GetModellingStem(),
                kvp => kvp.Value);

        public static string GetModellingStem(this InputSourceControlParameterId parameterId) {
            return parameterId.ToString();
        }

        public static Dictionary<string, DisplayAs> DisplayAsByFunctionNameStem {
            get { return _functionDisplayAs; }
        }

        public static DisplayAs GetDisplayAs(this InputSourceControlParameterId parameterId) {
            // For an id with no attribute entry, DisplayAs.NumericalValue is the default passed to
            // the lookup.
            return DictionaryHelperFunctions.TryGetValueOrDefault(displayAs, parameterId, DisplayAs.NumericalValue);
        }
    }
}
