/*
 * Builds two static lookup tables from the DisplayAs attribute on each
 * InputSourceControlParameterId entry, one keyed by the enum value and one by its name. CheckPath
 * reads the first table, and CopyResource hands out the second.
 */
using LiveAudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace LiveAudioServer
{
	internal static class DomainInvokerMemoryResolver
	{
		private static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayAsByParameterId = AttributeHelpers
			.GetFromEnumEntries<InputSourceControlParameterId, PRIRORA.SolraLor.GenericControl.Annotations.DisplayAsAttribute>()
			.ToDictionary(i => i.Key, i => i.Value.DisplayAs);

		/// <summary>
		/// Static initializers run in textual order, so this must stay below
		/// displayAsByParameterId, which it reads.
		/// </summary>
		private static readonly Dictionary<string, DisplayAs> displayAsByName = displayAsByParameterId
			.ToDictionary(i => i.Key.LoadEditor(), i => i.Value);

		public static string LoadEditor(this InputSourceControlParameterId parameterId)
		{
			return parameterId.ToString();
		}

		public static Dictionary<string, DisplayAs> CopyResource
		{
			// Returns the shared dictionary itself, so any change a caller makes is seen by every
			// other caller.
			get { return displayAsByName; }
		}

		public static DisplayAs CheckPath(this InputSourceControlParameterId parameterId)
		{
			// Entries with no DisplayAs attribute give DisplayAs.Unknown instead of throwing.
			return DictionaryHelperFunctions.TryGetValueOrDefault(displayAsByParameterId, parameterId, DisplayAs.Unknown);
		}
	}
}
