/*
 * Gives each processing order element a short display name, taken from a fixed table, with the
 * enum member name as the fallback.
 */
using System.Collections.Generic;

using Options;

namespace PRIRORA.NetworkTypes {
	public static class ProcessingOrderElememtEx {
		/// <summary>
		/// An element with no table entry shows its plain enum member name.
		/// </summary>
		public static string DisplayName(this ProcessingOrderElement el) {
			if (s_elemNames.ContainsKey(el))
				return s_elemNames[el];
			
			return el.ToString();
		}
	
		#region Data

		/// <summary>
		/// Built once, when the class is first used, so the InsertA label ("Ins" for the broadcast
		/// family, "Ins A" otherwise) stays fixed after that; BusTrim and SimpleBusTrim both show
		/// "Trim".
		/// </summary>
		private static Dictionary<ProcessingOrderElement, string> s_elemNames = new Dictionary<ProcessingOrderElement, string> {
			{ ProcessingOrderElement.AllPass, "All Pass" },
			{ ProcessingOrderElement.Fader2, "Fader 2" },
			{ ProcessingOrderElement.Dynamics1, "Dyn 1" },
			{ ProcessingOrderElement.Dynamics2, "Dyn 2" },
			{ ProcessingOrderElement.TalkbackInject, "TB Inj" },
			{ ProcessingOrderElement.BusTrim, "Trim" },
			{ ProcessingOrderElement.InsertA, Options.Options.IsBroadcastFamily ? "Ins" : "Ins A" },
			{ ProcessingOrderElement.InsertB, "Ins B" },
			{ ProcessingOrderElement.SimpleBusTrim, "Trim" },
			{ ProcessingOrderElement.BusSummer, "Sum" },
		};
	
		#endregion
	}
}
