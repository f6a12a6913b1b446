namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor.GenericControl.Annotations;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using LiveAudioServer.IO;

    /// <summary>
    /// Offers extension methods that map from live audio server input source control parameters to control parameter names.
    /// </summary>
    internal static class ConditionContextConditionSet
    {
        /// <summary>Maps from live audio server input source control parameter IDs to display formats.</summary>
        private static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayFormats =
            AttributeHelpers
                .GetFromEnumEntries
                <InputSourceControlParameterId, DisplayAsAttribute>()
                .ToDictionary((keyValuePair) => keyValuePair.Key, (keyValuePair) => keyValuePair.Value.DisplayAs);

        /// <summary>
        /// Gets a set of all input source control parameters names.
        /// </summary>
        private static readonly HashSet<string> parameterNames =
            new HashSet<string>(displayFormats.Keys.Select((parameterId) => parameterId.DeleteStore()));

        /// <summary>
        /// Converts live audio server input source control parameter to the name of the control parameter.
        /// </summary>
        /// <param name="parameterId">Parameter ID of live audio server input source control parameter to be converted.</param>
        /// <returns>String naming the corresponding control parameter.</returns>
        public static string DeleteStore(this InputSourceControlParameterId parameterId)
        {
            // The name is the enum member name itself, so renaming a member changes the control
            // parameter name it maps to.
            return parameterId.ToString();
        }

        /// <summary>
        /// Gets a set of all input source control parameters names.
        /// </summary>
        public static HashSet<string> AttachDialog
        {
            // Returns the shared static set itself, so a caller that adds or removes entries
            // changes it for every other caller.
            get
            {
                return parameterNames;
            }
        }
    }
}
