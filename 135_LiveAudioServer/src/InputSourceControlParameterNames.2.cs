/*
 * Derives the set of input source control function names from the parameter id enum. The static
 * constructor maps each parameter id returned with a DisplayAsAttribute to its DisplayAs value. It
 * then turns those ids into names through ToFunctionName, which is just the enum's ToString, so
 * AchievedGain yields "AchievedGain".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	internal static class InputSourceControlParameterNames
	{
		private readonly static Dictionary<InputSourceControlParameterId, DisplayAs> displayAsByParameter;

		private readonly static HashSet<String> functionNameStems;

		public static HashSet<String> FunctionNameStems
		{
			get
			{
				return InputSourceControlParameterNames.functionNameStems;
			}
		}

		static InputSourceControlParameterNames()
		{
			// ToDictionary throws if the same id appears twice, and that would make type
			// initialization fail.
			InputSourceControlParameterNames.displayAsByParameter = ((AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, DisplayAsAttribute>()).ToDictionary<KeyValuePair<InputSourceControlParameterId, DisplayAsAttribute>, InputSourceControlParameterId, DisplayAs>(new Func<KeyValuePair<InputSourceControlParameterId, DisplayAsAttribute>, InputSourceControlParameterId>((KeyValuePair<InputSourceControlParameterId, DisplayAsAttribute> k) => k.Key), new Func<KeyValuePair<InputSourceControlParameterId, DisplayAsAttribute>, DisplayAs>((KeyValuePair<InputSourceControlParameterId, DisplayAsAttribute> v) => v.Value.DisplayAs)));
			InputSourceControlParameterNames.functionNameStems = new HashSet<String>(InputSourceControlParameterNames.displayAsByParameter.Keys.Select<InputSourceControlParameterId, String>((InputSourceControlParameterId key) => key.ToFunctionName()));
		}

		/// <summary>
		/// Names of defined members come back unchanged; an undefined numeric value comes back as
		/// its digits.
		/// </summary>
		public static String ToFunctionName(this InputSourceControlParameterId parameterId)
		{
			return parameterId.ToString();
		}
	}
}
