/*
 * Decides, for each automation section, whether it can be automation filtered and whether it can
 * also be recall protected. Two static hash sets hold the answers. The filterable set is built
 * once, when the type is first initialized, from a fixed core list plus extra sections chosen by
 * the Options family and feature flags. The recall-safe set is fixed. Both extension methods are
 * plain set lookups, so a flag that changes after the type is first used does not change the
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.NetworkTypes
{
    public static class AutoSectionHelper
    {
        /// <summary>
        /// Tells whether the given auto section is one of the automation filterable sections.
        /// </summary>
        /// <param name="autoSection"></param>
        /// <returns>True if it can be automation filtered, otherwise false.</returns>
        public static Boolean AutomationFilterable( this AutoSection autoSection )
        {
            return AutoSectionHelper.s_automationFilterableAutoSections.Contains( autoSection );
        }

        /// <summary>
        /// Shared empty array for the optional Concat steps. It is declared above the set that uses
        /// it because static initializers run in text order, and it would still be null otherwise.
        /// </summary>
        private static readonly AutoSection[] s_emptyAutoSectionArray = new AutoSection[] { };

        /// <summary>
        /// The conditional gives the Live additions priority: if both IsLiveFamily and
        /// IsBroadcastFamily were true, only the Live sections would join, and with neither flag
        /// nothing joins from that step. ProcessingOrder joins in every configuration.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<AutoSection> s_automationFilterableAutoSections = new System.Collections.Generic.HashSet<AutoSection>(
	    //Concert/Theatre
        new AutoSection[] { AutoSection.BusSettings
                          , AutoSection.Delay
                          , AutoSection.DisplaySettings 
                          , AutoSection.DspAuxBusRouting
                          , AutoSection.DspMasterBusRouting
                          , AutoSection.DspStemBusRouting
                          , AutoSection.EQ
                          , AutoSection.Fader
                          , AutoSection.Filter
                          , AutoSection.Format
                          , AutoSection.FxParams
                          , AutoSection.FxType
                          , AutoSection.FxParamsShowfileSceneOnly
                          , AutoSection.Input
                          , AutoSection.Inserts
                          , AutoSection.Labels
                          , AutoSection.Layers
                          , AutoSection.Matrix
                          , AutoSection.Mute
                          , AutoSection.Output
                          , AutoSection.Panning
                          , AutoSection.Solo
                          , AutoSection.VcaGrouping
                          , AutoSection.PathMute }

                          //Live
        .Concat(Options.Options.IsLiveFamily ? new AutoSection[] { AutoSection.DryAuxBusRouting
                          , AutoSection.DryMasterBusRouting
                          , AutoSection.DryStemBusRouting
                          , AutoSection.AllPassFilter
                          , AutoSection.Compressor
                          , AutoSection.Gate
        }
        :		//Broadcast
              Options.Options.IsBroadcastFamily ?
                  new AutoSection[] { AutoSection.Dynamics1, AutoSection.Dynamics2, AutoSection.TrackBusRouting, AutoSection.MixMinusBusRouting, AutoSection.AutoMix, AutoSection.Afv, AutoSection.Fader2 }
		: new AutoSection [] { })

        .Concat(new AutoSection[] { AutoSection.ProcessingOrder })

		.Concat(Options.Options.HasPathLive ? new AutoSection [] { AutoSection.PathLive } : s_emptyAutoSectionArray)
		.Concat(Options.Options.HasBackfeedBusControl ? new AutoSection [] { AutoSection.BackfeedControl } : s_emptyAutoSectionArray)
						  //Console Osc
		.Concat(Options.Options.SupportsOscControl ? new AutoSection [] { AutoSection.Osc } : s_emptyAutoSectionArray)
						  );



		/// <summary>
		/// Sections that may be recall protected, provided they are also filterable. Some of them,
		/// such as Fader2 or Compressor, are only filterable in one family.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<AutoSection> s_recallSafeAutoSections = new System.Collections.Generic.HashSet<AutoSection>(
		//Recall safe sections
		new AutoSection [] { AutoSection.Delay
                           , AutoSection.EQ
                           , AutoSection.Fader
                           , AutoSection.Fader2
                           , AutoSection.Filter
                           , AutoSection.Input 
                           , AutoSection.PathMute
                           , AutoSection.Panning 
                           , AutoSection.AllPassFilter
                           , AutoSection.Compressor
                           , AutoSection.Gate
                           , AutoSection.Dynamics1
                           , AutoSection.Dynamics2
                         } );

		/// <summary>
		/// Needs both sets: for example, Compressor passes only when IsLiveFamily put it in the
		/// filterable set, and Labels never passes because it is not recall safe.
		/// </summary>
		public static Boolean AutomationRecallProtectable( this AutoSection autoSection )
		{
			return AutoSectionHelper.s_automationFilterableAutoSections.Contains( autoSection ) &&
				   AutoSectionHelper.s_recallSafeAutoSections.Contains( autoSection );
		}
    }
}
