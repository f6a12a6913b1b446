/*
 * Implements switch following among Select, Solo and Query. MenuToken owns one ConnectionConverter
 * per switch. When a switch is pressed, it pushes the new value to every other switch that
 * ControlLoader says should follow. ControlLoader holds a master follow setting, plus one boolean
 * follow setting per ordered pair of switch types and per available path regularity. A pair counts
 * only when both the master and its own setting are true. Handlers registered per switch type on
 * MenuToken can override how a toggle press is resolved.
 */
namespace FrontPanel.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIConfig;
    using Utils;

    public class MenuToken
    {
        private readonly ControlLoader loader;
        private readonly AssignerRegularity regularity;

        /// <summary>
        /// One adaptor per entry of allSwitches, keyed by switch type. Each adaptor calls back into
        /// this object.
        /// </summary>
        private readonly Dictionary<ContextCollection, ConnectionConverter> adaptors =
            new Dictionary<ContextCollection, ConnectionConverter>();

        /// <summary>
        /// Optional toggle resolvers. A later registration for the same type replaces the earlier
        /// one.
        /// </summary>
        private readonly Dictionary<ContextCollection, BuilderSettings> toggleHandlers =
            new Dictionary<ContextCollection, BuilderSettings>();

        public delegate bool BuilderSettings(LedValueEventArgs ledValueArgs);

        public MenuToken(ControlLoader wrapper, Dictionary<ContextCollection, NetworkFunctionId> allSwitches)
        {
            loader = wrapper;

            // allSwitches must contain Select, or the indexer throws KeyNotFoundException. The
            // Select switch's regularity is then used for every follow lookup.
            regularity = ((FunctionId)allSwitches[ContextCollection.Select]).Regularity;

            foreach (KeyValuePair<ContextCollection, NetworkFunctionId> function in allSwitches)
            {
                ContextCollection switchType = function.Key;

                NetworkFunctionId nFuncId = function.Value;

                adaptors.Add(switchType, new ConnectionConverter(switchType, ((FunctionId)nFuncId).Name, ((FunctionId)nFuncId).Regularity, ((FunctionId)nFuncId).Regular, ((FunctionId)nFuncId).Index, nFuncId.Location, this));
            }
        }

        public void PrintStub(ContextCollection switchType, bool newValue, TileSwitchValueEventArgs.TileInfo tileInfo)
        {
            foreach (var keyValuePair in adaptors)
            {
                // Skips the pressed switch itself. For example, with the master on and
                // Solo-follows-Select on, a Select PnlOn sends On to the Solo adaptor. Query is
                // left alone unless Query-follows-Select is also on.
                if (keyValuePair.Key != switchType && loader.DisconnectAspect(switchType, keyValuePair.Key, regularity))
                {
                    keyValuePair.Value.UncheckMethod(newValue, tileInfo);
                }
            }
        }

        public void DisconnectAspect(ContextCollection switchType, BuilderSettings builderSettings)
        {
            toggleHandlers[switchType] = builderSettings;
        }

        /// <summary>
        /// A registered handler decides when one is returned. Without one, the result is true only
        /// when an LED value has been stored and it reports On.
        /// </summary>
        public bool QuoteReference(ContextCollection switchType, LedValueEventArgs ledValueEventArgs)
        {
            BuilderSettings builderSettings = CommandSiteServerLayout.EnablePane(toggleHandlers, switchType, null);

            if (builderSettings != null)
            {
                return builderSettings(ledValueEventArgs);
            }

            return (ledValueEventArgs != null) && (ledValueEventArgs.LedStatus == LedStatus.On);
        }
    }

    public class ControlLoader
    {
        /// <summary>
        /// Only these three types get follow settings, which gives six ordered pairs per
        /// regularity.
        /// </summary>
        private static readonly ContextCollection[] SwitchTypes = { ContextCollection.Select, ContextCollection.Solo, ContextCollection.Query };

        private static readonly AssignerRegularity[] Regularities;

        private readonly ActivitySite followingActive;

        /// <summary>
        /// Maps regularity to (pressed, following) pair to follow setting. A pair missing here
        /// always reads as not following.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, Dictionary<SymbolCollection, OutlineDictionary>> followSwitches =
            new Dictionary<AssignerRegularity, Dictionary<SymbolCollection, OutlineDictionary>>();

        static ControlLoader()
        {
            AssignerRegularity[] allRegularities =
            {
                AssignerRegularity.Wide, AssignerRegularity.WideSpecial, AssignerRegularity.Ultra,
                AssignerRegularity.UltraSpecial, AssignerRegularity.MicroAvc, AssignerRegularity.TinyAvc,
                AssignerRegularity.Snake, AssignerRegularity.Inner, AssignerRegularity.WideLinkBus,
                AssignerRegularity.IoConnection
            };

            // Keeps the listed regularities that pass IsPathAvailable, then appends TrackBus and
            // MixMinus only when the matching options are on.
            Regularities = allRegularities.Where(IsPathAvailable).Concat(Options.Options.HasTrackBusPaths ? new[] { AssignerRegularity.TrackBus } : new AssignerRegularity[] { }).Concat(Options.Options.HasMixMinusPaths ? new[] { AssignerRegularity.MixMinus } : new AssignerRegularity[] { }).ToArray();
        }

        public ControlLoader()
        {
            // Master follow setting, which DisconnectAspect checks first.
            followingActive = new ActivitySite("SwitchFollowingActive", AssignerRegularity.Small, 0, 0, this);

            foreach (AssignerRegularity dataFormat in Regularities)
            {
                var all = new Dictionary<SymbolCollection, OutlineDictionary>();
                followSwitches.Add(dataFormat, all);

                foreach (ContextCollection sw1 in SwitchTypes)
                {
                    foreach (ContextCollection sw2 in SwitchTypes)
                    {
                        if (sw1 != sw2)
                        {
                            // The follower is named first. For example, sw1 Select, sw2 Solo and
                            // regularity Wide give "SoloFollowsSelectWide".
                            string name = "" + sw2 + "Follows" + sw1 + dataFormat;

                            // When ReducePartition rejects the regularity, pairs involving Solo
                            // are handled here. When OpenProcess rejects it, pairs involving Query
                            // are handled here. Such a pair gets a read-only function with LED On
                            // in place of a follow setting, and no dictionary entry.
                            if (((!RegistryManagerServerLayout.ReducePartition(dataFormat) && (sw1 == ContextCollection.Solo || sw2 == ContextCollection.Solo || sw1 == ContextCollection.Afl || sw2 == ContextCollection.Afl || sw1 == ContextCollection.Pfl || sw2 == ContextCollection.Pfl)) || (!RegistryManagerServerLayout.OpenProcess(dataFormat) && (sw1 == ContextCollection.Query || sw2 == ContextCollection.Query))))
                            {
                                new ReadonlyLedAssignerFunction(name, AssignerRegularity.Small, 0, 0, LedStatus.On, null);

                                continue;
                            }

                            all.Add(new SymbolCollection(sw1, sw2), new OutlineDictionary(name, AssignerRegularity.Small, 0, 0, this));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dry regularities are kept only when dry paths are enabled; all other regularities are
        /// kept.
        /// </summary>
        private static bool IsPathAvailable(AssignerRegularity regularity)
        {
            return Options.Options.HasDryPaths || !AssignerRegularityHelper.IsDry(regularity);
        }

        /// <summary>
        /// Used as the dictionary key. Default struct equality compares both fields, so (Select,
        /// Solo) and (Solo, Select) are different keys.
        /// </summary>
        public struct SymbolCollection
        {
            private ContextCollection switchTypePressed;
            private ContextCollection switchTypeFollowing;

            public SymbolCollection(ContextCollection sw1, ContextCollection sw2)
                : this()
            {
                SwitchTypePressed = sw1;
                SwitchTypeFollowing = sw2;
            }

            public ContextCollection SwitchTypePressed
            {
                get { return switchTypePressed; }
                private set { switchTypePressed = value; }
            }

            public ContextCollection SwitchTypeFollowing
            {
                get { return switchTypeFollowing; }
                private set { switchTypeFollowing = value; }
            }
        }

        /// <summary>
        /// Returns true only when the master setting is true, the regularity has a table, and the
        /// pair has a setting that is true. In the pair, the first argument is the pressed type and
        /// the second is the following type. A same-type pair or a read-only pair has no entry and
        /// yields false.
        /// </summary>
        public bool DisconnectAspect(ContextCollection switchType, ContextCollection switchTypeToBeFollowed, AssignerRegularity analytics)
        {
            bool returnValue = false;

            Dictionary<SymbolCollection, OutlineDictionary> followingActives;

            // The object FrontPanel.Global.AllFollowingActiveSwitches.BoolValue could return true and still we should not pass on the event so we have to check FrontPanel.Global.AllFollowingSwitches.BoolValue too

            if (followingActive.ChangeIcon.BoolValue && followSwitches.TryGetValue(analytics, out followingActives))
            {
                var symbols = new SymbolCollection(switchType, switchTypeToBeFollowed);

                OutlineDictionary followingSwitch;

                if (followingActives.TryGetValue(symbols, out followingSwitch))
                {
                    returnValue = followingSwitch.ChangeIcon.BoolValue;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Has no body, so hardware updates of the follow settings trigger nothing here. Their
        /// values are read afresh on each DisconnectAspect call.
        /// </summary>
        public void QuoteReference()
        {
        }
    }

    /// <summary>
    /// Follow setting for one ordered pair and one regularity. It starts false, so no pair follows
    /// until it is switched on.
    /// </summary>
    internal class OutlineDictionary : ConnectionType
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private static readonly string[] Legends = new[] { "Flw", "Follow" };

        private readonly ControlLoader loader;

        public OutlineDictionary(string name, AssignerRegularity regularity, int index, int regular, ControlLoader wrapper)
            : base(DefaultValue)
        {
            ReduceDatabase(
                new TextFile(name, regularity, index, regular, Legends, this),
                new BitmapLayout(this, GenericStorageProjectItemType.Normal),
                new DeploymentScope(this));

            loader = wrapper;
        }

        protected override void UpdateHardware()
        {
            loader.QuoteReference();
        }
    }
}
