/*
 * Holds two fixed routing tables that map a source AssignerRegularity to the target regularities
 * it can reach. Each target comes with a factory that turns a pair of indexes into a
 * NetworkFunctionId located at Routing. One table is picked when the class is first initialized,
 * from Options.Options.IsLiveFamily, and ExtractPlugin only reads that chosen table. Each factory
 * does one of two things: it passes its indexes through with the source regularity as owner, or it
 * swaps them and names the target regularity as owner. So a link listed in both directions yields
 * the same constructor arguments from either end. UpdateAssembly is separate from the tables: it
 * packs a regularity code and an index into one integer.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using Options;

namespace GraphicsAssigner
{
    /// <summary>
    /// Static, with no instances. Its three dictionaries are readonly and set once during type
    /// initialization, and nothing in this class writes to them afterwards. Callers need no setup
    /// call before using ExtractPlugin or UpdateAssembly.
    /// </summary>
    public static class ContextSerializerRegistryTree
    {
        /// <summary>
        /// Live-mode table with nine source keys. The Dry variants of Channel, Aux, Stem and Master
        /// appear both as keys and as targets. TrackBus and MixMinus appear nowhere in it, so
        /// ExtractPlugin returns null for them in this mode. DryFaderGroup appears only as a target
        /// under FaderGroup, never as a key. The Stem and DryStem arrays each list Stem and DryStem
        /// twice, first with a forward factory and later with a Reversed one, so a stem-to-stem
        /// link is offered in both index orders. Entry order inside each array is kept as written.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, DialogStackRegistryTree[]> liveRoutes =
            new Dictionary<AssignerRegularity, DialogStackRegistryTree[]>
            {
                {
                    AssignerRegularity.Channel,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.Aux, LiveChannelAux),
                        new DialogStackRegistryTree(AssignerRegularity.DryAux, LiveChannelDryAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveChannelStem),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveChannelDryStem),
                        new DialogStackRegistryTree(AssignerRegularity.Master, LiveChannelMaster),
                        new DialogStackRegistryTree(AssignerRegularity.DryMaster, LiveChannelDryMaster),
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, LiveChannelFaderGroup),
                    }
                },
                {
                    AssignerRegularity.DryChannel,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.Aux, LiveDryChannelAux),
                        new DialogStackRegistryTree(AssignerRegularity.DryAux, LiveDryChannelDryAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveDryChannelStem),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveDryChannelDryStem),
                        new DialogStackRegistryTree(AssignerRegularity.Master, LiveDryChannelMaster),
                        new DialogStackRegistryTree(AssignerRegularity.DryMaster, LiveDryChannelDryMaster),
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, LiveDryChannelFaderGroup),
                    }
                },
                {
                    AssignerRegularity.Aux,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.Master, LiveAuxMaster),
                        new DialogStackRegistryTree(AssignerRegularity.DryMaster, LiveAuxDryMaster),
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, LiveAuxFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, LiveAuxChannel),
                        new DialogStackRegistryTree(AssignerRegularity.DryChannel, LiveAuxDryChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveAuxStem),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveAuxDryStem),
                    }
                },
                {
                    AssignerRegularity.DryAux,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.Master, LiveDryAuxMaster),
                        new DialogStackRegistryTree(AssignerRegularity.DryMaster, LiveDryAuxDryMaster),
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, LiveDryAuxFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, LiveDryAuxChannel),
                        new DialogStackRegistryTree(AssignerRegularity.DryChannel, LiveDryAuxDryChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveDryAuxStem),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveDryAuxDryStem),
                    }
                },
                {
                    AssignerRegularity.Stem,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.Aux, LiveStemAux),
                        new DialogStackRegistryTree(AssignerRegularity.DryAux, LiveStemDryAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveStemStem),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveStemDryStem),
                        new DialogStackRegistryTree(AssignerRegularity.Master, LiveStemMaster),
                        new DialogStackRegistryTree(AssignerRegularity.DryMaster, LiveStemDryMaster),
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, LiveStemFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, LiveStemChannel),
                        new DialogStackRegistryTree(AssignerRegularity.DryChannel, LiveStemDryChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveStemStemReversed),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveStemDryStemReversed),
                    }
                },
                {
                    AssignerRegularity.DryStem,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.Aux, LiveDryStemAux),
                        new DialogStackRegistryTree(AssignerRegularity.DryAux, LiveDryStemDryAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveDryStemStem),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveDryStemDryStem),
                        new DialogStackRegistryTree(AssignerRegularity.Master, LiveDryStemMaster),
                        new DialogStackRegistryTree(AssignerRegularity.DryMaster, LiveDryStemDryMaster),
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, LiveDryStemFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, LiveDryStemChannel),
                        new DialogStackRegistryTree(AssignerRegularity.DryChannel, LiveDryStemDryChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveDryStemStemReversed),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveDryStemDryStemReversed),
                    }
                },
                {
                    AssignerRegularity.Master,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, LiveMasterFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, LiveMasterChannel),
                        new DialogStackRegistryTree(AssignerRegularity.DryChannel, LiveMasterDryChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Aux, LiveMasterAux),
                        new DialogStackRegistryTree(AssignerRegularity.DryAux, LiveMasterDryAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveMasterStem),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveMasterDryStem),
                    }
                },
                {
                    AssignerRegularity.DryMaster,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, LiveDryMasterFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, LiveDryMasterChannel),
                        new DialogStackRegistryTree(AssignerRegularity.DryChannel, LiveDryMasterDryChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Aux, LiveDryMasterAux),
                        new DialogStackRegistryTree(AssignerRegularity.DryAux, LiveDryMasterDryAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveDryMasterStem),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveDryMasterDryStem),
                    }
                },
                {
                    AssignerRegularity.FaderGroup,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.Channel, LiveFaderGroupChannel),
                        new DialogStackRegistryTree(AssignerRegularity.DryChannel, LiveFaderGroupDryChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Aux, LiveFaderGroupAux),
                        new DialogStackRegistryTree(AssignerRegularity.DryAux, LiveFaderGroupDryAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, LiveFaderGroupStem),
                        new DialogStackRegistryTree(AssignerRegularity.DryStem, LiveFaderGroupDryStem),
                        new DialogStackRegistryTree(AssignerRegularity.Master, LiveFaderGroupMaster),
                        new DialogStackRegistryTree(AssignerRegularity.DryMaster, LiveFaderGroupDryMaster),
                        new DialogStackRegistryTree(AssignerRegularity.DryFaderGroup, LiveFaderGroupDryFaderGroup),
                    }
                }
            };

        /// <summary>
        /// Default-mode table with seven source keys and no Dry kinds at all, so any Dry regularity
        /// returns null from ExtractPlugin while this table is active. TrackBus and MixMinus exist
        /// only here. Stem lists Stem twice and FaderGroup lists FaderGroup twice, forward first
        /// and Reversed last. This mirrors what the live table does for stems.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, DialogStackRegistryTree[]> defaultRoutes =
            new Dictionary<AssignerRegularity, DialogStackRegistryTree[]>
            {
                {
                    AssignerRegularity.Channel,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.Aux, DefaultChannelAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, DefaultChannelStem),
                        new DialogStackRegistryTree(AssignerRegularity.Master, DefaultChannelMaster),
                        new DialogStackRegistryTree(AssignerRegularity.TrackBus, DefaultChannelTrackBus),
                        new DialogStackRegistryTree(AssignerRegularity.MixMinus, DefaultChannelMixMinus),
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, DefaultChannelFaderGroup),
                    }
                },
                {
                    AssignerRegularity.Aux,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, DefaultAuxFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, DefaultAuxChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, DefaultAuxStem),
                    }
                },
                {
                    AssignerRegularity.Stem,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.Aux, DefaultStemAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, DefaultStemStem),
                        new DialogStackRegistryTree(AssignerRegularity.Master, DefaultStemMaster),
                        new DialogStackRegistryTree(AssignerRegularity.TrackBus, DefaultStemTrackBus),
                        new DialogStackRegistryTree(AssignerRegularity.MixMinus, DefaultStemMixMinus),
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, DefaultStemFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, DefaultStemChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, DefaultStemStemReversed),
                    }
                },
                {
                    AssignerRegularity.Master,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, DefaultMasterFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, DefaultMasterChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, DefaultMasterStem),
                    }
                },
                {
                    AssignerRegularity.TrackBus,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, DefaultTrackBusFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, DefaultTrackBusChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, DefaultTrackBusStem),
                    }
                },
                {
                    AssignerRegularity.MixMinus,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, DefaultMixMinusFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, DefaultMixMinusChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, DefaultMixMinusStem),
                    }
                },
                {
                    AssignerRegularity.FaderGroup,
                    new []
                    {
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, DefaultFaderGroupFaderGroup),
                        new DialogStackRegistryTree(AssignerRegularity.Channel, DefaultFaderGroupChannel),
                        new DialogStackRegistryTree(AssignerRegularity.Aux, DefaultFaderGroupAux),
                        new DialogStackRegistryTree(AssignerRegularity.Stem, DefaultFaderGroupStem),
                        new DialogStackRegistryTree(AssignerRegularity.Master, DefaultFaderGroupMaster),
                        new DialogStackRegistryTree(AssignerRegularity.TrackBus, DefaultFaderGroupTrackBus),
                        new DialogStackRegistryTree(AssignerRegularity.MixMinus, DefaultFaderGroupMixMinus),
                        new DialogStackRegistryTree(AssignerRegularity.FaderGroup, DefaultFaderGroupFaderGroupReversed),
                    }
                },
            };

        /// <summary>
        /// Static field initializers run in the order they are written, so this line must stay
        /// below both tables. Placed above them, it would copy a field that is still null, and
        /// every ExtractPlugin call would then throw on the null dictionary. IsLiveFamily is read
        /// only here, once per type initialization, so changing it later does not switch tables.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, DialogStackRegistryTree[]> activeRoutes = Options.Options.IsLiveFamily ? liveRoutes : defaultRoutes;

        /// <summary>
        /// Returns the target list for a source regularity from whichever table was chosen. A
        /// regularity that is not a key gives null, not an empty array: TrackBus in live mode and
        /// DryChannel in default mode are examples, and DryFaderGroup is absent in both modes. The
        /// array handed back is the one stored in the table, not a copy, so writing into it changes
        /// what every later call returns.
        /// </summary>
        public static DialogStackRegistryTree[] ExtractPlugin(AssignerRegularity regularity)
        {
            DialogStackRegistryTree[] routes;
            // A single TryGetValue does the lookup once, where ContainsKey followed by the indexer
            // would hash the key twice; routes is left null when the key is missing.
            return activeRoutes.TryGetValue(regularity, out routes) ? routes : null;
        }

        /// <summary>
        /// Packs a regularity and an index into one int: the regularity's code is shifted above the
        /// low ten bits and the index is added underneath. For Stem, code 3, and index 5: 3
        /// &lt;&lt; 10 is 3072, and adding 5 gives 3077. Results stay distinct only while index is
        /// in 0..1023. Channel with 1024 gives 2048, the same as DryChannel with 0. The result does
        /// not depend on which routing table is active.
        /// </summary>
        public static int UpdateAssembly(AssignerRegularity regularity, int index)
        {
            // Fallback code for any regularity the switch does not name. With index 0 it yields 20
            // << 10 = 20480, well above the top named range, which starts at 12 << 10 = 12288 and
            // ends at 13311.
            int i = 20;
            // Codes run from 1 to 12, with each Dry kind directly after its plain kind. Changing a
            // code here changes every value UpdateAssembly returns for that regularity.
            switch (regularity)
            {
                case AssignerRegularity.Channel:
                {
                    i = 1;
                    break;
                }
                case AssignerRegularity.DryChannel:
                {
                    i = 2;
                    break;
                }
                case AssignerRegularity.Stem:
                {
                    i = 3;
                    break;
                }
                case AssignerRegularity.DryStem:
                {
                    i = 4;
                    break;
                }
                case AssignerRegularity.Aux:
                {
                    i = 5;
                    break;
                }
                case AssignerRegularity.DryAux:
                {
                    i = 6;
                    break;
                }
                case AssignerRegularity.Master:
                {
                    i = 7;
                    break;
                }
                case AssignerRegularity.DryMaster:
                {
                    i = 8;
                    break;
                }
                case AssignerRegularity.TrackBus:
                {
                    i = 9;
                    break;
                }
                case AssignerRegularity.MixMinus:
                {
                    i = 10;
                    break;
                }
                case AssignerRegularity.FaderGroup:
                {
                    i = 11;
                    break;
                }
                // Every regularity that appears anywhere in either table has an explicit code,
                // including DryFaderGroup, which is only ever a target, and TrackBus and MixMinus,
                // which are default-only. None of them falls back to 20.
                case AssignerRegularity.DryFaderGroup:
                {
                    i = 12;
                    break;
                }
            }
            // Shifting by 10 multiplies the code by 1024. The index is added rather than OR-ed, so
            // an index outside 0..1023 spills into the code bits. Master, code 7, with index -1
            // gives 7167, which equals DryAux, code 6, with index 1023.
            return (i << 10) + index;
        }

        /// <summary>
        /// Forward factory: Channel is the owner and the indexes keep their order, so
        /// LiveChannelAux(2, 4) builds ("PerAuxRouteIn", Channel, 2, 4). LiveAuxChannel(4, 2),
        /// reached from the Aux list, builds exactly the same arguments.
        /// </summary>
        private static NetworkFunctionId LiveChannelAux(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Its swapped twin is LiveDryAuxChannel, which keeps the PerDryAuxRouteIn name and the
        /// Channel owner but reverses the indexes, so both ends of the link agree.
        /// </summary>
        private static NetworkFunctionId LiveChannelDryAux(int first, int second)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirror partner is LiveStemChannel. With indexes (1, 6) here and (6, 1) there, both build
        /// ("PerStemRouteIn", Channel, 1, 6).
        /// </summary>
        private static NetworkFunctionId LiveChannelStem(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirror partner is LiveDryStemChannel, which uses the same name with Channel as owner and
        /// the indexes exchanged.
        /// </summary>
        private static NetworkFunctionId LiveChannelDryStem(int first, int second)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// In a forward entry the function name follows the target kind, here Master;
        /// LiveMasterChannel is the swapped twin.
        /// </summary>
        private static NetworkFunctionId LiveChannelMaster(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveDryMasterChannel; both sides keep PerDryMasterRouteIn and the Channel
        /// owner.
        /// </summary>
        private static NetworkFunctionId LiveChannelDryMaster(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Fader-group links share the single name FaderGrouping whatever the owner's kind, so only
        /// the owner regularity tells such ids apart. LiveFaderGroupChannel is the swapped twin.
        /// </summary>
        private static NetworkFunctionId LiveChannelFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// The DryChannel factories reuse the Channel names and change only the owner. A dry and a
        /// plain channel with equal indexes therefore yield arguments that differ only in
        /// regularity.
        /// </summary>
        private static NetworkFunctionId LiveDryChannelAux(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.DryChannel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped twin is LiveDryAuxDryChannel, which keeps DryChannel as owner and reverses the
        /// indexes.
        /// </summary>
        private static NetworkFunctionId LiveDryChannelDryAux(int first, int second)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.DryChannel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped twin is LiveStemDryChannel; it builds these same arguments when called with the
        /// indexes reversed.
        /// </summary>
        private static NetworkFunctionId LiveDryChannelStem(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.DryChannel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped twin is LiveDryStemDryChannel, which keeps PerDryStemRouteIn and the DryChannel
        /// owner.
        /// </summary>
        private static NetworkFunctionId LiveDryChannelDryStem(int first, int second)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.DryChannel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveMasterDryChannel, which swaps the indexes back, so first here lines up
        /// with second there.
        /// </summary>
        private static NetworkFunctionId LiveDryChannelMaster(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryChannel, first, second, AssignerFunctionLocation.Routing);

        }

        /// <summary>
        /// Mirrored by LiveDryMasterDryChannel with the same name and owner and the indexes
        /// reversed.
        /// </summary>
        private static NetworkFunctionId LiveDryChannelDryMaster(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryChannel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveFaderGroupDryChannel; both keep DryChannel as owner, so the built
        /// argument order is the same from either direction.
        /// </summary>
        private static NetworkFunctionId LiveDryChannelFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryChannel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Forward: Aux owns this PerMasterRouteIn id and the indexes pass through unchanged.
        /// LiveMasterAux is its swapped twin in the Master list.
        /// </summary>
        private static NetworkFunctionId LiveAuxMaster(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Aux, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Forward with Aux as owner; LiveDryMasterAux builds the same arguments from the
        /// dry-master side.
        /// </summary>
        private static NetworkFunctionId LiveAuxDryMaster(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Aux, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Forward, Aux as owner; LiveFaderGroupAux reproduces these arguments when called with the
        /// indexes exchanged.
        /// </summary>
        private static NetworkFunctionId LiveAuxFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Aux, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped factory: the owner is Channel, not Aux, and second is placed before first. This
        /// entry therefore reproduces LiveChannelAux with the indexes exchanged; (5, 2) here
        /// matches (2, 5) there.
        /// </summary>
        private static NetworkFunctionId LiveAuxChannel(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Keeps the PerAuxRouteIn name while the owner becomes DryChannel, mirroring
        /// LiveDryChannelAux.
        /// </summary>
        private static NetworkFunctionId LiveAuxDryChannel(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.DryChannel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrors LiveStemAux. No factory in this class makes Aux the owner of a PerAuxRouteIn id;
        /// the owner is always the non-aux side.
        /// </summary>
        private static NetworkFunctionId LiveAuxStem(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrors LiveDryStemAux with the indexes reversed and DryStem as owner.
        /// </summary>
        private static NetworkFunctionId LiveAuxDryStem(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.DryStem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// DryAux reaches the same master names as Aux. Only the owner regularity differs, so a dry
        /// aux and a plain aux with equal indexes give arguments that differ only there.
        /// </summary>
        private static NetworkFunctionId LiveDryAuxMaster(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryAux, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveDryMasterDryAux in the DryMaster list.
        /// </summary>
        private static NetworkFunctionId LiveDryAuxDryMaster(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryAux, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Forward with DryAux as owner; LiveFaderGroupDryAux is the swapped twin.
        /// </summary>
        private static NetworkFunctionId LiveDryAuxFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryAux, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped, but unlike LiveAuxChannel it uses PerDryAuxRouteIn. It therefore matches
        /// LiveChannelDryAux(second, first) rather than the plain-aux id.
        /// </summary>
        private static NetworkFunctionId LiveDryAuxChannel(int first, int second)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryChannelDryAux(second, first).
        /// </summary>
        private static NetworkFunctionId LiveDryAuxDryChannel(int first, int second)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.DryChannel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrors LiveStemDryAux; exchanging the indexes keeps the argument order of the forward
        /// factory.
        /// </summary>
        private static NetworkFunctionId LiveDryAuxStem(int first, int second)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrors LiveDryStemDryAux with the indexes reversed.
        /// </summary>
        private static NetworkFunctionId LiveDryAuxDryStem(int first, int second)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.DryStem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Forward: Stem is the owner; LiveAuxStem is the swapped twin in the Aux list.
        /// </summary>
        private static NetworkFunctionId LiveStemAux(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Forward; its swapped twin LiveDryAuxStem sits in the DryAux list.
        /// </summary>
        private static NetworkFunctionId LiveStemDryAux(int first, int second)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Both ends are Stem, so only the index order shows direction. LiveStemStem(1, 2) builds
        /// (Stem, 1, 2), while LiveStemStemReversed(1, 2) builds (Stem, 2, 1), and the Stem array
        /// lists both.
        /// </summary>
        private static NetworkFunctionId LiveStemStem(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Forward with Stem as owner and the PerDryStemRouteIn name. Its swapped twin is
        /// LiveDryStemStemReversed, not LiveDryStemStem, which builds a PerStemRouteIn id owned by
        /// DryStem.
        /// </summary>
        private static NetworkFunctionId LiveStemDryStem(int first, int second)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveMasterStem in the Master list.
        /// </summary>
        private static NetworkFunctionId LiveStemMaster(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveDryMasterStem in the DryMaster list.
        /// </summary>
        private static NetworkFunctionId LiveStemDryMaster(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveFaderGroupStem, which swaps the indexes and keeps Stem as owner.
        /// </summary>
        private static NetworkFunctionId LiveStemFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped: Channel is the owner, mirroring LiveChannelStem. (6, 1) here equals
        /// LiveChannelStem(1, 6).
        /// </summary>
        private static NetworkFunctionId LiveStemChannel(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryChannelStem(second, first).
        /// </summary>
        private static NetworkFunctionId LiveStemDryChannel(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.DryChannel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Registered under target Stem next to LiveStemStem, so walking the Stem array yields both
        /// orders of the same PerStemRouteIn link. With (3, 8) this builds (Stem, 8, 3).
        /// </summary>
        private static NetworkFunctionId LiveStemStemReversed(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirror of LiveDryStemStem: PerStemRouteIn with DryStem as owner and the indexes
        /// exchanged.
        /// </summary>
        private static NetworkFunctionId LiveStemDryStemReversed(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.DryStem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// The DryStem forward factories copy the Stem ones and change only the owner to DryStem;
        /// LiveAuxDryStem is this one's twin.
        /// </summary>
        private static NetworkFunctionId LiveDryStemAux(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.DryStem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped twin is LiveDryAuxDryStem.
        /// </summary>
        private static NetworkFunctionId LiveDryStemDryAux(int first, int second)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.DryStem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveStemDryStemReversed in the Stem list, which reverses the indexes.
        /// </summary>
        private static NetworkFunctionId LiveDryStemStem(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.DryStem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Dry-to-dry stem link; LiveDryStemDryStemReversed builds the same name and owner with the
        /// indexes swapped.
        /// </summary>
        private static NetworkFunctionId LiveDryStemDryStem(int first, int second)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.DryStem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveMasterDryStem.
        /// </summary>
        private static NetworkFunctionId LiveDryStemMaster(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryStem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveDryMasterDryStem.
        /// </summary>
        private static NetworkFunctionId LiveDryStemDryMaster(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryStem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by LiveFaderGroupDryStem.
        /// </summary>
        private static NetworkFunctionId LiveDryStemFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryStem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped, owner Channel; matches LiveChannelDryStem(second, first).
        /// </summary>
        private static NetworkFunctionId LiveDryStemChannel(int first, int second)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryChannelDryStem(second, first).
        /// </summary>
        private static NetworkFunctionId LiveDryStemDryChannel(int first, int second)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.DryChannel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirror of LiveStemDryStem: PerDryStemRouteIn with Stem as owner and the indexes
        /// exchanged.
        /// </summary>
        private static NetworkFunctionId LiveDryStemStemReversed(int first, int second)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Reverse of LiveDryStemDryStem: (2, 7) here builds (DryStem, 7, 2).
        /// </summary>
        private static NetworkFunctionId LiveDryStemDryStemReversed(int first, int second)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.DryStem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// The only forward factory in the Master list. Master owns no route-in id in this class,
        /// so every other Master entry is swapped.
        /// </summary>
        private static NetworkFunctionId LiveMasterFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Master, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped: owner Channel, name PerMasterRouteIn; LiveMasterChannel(9, 0) matches
        /// LiveChannelMaster(0, 9).
        /// </summary>
        private static NetworkFunctionId LiveMasterChannel(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryChannelMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveMasterDryChannel(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryChannel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveAuxMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveMasterAux(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Aux, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryAuxMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveMasterDryAux(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryAux, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveStemMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveMasterStem(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryStemMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveMasterDryStem(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryStem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Like Master, DryMaster owns only its fader-group id; the other DryMaster entries are
        /// swapped PerDryMasterRouteIn ids.
        /// </summary>
        private static NetworkFunctionId LiveDryMasterFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryMaster, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveChannelDryMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveDryMasterChannel(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryChannelDryMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveDryMasterDryChannel(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryChannel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveAuxDryMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveDryMasterAux(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Aux, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryAuxDryMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveDryMasterDryAux(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryAux, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveStemDryMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveDryMasterStem(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryStemDryMaster(second, first).
        /// </summary>
        private static NetworkFunctionId LiveDryMasterDryStem(int first, int second)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryStem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Every live FaderGroup factory is swapped, with the target regularity as owner and the
        /// indexes exchanged. This one matches LiveChannelFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId LiveFaderGroupChannel(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryChannelFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId LiveFaderGroupDryChannel(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryChannel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveAuxFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId LiveFaderGroupAux(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Aux, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryAuxFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId LiveFaderGroupDryAux(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryAux, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveStemFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId LiveFaderGroupStem(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryStemFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId LiveFaderGroupDryStem(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryStem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveMasterFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId LiveFaderGroupMaster(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Master, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches LiveDryMasterFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId LiveFaderGroupDryMaster(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryMaster, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// DryFaderGroup appears nowhere else in either table. This entry, reached only from
        /// FaderGroup in live mode, is the one place a DryFaderGroup-owned id is built.
        /// </summary>
        private static NetworkFunctionId LiveFaderGroupDryFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryFaderGroup, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// The default factories build the same kinds of ids as the live ones for a smaller set of
        /// regularities. DefaultChannelAux(2, 4) and LiveChannelAux(2, 4) pass identical arguments.
        /// </summary>
        private static NetworkFunctionId DefaultChannelAux(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by DefaultStemChannel.
        /// </summary>
        private static NetworkFunctionId DefaultChannelStem(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by DefaultMasterChannel.
        /// </summary>
        private static NetworkFunctionId DefaultChannelMaster(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// TrackBus ids exist only in the default table; this one is mirrored by
        /// DefaultTrackBusChannel.
        /// </summary>
        private static NetworkFunctionId DefaultChannelTrackBus(int first, int second)
        {
            return new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by DefaultMixMinusChannel; like TrackBus, MixMinus has no live counterpart.
        /// </summary>
        private static NetworkFunctionId DefaultChannelMixMinus(int first, int second)
        {
            return new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by DefaultFaderGroupChannel.
        /// </summary>
        private static NetworkFunctionId DefaultChannelFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Channel, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Unlike the live Aux list, the default one has no Master target. This forward fader-group
        /// id is the only one Aux owns here.
        /// </summary>
        private static NetworkFunctionId DefaultAuxFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Aux, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Swapped, owner Channel; matches DefaultChannelAux(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultAuxChannel(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultStemAux(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultAuxStem(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Forward with Stem as owner; mirrored by DefaultAuxStem.
        /// </summary>
        private static NetworkFunctionId DefaultStemAux(int first, int second)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Forward stem-to-stem; DefaultStemStemReversed, at the end of the same array, gives the
        /// opposite index order.
        /// </summary>
        private static NetworkFunctionId DefaultStemStem(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by DefaultMasterStem.
        /// </summary>
        private static NetworkFunctionId DefaultStemMaster(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by DefaultTrackBusStem.
        /// </summary>
        private static NetworkFunctionId DefaultStemTrackBus(int first, int second)
        {
            return new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by DefaultMixMinusStem.
        /// </summary>
        private static NetworkFunctionId DefaultStemMixMinus(int first, int second)
        {
            return new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Mirrored by DefaultFaderGroupStem.
        /// </summary>
        private static NetworkFunctionId DefaultStemFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Stem, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultChannelStem(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultStemChannel(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// With (3, 8) this builds (Stem, 8, 3), the reverse of DefaultStemStem(3, 8).
        /// </summary>
        private static NetworkFunctionId DefaultStemStemReversed(int first, int second)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Master owns only this fader-group id here too; its Channel and Stem entries are swapped.
        /// </summary>
        private static NetworkFunctionId DefaultMasterFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Master, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultChannelMaster(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultMasterChannel(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultStemMaster(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultMasterStem(int first, int second)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// TrackBus owns only its fader-group id. Its Channel and Stem entries are swapped
        /// PerTrackBusRouteIn ids owned by the other side.
        /// </summary>
        private static NetworkFunctionId DefaultTrackBusFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.TrackBus, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultChannelTrackBus(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultTrackBusChannel(int first, int second)
        {
            return new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultStemTrackBus(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultTrackBusStem(int first, int second)
        {
            return new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// MixMinus follows the TrackBus pattern: one forward fader-group id, then swapped
        /// PerMixMinusRouteIn ids.
        /// </summary>
        private static NetworkFunctionId DefaultMixMinusFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.MixMinus, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultChannelMixMinus(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultMixMinusChannel(int first, int second)
        {
            return new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultStemMixMinus(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultMixMinusStem(int first, int second)
        {
            return new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// The default FaderGroup list opens and closes with FaderGroup targets: this forward one
        /// and DefaultFaderGroupFaderGroupReversed. A group-to-group link therefore appears in both
        /// index orders, and every entry between them is swapped.
        /// </summary>
        private static NetworkFunctionId DefaultFaderGroupFaderGroup(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.FaderGroup, first, second, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultChannelFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultFaderGroupChannel(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Channel, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultAuxFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultFaderGroupAux(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Aux, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultStemFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultFaderGroupStem(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Stem, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultMasterFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultFaderGroupMaster(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Master, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultTrackBusFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultFaderGroupTrackBus(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.TrackBus, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// Matches DefaultMixMinusFaderGroup(second, first).
        /// </summary>
        private static NetworkFunctionId DefaultFaderGroupMixMinus(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.MixMinus, second, first, AssignerFunctionLocation.Routing);
        }

        /// <summary>
        /// With (3, 8) this builds (FaderGroup, 8, 3), the reverse of
        /// DefaultFaderGroupFaderGroup(3, 8).
        /// </summary>
        private static NetworkFunctionId DefaultFaderGroupFaderGroupReversed(int first, int second)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.FaderGroup, second, first, AssignerFunctionLocation.Routing);
        }
    }
}
