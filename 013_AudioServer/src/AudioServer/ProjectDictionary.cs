/*
 * Extension helpers for SignalSwitcherInputType: a field enumerating every declared value, plus a
 * display label and a routing point for each input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{
	//
	// Other utility methods
	//

	internal static class ProjectDictionary
	{
		/// <summary>
		/// Collection of all input types for downconvert switchers.
		/// </summary>
		public static readonly IEnumerable<SignalSwitcherInputType> activeSession = Enum.GetValues(typeof(SignalSwitcherInputType)).Cast<SignalSwitcherInputType>();

		public static string SaveStream(this SignalSwitcherInputType inputType)
		{
			// Only A is tested, so any other value, not just B, yields "Input B".
			return (inputType == SignalSwitcherInputType.A) ? "Input A" : "Input B";
		}

		public static RoutingAssignerArgs.RoutingPoint ChangeMemory(this SignalSwitcherInputType inputType)
		{
			// Same two-way split: A maps to secondaryUsToPathLive, and any other value maps to
			// ternaryUsToPathLive.
			return (inputType == SignalSwitcherInputType.A) ? RoutingAssignerArgs.RoutingPoint.secondaryUsToPathLive : RoutingAssignerArgs.RoutingPoint.ternaryUsToPathLive;
		}
	}
}
