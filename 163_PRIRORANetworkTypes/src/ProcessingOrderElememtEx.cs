/*
 * Gives processing-order elements short display names: DisplayName looks the element up in a fixed
 * table and falls back to the enum member's name when the element is not listed.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using Options;
namespace PRIRORA.NetworkTypes
{
	public static class ProcessingOrderElememtEx
	{
        /// <summary>
        /// Built once when the class is first used, so the InsertA label reflects IsBroadcastFamily
        /// at that moment and does not follow later changes; BusTrim and SimpleBusTrim both show as
        /// Trim.
        /// </summary>
        private static Dictionary<ProcessingOrderElement, string> s_elemNames
            = new Dictionary<ProcessingOrderElement, string>
            {
                {ProcessingOrderElement.AllPass, "All Pass"},
                {ProcessingOrderElement.Fader2, "Fader 2"},
                { ProcessingOrderElement.Dynamics1,"Dyn 1"},
                {ProcessingOrderElement.Dynamics2,"Dyn 2"},
                {ProcessingOrderElement.TalkbackInject,"TB Inj" },
                {ProcessingOrderElement.BusTrim, "Trim"},
                {ProcessingOrderElement.InsertA,  Options.Options.IsBroadcastFamily ? "Ins" : "Ins A"},
                {ProcessingOrderElement.InsertB, "Ins B"},
                {ProcessingOrderElement.SimpleBusTrim, "Trim" },
                {ProcessingOrderElement.BusSummer, "Sum" }
            };

        public static string DisplayName(this ProcessingOrderElement el)
        {
            if (s_elemNames.ContainsKey(el))
                return s_elemNames[el];
            else
                return el.ToString();

        }
	}
}
