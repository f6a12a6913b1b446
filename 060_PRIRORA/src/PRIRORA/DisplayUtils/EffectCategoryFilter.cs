/*
 * Builds the menu tree used to pick an effect and supplies the labels shown for effect categories.
 * Each menu entry wraps a channel mode, an effect category or a concrete effect rack type.
 * Navigation starts from a channel mode, which always yields the same fixed root list. Picking a
 * category there is resolved in the first table of CategoryLookup, and picking one of its
 * sub-categories is resolved in the second, so callers must track the depth and pass it as the
 * level. Two tuple helpers narrow a flat list of (type, status, number) entries to one effect
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Common base that lets one list mix category entries and effect type entries; consumers tell
    /// them apart by runtime type. The protected constructor means only subclasses create
    /// instances.
    /// </summary>
    public abstract class EffectMenuItemContainer
    {
        protected EffectMenuItemContainer()
        {
        }
    }

    /// <summary>
    /// Menu entry for a channel mode; the private setter means Mode is fixed by the constructor.
    /// </summary>
    public class ChannelModeMenuItemContainer : EffectMenuItemContainer
    {
        public ChannelModeMenuItemContainer(ChannelModes mode)
        {
            Mode = mode;
        }

        public ChannelModes Mode { get; private set; }
    }

    /// <summary>
    /// Menu entry that opens a further level: its Category is the key looked up in CategoryLookup
    /// to get the entries beneath it.
    /// </summary>
    public class EffectCategoryMenuItemContainer : EffectMenuItemContainer
    {
        public EffectCategoryMenuItemContainer(EffectCategory category)
        {
            Category = category;
        }

        public EffectCategory Category { get; private set; }
    }

    /// <summary>
    /// Menu entry that ends a branch: it names one concrete effect rack type, and no lookup in this
    /// class takes a type as its key.
    /// </summary>
    public class EffectTypeMenuItemContainer : EffectMenuItemContainer
    {
        public EffectTypeMenuItemContainer(EffectsRackType type)
        {
            Type = type;
        }

        public EffectsRackType Type { get; private set; }
    }

    /// <summary>
    /// Menu tables are static data built once, when the class is first used; the methods are
    /// extensions over them.
    /// </summary>
    public static class EffectCategoryFilter
    {
        /// <summary>
        /// Index 0 maps each top-level category to entries that mix sub-categories and direct
        /// effect types. Index 1 maps those sub-categories to effect types only, so the tree has at
        /// most two category levels below the root. The index is the parentLevel argument of
        /// GetChildContainers. The lists are mutable objects handed straight to callers, so a
        /// change made through a returned list shows in every later lookup. One effect type may
        /// appear under several categories, e.g. BusComp under Dynamics and Tools.
        /// </summary>
        private static readonly Dictionary<EffectCategory, List<EffectMenuItemContainer>>[] CategoryLookup =
            {
                new Dictionary<EffectCategory, List<EffectMenuItemContainer>>
                    {
                        {
                            // Returned entries keep the order written here. Example: Delay at
                            // level 0 yields four entries; picking EchoDelay from them then asks
                            // level 1 and gets PingPongDelay and ShortSimpleDelay.
                            EffectCategory.Delay,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectCategoryMenuItemContainer(EffectCategory.EchoDelay), 
                                    new EffectCategoryMenuItemContainer(EffectCategory.MultiTapDelay),
                                    new EffectTypeMenuItemContainer(EffectsRackType.TapeEcho),
                                    new EffectTypeMenuItemContainer(EffectsRackType.SimpleDelay)
                                }
                        },
                        {
                            // The DynamicEQ category entry here gets its effect types from the
                            // level 1 table; it is a different value from
                            // EffectsRackType.DynamicEQ, which sits inside that sub-list.
                            EffectCategory.Dynamics,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectCategoryMenuItemContainer(EffectCategory.Compressor), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.BusComp), 
                                    new EffectCategoryMenuItemContainer(EffectCategory.DynamicEQ),
                                    new EffectTypeMenuItemContainer(EffectsRackType.MultiBandComp),
                                    new EffectTypeMenuItemContainer(EffectsRackType.BusCompSidechain),
                                    new EffectTypeMenuItemContainer(EffectsRackType.RackGate)
                                }
                        },
                        {
                            // ParametricEQ appears both as a direct effect type and as a
                            // sub-category key for level 1. They belong to different enums, and
                            // only the category entry leads to further entries.
                            EffectCategory.EQ,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.ParametricEQ), 
                                    new EffectCategoryMenuItemContainer(EffectCategory.GFlexEQ),
                                    new EffectCategoryMenuItemContainer(EffectCategory.ParametricEQ),
                                    new EffectTypeMenuItemContainer(EffectsRackType.Parametric6EQ)
                                }
                        },
                        {
                            // ChorusStereo can be reached both directly here and through the
                            // Chorus sub-category.
                            EffectCategory.Modulation,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectCategoryMenuItemContainer(EffectCategory.Chorus),
                                    new EffectTypeMenuItemContainer(EffectsRackType.ChorusStereo), 
                                    new EffectCategoryMenuItemContainer(EffectCategory.Flanger)
                                }
                        },
                        {
                            EffectCategory.Reverb,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.ReverbPlate), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.Reverb), 
                                    new EffectCategoryMenuItemContainer(EffectCategory.ErReverb),
                                    new EffectTypeMenuItemContainer(EffectsRackType.LongBasicDelay), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.PhaserClassic)
                                }
                        },
                        {
                            // GuitarAmp is the only sub-category under Other; AmpCab appears both
                            // directly and beneath it.
                            EffectCategory.Other,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.VHD),
                                    new EffectTypeMenuItemContainer(EffectsRackType.AmpCab), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.Acoustifier), 
                                    new EffectCategoryMenuItemContainer(EffectCategory.GuitarAmp),
                                    new EffectTypeMenuItemContainer(EffectsRackType.Blitzer),
                                    new EffectTypeMenuItemContainer(EffectsRackType.PitchShifter),
                                    new EffectTypeMenuItemContainer(EffectsRackType.AutoPan)
                                }
                        },
                        {
                            // Tools has no sub-categories, so every entry in this list ends its
                            // branch and needs no level 1 key.
                            EffectCategory.Tools,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.AutoGain4), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.AllPass), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.ListenMicComp), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.DrawEQ),
                                    new EffectTypeMenuItemContainer(EffectsRackType.LoudnessMeter), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.DeEsser),
                                    new EffectTypeMenuItemContainer(EffectsRackType.Enhancer), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.UpMixer), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.RackGate), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.TransientShaper),
                                    new EffectTypeMenuItemContainer(EffectsRackType.BusComp),
                                    new EffectTypeMenuItemContainer(EffectsRackType.SubSynth),
                                    new EffectTypeMenuItemContainer(EffectsRackType.Fusion),
                                    new EffectTypeMenuItemContainer(EffectsRackType.GraphicEQ),
                                    new EffectTypeMenuItemContainer(EffectsRackType.LtRtDecoder),
                                    new EffectTypeMenuItemContainer(EffectsRackType.AutoGain8),
                                    new EffectTypeMenuItemContainer(EffectsRackType.Summer)
                                }
                        }
                    },
                new Dictionary<EffectCategory, List<EffectMenuItemContainer>>
                    {
                        {
                            EffectCategory.EchoDelay,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.PingPongDelay), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.ShortSimpleDelay)
                                }
                        },
                        {
                            EffectCategory.MultiTapDelay,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.Multi2TapDelay), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.MultiTapDelay),
                                    new EffectTypeMenuItemContainer(EffectsRackType.Multi4TapDelay)
                                }
                        },
                        {
                            EffectCategory.Compressor,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.BusCompDecode), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.MultiBandComp),
                                    new EffectTypeMenuItemContainer(EffectsRackType.MultiBandComp),
                                    new EffectTypeMenuItemContainer(EffectsRackType.BusCompSidechain)
                                }
                        },
                        {
                            EffectCategory.DynamicEQ,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.DynamicEQ), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.DynamicEQ2),
                                    new EffectTypeMenuItemContainer(EffectsRackType.DynamicEQ1)
                                }
                        },
                        {
                            EffectCategory.GFlexEQ,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.MEQ8), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.MEQ16),
                                    new EffectTypeMenuItemContainer(EffectsRackType.MEQ24), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.AdaptiveEQ)
                                }
                        },
                        {
                            EffectCategory.ParametricEQ,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.ParametricEQ),
                                    new EffectTypeMenuItemContainer(EffectsRackType.Parametric6EQ)
                                }
                        },
                        {
                            EffectCategory.Chorus,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.ChorusVocal), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.ChorusBandSplit),
                                    new EffectTypeMenuItemContainer(EffectsRackType.ChorusGuitar),
                                    new EffectTypeMenuItemContainer(EffectsRackType.ChorusStereo)
                                }
                        },
                        {
                            EffectCategory.Flanger,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.FlangerBandsplit), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.FlangerEnvelope), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.FlangerClassic),
                                    new EffectTypeMenuItemContainer(EffectsRackType.FlangerPanning)
                                }
                        },
                        {
                            EffectCategory.ErReverb,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.ReverbHall), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.ReverbHallRecordingRoom), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.ReverbHallTight), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.ReverbHallAmbient), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.ReverbGated)
                                }
                        },
                        {
                            EffectCategory.GuitarAmp,
                            new List<EffectMenuItemContainer>
                                {
                                    new EffectTypeMenuItemContainer(EffectsRackType.BassAmp), 
                                    new EffectTypeMenuItemContainer(EffectsRackType.AmpCab)
                                }
                        }
                    }
            };

        /// <summary>
        /// First menu shown under any channel mode: the seven top-level categories, all keys of the
        /// level 0 table, followed by effect types offered without opening a category. The same
        /// list object serves every mode.
        /// </summary>
        private static readonly List<EffectMenuItemContainer> RootLevelEffects = new List<EffectMenuItemContainer>
                                                                                     {
                                                                                         new EffectCategoryMenuItemContainer(EffectCategory.Delay),
                                                                                         new EffectCategoryMenuItemContainer(EffectCategory.Dynamics),
                                                                                         new EffectCategoryMenuItemContainer(EffectCategory.EQ),
                                                                                         new EffectCategoryMenuItemContainer(EffectCategory.Modulation),
                                                                                         new EffectCategoryMenuItemContainer(EffectCategory.Reverb),
                                                                                         new EffectCategoryMenuItemContainer(EffectCategory.Other),
                                                                                         new EffectCategoryMenuItemContainer(EffectCategory.Tools),
                                                                                         new EffectTypeMenuItemContainer(EffectsRackType.AutoGain12), 
                                                                                         new EffectTypeMenuItemContainer(EffectsRackType.BusComp), 
                                                                                         new EffectTypeMenuItemContainer(EffectsRackType.RackGate), 
                                                                                         new EffectTypeMenuItemContainer(EffectsRackType.BusComp), 
                                                                                         new EffectTypeMenuItemContainer(EffectsRackType.BusComp)
                                                                                     };

        /// <summary>
        /// Maps a category to its menu label, with an explicit case for each label and a fallback
        /// for the rest.
        /// </summary>
        public static string DisplayName(this EffectCategory effectCategory)
        {
            switch (effectCategory)
            {
                case EffectCategory.Delay:
                    return "Delay";
                case EffectCategory.Dynamics:
                    return "Dynamics";
                case EffectCategory.EQ:
                    return "EQ";
                case EffectCategory.Modulation:
                    return "Modulation";
                case EffectCategory.Reverb:
                    return "Reverb";
                case EffectCategory.Other:
                    return "Other";
                case EffectCategory.Tools:
                    return "Tools";
                // Sub-category labels follow. Several differ from the member names, e.g.
                // ParametricEQ shows as "P-EQ" and ErReverb as "ER-Verb", so text matching must
                // use these strings, not the enum names.
                case EffectCategory.EchoDelay:
                    return "Echo Delay";
                case EffectCategory.MultiTapDelay:
                    return "Multi-Tap Delay";
                case EffectCategory.Compressor:
                    return "Compressor";
                case EffectCategory.DynamicEQ:
                    return "Dynamic EQ";
                case EffectCategory.GFlexEQ:
                    return "G-Flex EQ";
                case EffectCategory.ParametricEQ:
                    return "P-EQ";
                case EffectCategory.Chorus:
                    return "Chorus";
                case EffectCategory.Flanger:
                    return "Flanger";
                case EffectCategory.ErReverb:
                    return "ER-Verb";
                case EffectCategory.GuitarAmp:
                    return "Guitar Amplifier";
                case EffectCategory.BasicDelay:
                    return "Simple Delay";
                default:
                    // Unlisted categories still get a label: the enum's ToString is appended,
                    // which gives the member name, or the number for a value with no named member,
                    // e.g. "Category: 42".
                    return "Category: " + effectCategory;
            }
        }

        /// <summary>
        /// Starting point of navigation. The parent is never read, so every channel mode gets the
        /// same RootLevelEffects instance rather than a copy, and anything done to it affects all
        /// later calls.
        /// </summary>
        public static List<EffectMenuItemContainer> GetChildContainers(this ChannelModes parent)
        {
            return RootLevelEffects;
        }

        /// <summary>
        /// Returns the entries under a category at a given depth: parentLevel 0 for a category
        /// taken from the root list, 1 for a sub-category taken from a level 0 list. Any other
        /// value, negatives included, indexes outside the two-element array and throws
        /// IndexOutOfRangeException before any lookup.
        /// </summary>
        public static List<EffectMenuItemContainer> GetChildContainers(this EffectCategory parent, int parentLevel)
        {
            List<EffectMenuItemContainer> result;
            // TryGetValue keeps a missing key from throwing KeyNotFoundException. A category asked
            // for at the wrong level is such a miss, e.g. EchoDelay with level 0 or Delay with
            // level 1.
            if (!CategoryLookup[parentLevel].TryGetValue(parent, out result))
            {
                // A miss yields a fresh empty list, so callers can always iterate the result and
                // never see null; unlike a hit, this list is not shared.
                return Enumerable.Empty<EffectMenuItemContainer>().ToList();
            }

            // A hit returns the stored table list itself, not a copy.
            return result;
        }

        /// <summary>
        /// Lazy filter that keeps the tuples whose first item equals effectType and leaves status
        /// and number as they are. Nothing runs until the result is enumerated, and each
        /// enumeration walks the source again, so changes to the source in between show up. Empty
        /// input or no match gives an empty sequence; a null source makes Where throw
        /// ArgumentNullException at once.
        /// </summary>
        public static IEnumerable<Tuple<EffectsRackType, EffectStatus, int>> FilterByType(this IEnumerable<Tuple<EffectsRackType, EffectStatus, int>> inputTypeData, EffectsRackType effectType)
        {
            return inputTypeData.Where(nameToken => nameToken.Item1 == effectType);
        }

        /// <summary>
        /// Applies the same test as FilterByType, then drops the type, which is now the same for
        /// every match, and keeps status and number in source order. Example: for (Reverb, s1, 2),
        /// (AutoPan, s2, 5), (Reverb, s3, 7) and Reverb, the result is (s1, 2), (s3, 7). Like
        /// FilterByType, this is deferred and re-evaluated on each enumeration.
        /// </summary>
        public static IEnumerable<Tuple<EffectStatus, int>> GetEffectTypeData(this IEnumerable<Tuple<EffectsRackType, EffectStatus, int>> effects,
                                                                 EffectsRackType requiredEffectType)
        {
            // A new pair is built for each match on every enumeration, so the pairs are not the
            // same objects across repeated enumerations.
            return effects.Where(nameToken => nameToken.Item1 == requiredEffectType).Select(nameToken => new Tuple<EffectStatus, int>(nameToken.Item2, nameToken.Item3));
        }
    }
}
