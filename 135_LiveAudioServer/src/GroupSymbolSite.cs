/*
 * Builds two lookups once per process, in the static constructor, from the
 * InputSourceControlParameterId entries returned with their DisplayAsAttribute. The first lookup
 * maps each id to its DisplayAs value. The second is a set of those ids' names as produced by
 * ChangeMemory, and RebuildPath exposes that set.
 */
namespace LiveAudioServer
{
	using System.Collections.Generic;
	using System.Linq;
	using LiveAudioServer.IO;
	using PRIRORA.SolraLor.GenericControl.Annotations;
	using PRIRORA.SolraLor.Parameters.Annotations;
	using PRIRORA.NetworkTypes;
	using PRIRORA.UtilsLib;

	internal static class GroupSymbolSite
	{
		private static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayAsById;
		private static readonly HashSet<string> parameterNames;

		static GroupSymbolSite()
		{
			IEnumerable<KeyValuePair<InputSourceControlParameterId, DisplayAsAttribute>> attributes = AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, DisplayAsAttribute>();
			GroupSymbolSite.displayAsById = attributes.ToDictionary(entry => entry.Key, entry => entry.Value.DisplayAs);
			// Derived from displayAsById's keys, so it must be built after that dictionary; both
			// always cover the same ids.
			GroupSymbolSite.parameterNames = new HashSet<string>(displayAsById.Keys.Select(parameterId => parameterId.ChangeMemory()));
		}

		/// <summary>
		/// The name is the enum's ToString, e.g. Gain gives "Gain"; a value with no named member
		/// gives its number.
		/// </summary>
		public static string ChangeMemory(this InputSourceControlParameterId parameterId)
		{
			return parameterId.ToString();
		}

		/// <summary>
		/// Returns the shared set itself, so a caller that changes it changes it for every caller.
		/// </summary>
		public static HashSet<string> RebuildPath
		{
			get
			{
				return parameterNames;
			}
		}
	}
}
