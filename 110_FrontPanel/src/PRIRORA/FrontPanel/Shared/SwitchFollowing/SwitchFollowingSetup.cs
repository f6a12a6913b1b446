/*
 * Creates and owns the on/off settings that say which switch type follows which on each path
 * regularity, plus a console-level master switch. It answers FollowActive queries from
 * SwitchFollowingBlock. The constructor builds, for each regularity in followRegularities, one
 * function per ordered pair of distinct switch types. Pairs a regularity can't support get a
 * read-only LED set on instead of a stored entry. FollowActive returns true only when the master
 * is on and the pair's function exists and is on.
 */
using System.Collections.Generic;
using System.Linq;
using FrontPanel.Shared;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
    public class SwitchFollowingSetup
    {

        /// <summary>
        /// Three types give 3 × 2 = 6 ordered pressed/following pairs per regularity.
        /// </summary>
        static readonly FollowingSwitchType[] followingSwitchTypes = { FollowingSwitchType.Select, FollowingSwitchType.Solo, FollowingSwitchType.Query };
        /// <summary>
        /// Filtered once, at type initialisation, from Options: dry regularities are kept only when
        /// HasDryPaths is set, and TrackBus and MixMinus are appended only when their options are
        /// set. Option changes after that point are not reflected here.
        /// </summary>
        static readonly AssignerRegularity[] followRegularities = new AssignerRegularity[] { AssignerRegularity.PerChan,  AssignerRegularity.PerDryChan, AssignerRegularity.PerAux, AssignerRegularity.PerDryAux, AssignerRegularity.PerStem, AssignerRegularity.PerDryStem, AssignerRegularity.PerMaster, AssignerRegularity.PerDryMaster, PathRegularityConfig.SoloRegularity, PathRegularityConfig.QueryRegularity }
                                                     .Where(type => Options.Options.HasDryPaths || !AssignerRegularityHelper.IsDry(type))
                                                     .Concat(Options.Options.HasTrackBusPaths ? new[] { AssignerRegularity.PerTrackBus } : new AssignerRegularity[0])
                                                     .Concat(Options.Options.HasMixMinusPaths ? new[] { AssignerRegularity.PerMixMinus } : new AssignerRegularity[0]).ToArray();

        /// <summary>The switch types that follow each other (the setup page's rows and columns).</summary>
        public static IReadOnlyList<FollowingSwitchType> FollowingSwitchTypes => followingSwitchTypes;

        /// <summary>The path regularities whose following pairs have functions (the setup page's path types).</summary>
        public static IReadOnlyList<AssignerRegularity> FollowRegularities => followRegularities;

        /// <summary>
        /// Keyed by regularity, then by pair. Unsupported pairs are missing from the inner
        /// dictionary, which FollowActive treats as not following.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, Dictionary<FollowCombination, SwitchFollowCombinationFunction>> followFunctions = new Dictionary<AssignerRegularity, Dictionary<FollowCombination, SwitchFollowCombinationFunction>>();
        private readonly SwitchFollowingActiveFunction followingActiveFunction;

        public SwitchFollowingSetup()
        {
            // Like each combination function, this one gets this setup so that its hardware
            // updates call FollowSetupChanged.
            followingActiveFunction = new SwitchFollowingActiveFunction("SwitchFollowingActive", AssignerRegularity.PerConsole, 0, 0, this);

            // The loop variable holds a regularity. Each regularity's inner dictionary is added
            // before it is filled.
            foreach (var followingSwitchType in followRegularities)
            {
                var followCombinationFollowNameDictionary = new Dictionary<FollowCombination, SwitchFollowCombinationFunction>();
                followFunctions.Add(followingSwitchType, followCombinationFollowNameDictionary);

                foreach (var switchTypePressed in followingSwitchTypes)
                {
                    foreach (var switchTypeFollowing in followingSwitchTypes)
                    {
                        if (switchTypePressed != switchTypeFollowing)
                        {
                            // Some switch combos can't happen - if they happen they should be dumb followers
                            var name = switchTypeFollowing.ToString() + "Follows" + switchTypePressed.ToString() + followingSwitchType.ToString();

                            // A pair is unsupported when either side is a solo-type switch on a
                            // regularity with neither solo nor AFL/PFL, or either side is Query on
                            // a regularity without query. For example, Select with Query on a
                            // regularity where HasQuery is false takes this branch.
                            if (((!PathRegularityConfig.HasSolo(followingSwitchType) && !PathRegularityConfig.HasAflPfl(followingSwitchType)) && (switchTypePressed == FollowingSwitchType.Solo || switchTypeFollowing == FollowingSwitchType.Solo ||
                                                                                                                                    switchTypePressed == FollowingSwitchType.Afl || switchTypeFollowing == FollowingSwitchType.Afl ||
                                                                                                                                    switchTypePressed == FollowingSwitchType.Pfl || switchTypeFollowing == FollowingSwitchType.Pfl))
                                || ((!PathRegularityConfig.HasQuery(followingSwitchType) && (switchTypePressed == FollowingSwitchType.Query || switchTypeFollowing == FollowingSwitchType.Query))))
                            {
                                // Not supported just turn it on
                                new ReadonlyLedAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, LedStatus.On);
                            }
                            else
                            {
                                // Construct the new Functions if we have not supressed them
                                followCombinationFollowNameDictionary.Add(new FollowCombination(switchTypePressed, switchTypeFollowing), new SwitchFollowCombinationFunction(name, AssignerRegularity.PerConsole, 0, 0, this));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks, in order, that the master is on, the regularity is known and the pair is
        /// present; any failure returns false. For example, with the master on and
        /// "SoloFollowsSelectPerChan" on, FollowActive(Select, Solo, PerChan) returns true.
        /// </summary>
        public bool FollowActive(FollowingSwitchType pressedType, FollowingSwitchType followingType, AssignerRegularity regularity)
        {
            // Turn off handling if master is off
            var followActive = false;

            Dictionary<FollowCombination, SwitchFollowCombinationFunction> followCombinationFollowNameDictionary;
            if (followingActiveFunction.CurrentBoolValue.BoolValue && followFunctions.TryGetValue(regularity, out followCombinationFollowNameDictionary))
            {
                var followCombination = new FollowCombination(pressedType, followingType);

                SwitchFollowCombinationFunction converter;
                if (followCombinationFollowNameDictionary.TryGetValue(followCombination, out converter))
                {
                    followActive = converter.CurrentBoolValue.BoolValue;
                }
            }

            return followActive;
        }

        /// <summary>
        /// Called by both function kinds from UpdateHardware. Values are read when FollowActive is
        /// called, so nothing is cached here.
        /// </summary>
        public void FollowSetupChanged()
        {
        }


        /// <summary>
        /// Key for the inner dictionaries. The default value-type Equals and GetHashCode compare
        /// both fields, so a freshly built key finds the stored entry.
        /// </summary>
        public struct FollowCombination
        {
            private FollowingSwitchType switchTypePressed;
            private FollowingSwitchType switchTypeFollowing;

            /// <summary>
            /// The call to this() assigns the fields first, so the property setters can be used
            /// inside a struct constructor.
            /// </summary>
            public FollowCombination(FollowingSwitchType switchTypePressed, FollowingSwitchType switchTypeFollowing) : this()
            {
                SwitchTypePressed = switchTypePressed;
                SwitchTypeFollowing = switchTypeFollowing;
            }

            public FollowingSwitchType SwitchTypePressed
            {
                get { return switchTypePressed; }
                private set { switchTypePressed = value; }
            }

            public FollowingSwitchType SwitchTypeFollowing
            {
                get { return switchTypeFollowing; }
                private set { switchTypeFollowing = value; }
            }
        }
    }
}
