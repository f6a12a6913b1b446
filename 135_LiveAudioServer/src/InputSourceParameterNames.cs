/*
 * Turns an input source parameter id into its parameter name, which is the enum entry's name, and
 * keeps the set of names of entries that carry a display-as attribute.
 */
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
  static class InputSourceParameterNames
  {
    private static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayAsByParameterId = PRIRORA.UtilsLib.AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, PRIRORA.SolraLor.GenericControl.Annotations.DisplayAsAttribute>().ToDictionary(kv => kv.Key, kv => kv.Value.DisplayAs);
    /// <summary>
    /// Static initialisers run in textual order, so this set relies on displayAsByParameterId being
    /// declared first.
    /// </summary>
    private static readonly HashSet<string> parameterNames = new HashSet<string>(displayAsByParameterId.Keys.Select(ToParameterName));
    public static string ToParameterName(this InputSourceControlParameterId parameterId)
    {
      return parameterId.ToString();
    }
    public static HashSet<string> ParameterNames
    {
      get { return parameterNames; }
    }
  }
}
