/*
 * Reads the DisplayAs attribute from each InputSourceControlParameterId entry once, at type
 * initialisation, into a map by enum value and a copy keyed by the value's name. Ids without the
 * attribute get Percentage from GetDisplayAs.
 */
namespace LiveAudioServer {
	using System.Collections.Generic;
	using System.Linq;
	using LiveAudioServer.IO;
	using PRIRORA.NetworkTypes;
	using PRIRORA.SolraLor.GenericControl.Annotations;
	using PRIRORA.UtilsLib;

	internal static class InputSourceControlParameterIdExtensions {
		static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayAsById = AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, DisplayAsAttribute>()
			.ToDictionary(entry => entry.Key, entry => entry.Value.DisplayAs);
		/// <summary>
		/// Static initialisers run in textual order, so displayAsById is filled before this copy is
		/// made.
		/// </summary>
		static readonly Dictionary<string, DisplayAs> displayAsByName = displayAsById.ToDictionary(entry => entry.Key.ToKey(), entry => entry.Value);

		public static string ToKey(this InputSourceControlParameterId parameterId){
			// The key is the enum member's name, the same form used for DisplayAsByName.
			return parameterId.ToString();
		}

		public static Dictionary<string, DisplayAs> DisplayAsByName { get { return displayAsByName; } }

		public static DisplayAs GetDisplayAs(this InputSourceControlParameterId parameterId){
			return displayAsById.TryGetValueOrDefault(parameterId, DisplayAs.Percentage);
		}
	}
}
