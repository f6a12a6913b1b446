/*
 * Collects the InputSourceControlParameterId entries that AttributeHelpers returns for
 * DisplayAsAttribute and publishes their enum names as a set through CheckDatabase. RebuildServer,
 * which simply calls ToString on the id, produces those names.
 */
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	internal static class ActivatorMethodTree
	{
        private static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayAsByParameterId =
            AttributeHelpers
                .GetFromEnumEntries<InputSourceControlParameterId,
                    DisplayAsAttribute>()
                .ToDictionary(i => i.Key,
                              i => i.Value.DisplayAs);
		public static string RebuildServer(this InputSourceControlParameterId parameterId)
		{
			return parameterId.ToString();
		}        
		public static HashSet<string> CheckDatabase { get { return parameterNames; } }
        /// <summary>
        /// This field must stay below displayAsByParameterId, because static initializers run in
        /// text order and moving it up would make it read a null dictionary.
        /// </summary>
        private static readonly HashSet<string> parameterNames =
            new HashSet<string>(displayAsByParameterId.Keys
                                       .Select(i =>
                                               i.RebuildServer()));
    }
}
