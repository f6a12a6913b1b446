using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Constants and helpers for converting `ChannelNameOption`s to strings.
    /// The conversion is by string concatenation, which could break silently
    /// if enums are renamed.
    ///
    /// Also defines `PriorityOrder`.
    /// </summary>
    public static class ChannelNameOptionHelper
    {
        /// <summary>
        /// Converts names from `ChannelNameOption`s to a string for `Ctrl...` setting controls.
        /// </summary>
        public static string GetSettingControlName(ChannelNameOption option)
        {
            // Produces "ChannelNameOption" + enum name + "Ctrl", e.g.
            // "ChannelNameOptionUserLabelCtrl"; renaming an enum member changes this string with
            // no compile error.
            var sb = new StringBuilder("ChannelNameOption");
            sb.Append(option);
            sb.Append("Ctrl");
            return sb.ToString();
        }

        /// <summary>
        /// Converts names from `ChannelNameOption`s to a string to form a setting function name.
        /// </summary>
        public static string GetSettingFunctionName(ChannelNameOption option)
        {
            // Produces "ChannelNameOptionSetting" + enum name, e.g.
            // "ChannelNameOptionSettingPathNumber"; it must match the setting function name it is
            // looked up against.
            StringBuilder sb = new StringBuilder("ChannelNameOptionSetting");
            sb.Append(option);

            return sb.ToString();
        }

        /// <summary>
        /// Converts names from `ChannelNameOption`s to a soft key menu item name.
        /// </summary>
        public static string GetSoftKeyFunctionMenuItemName(ChannelNameOption option)
        {
            // The enum name is shown to users verbatim after "Channel Name: ", so a rename changes
            // the visible menu text.
            StringBuilder sb = new StringBuilder("Channel Name: ");
            sb.Append(option);

            return sb.ToString();
        }


        /// <summary>
        /// The order in which strings are selected to send as SoftKey MenuItems.  This _can't_ be derived from the enum order.
        /// </summary>
        public static readonly ChannelNameOption[] PriorityOrder = new[]
        {
            ChannelNameOption.UserLabel,
            ChannelNameOption.InheritedLabel,
            ChannelNameOption.IoLogicalDevice,
            ChannelNameOption.IoPhysicalDevice,
            ChannelNameOption.PathNumber,
        };
  }

    /// <summary>
    /// Constants and helpers for `ConfiguredDawInstance`.
    /// </summary>
    public static class ConfiguredDawInstanceEx
    {
        /// <summary>Gets the integer DAW regular of a configured DAW instance</summary>
        public static int GetDawRegular(this ConfiguredDawInstance cdi) => (int)cdi;

        /// <summary>All valid configured DAW instances</summary>
        public static readonly IReadOnlyCollection<ConfiguredDawInstance> AllValidDawInstances = new[]
        {
            ConfiguredDawInstance.Daw1, ConfiguredDawInstance.Daw2, ConfiguredDawInstance.Daw3
        };
    }

    /// <summary>
    /// Constants and helpers for `DawType`.
    /// </summary>
    public static class DawTypeEx
    {
        /// <summary>Hashset of MCU protocol based types</summary>
        static readonly HashSet<DawType> s_mcuDawTypes = new HashSet<DawType>
        {
            DawType.McuLogicPro, DawType.McuCubase, DawType.McuAbletonLive, DawType.McuStudioOne,
            DawType.McuLuna, DawType.McuPyramix, DawType.McuMixbus, DawType.McuReaper, DawType.McuDigitalPerformer, DawType.McuBitwig,
            DawType.McuSamplitude, DawType.McuFLStudio
        };

        /// <summary>List of all valid DAW types, excluding None</summary>
        static IReadOnlyList<DawType> AllValidDawTypes =>
            s_allDawTypes.Where(t => !t.Equals(DawType.None)).ToList();

        /// <summary>List of MCU protocol based types</summary>
        public static IReadOnlyList<DawType> McuProtocolDawTypes => s_mcuDawTypes.ToList();

        /// <summary> Embedded dictionary map of protocol (DawType) to Layer # primary key  </summary>
        static readonly Dictionary<DawType, LayerOption> s_protocolToLayerOptionMap = new Dictionary<DawType, LayerOption>
        {
            // none
            { DawType.None, LayerOption                   .None },

            { DawType.Hui,             LayerOption        .ProToolsHui },
            { DawType.McuLogicPro  ,   LayerOption        .LogicProMcu},
            { DawType.McuCubase    ,   LayerOption        .CubaseMcu},
            { DawType.McuAbletonLive,  LayerOption        .AbletonLiveMcu},
            { DawType.McuStudioOne ,   LayerOption        .StudioOneMcu},
            { DawType.McuLuna ,        LayerOption        .LunaMcu},
            { DawType.McuPyramix ,     LayerOption        .PyramixMcu},
            { DawType.McuMixbus ,      LayerOption        .MixbusMcu},
            { DawType.McuReaper ,      LayerOption        .ReaperMcu},
            { DawType.MidiCc ,         LayerOption        .MidiCc},
            { DawType.McuDigitalPerformer ,
                                      LayerOption         .DigitalPerformer},
            { DawType.McuBitwig ,      LayerOption        .Bitwig},
            { DawType.McuSamplitude,   LayerOption        .Samplitude},
            { DawType.McuFLStudio,     LayerOption        .FLStudio},
        };

        /// <summary>
        /// Gets a LayerOption for given DawType, which maps one-to-one to LayerOption's "_daw-based_" values.
        /// The reverse of LayerOption::GetDawTypeForLayerOption.
        /// </summary>
        /// <returns>constructed, nonnull LayerOption value</returns>
        /// <exception cref="System.InvalidOperationException">thrown if unknown input value</exception>
        public static LayerOption GetLayerOptionFromDawType(DawType dawType)
        {
            // None maps to LayerOption.None rather than throwing; only DawType values missing from
            // the table throw.
            if(s_protocolToLayerOptionMap.TryGetValue(dawType, out var layerOption))
                return layerOption;
            // Adding a DawType member without a table entry makes this throw at run time, not at
            // compile time.
            throw new System.InvalidOperationException("Unknown daw type " + dawType.ToString());
        }

        /// <summary>Convenience: Use Enum.GetValues to (sort of efficiently) enumerate all DawType as if it were an IEnumerable</summary>
        static readonly IEnumerable<DawType> s_allDawTypes = System.Enum.GetValues(typeof(DawType)).OfType<DawType>();

        /// <summary>Convenience: Function to test if casted &lt;DawType&gt; is MCU Protocol based</summary>
        /// <returns>true if is MCU protocol based; false otherwise</returns>
        public static bool IsMcuProtocolBased(this DawType dawType) => s_mcuDawTypes.Contains(dawType);

        /// <summary>Convenience: Function to test if casted &lt;DawType&gt; is HUI Protocol based</summary>
        /// <returns>true if is HUI protocol based; false otherwise</returns>
        public static bool IsHuiProtocolBased(this DawType dawType) => dawType == DawType.Hui;
    }


    /// <summary>
    /// Constants and helpers for `LayeringTarget`.
    /// </summary>
    public static class LayeringTargetEx
    {
        /// <summary>Reverse lookup table using DictionaryHelperFunctions.MakeReverseLookup</summary>
        static readonly Dictionary<int, LayeringTarget> s_dawRegularsToDawTargets = new Dictionary<int, LayeringTarget>();

        /// <summary>Dictionary with LayeringTargets DAW1..3 mapping to channel offsets integers.</summary>
        static readonly Dictionary<LayeringTarget, int> s_dawTargetsToRegulars = new Dictionary<LayeringTarget, int>
        {
            { LayeringTarget.Daw1, 1 }, { LayeringTarget.Daw2, 2 }, { LayeringTarget.Daw3, 3 }
        };

        /// <summary>Convenience Hashset initalized from keys of s_dawTargetsToRegulars</summary>
        static readonly HashSet<LayeringTarget> s_dawTargets = s_dawTargetsToRegulars.Keys.ToHashSet();

        /// <summary>
        /// Class constructor. Creates a reverse lookup table from int to LayeringTarget.
        /// </summary>
        static LayeringTargetEx() =>
            s_dawRegularsToDawTargets = PRIRORA.UtilsLib.DictionaryHelperFunctions.MakeReverseLookup(s_dawTargetsToRegulars);

        /// <summary>
        /// List of valid, non-nullable LayeringTargets DAW1..3.
        /// </summary>
        public static IReadOnlyCollection<LayeringTarget> AllDawTargets => s_dawTargets.ToList();

        /// <summary>
        /// Format is list of all enums.
        /// </summary>
        public static IReadOnlyList<LayeringTarget> AllTargets => System.Enum.GetValues(typeof(LayeringTarget)).OfType<LayeringTarget>().ToArray();

        /// <summary>
        /// Forward lookup from LayeringTarget to a (daw) channel offset integer.
        /// </summary>
        /// <param name="target">A single DAW LayeringTarget</param>
        /// <returns>Channel offset value: 1->Daw1(); 2->Daw2(); 3->Daw3()</returns>
        /// <exception cref="System.InvalidOperationException">if target is not a DAW LayeringTarget</exception>
        public static int ToDawRegular(this LayeringTarget target)
        {
            // Only Daw1..3 are accepted; any other LayeringTarget throws instead of returning a
            // default.
            if(s_dawTargetsToRegulars.ContainsKey(target))
                 return s_dawTargetsToRegulars[target];
            // Callers that may pass a non-DAW target should check IsDawTarget first.
            throw new System.InvalidOperationException("Bad DAW target " + target.ToString());
        }

        /// <summary>
        /// Determines if given input parameter is a valid DAW target. Convenience for HashSet.Contains().
        /// </summary>
        /// <param name="target">Possibly invalid LayeringTarget value</param>
        /// <returns>true if target is a valid DAW LayeringTarget; false otherwise.</returns>
        public static bool IsDawTarget(this LayeringTarget target) => s_dawTargets.Contains(target);

        /// <summary>
        /// TryGetValue wrapper for looking up mapped LayeringTarget Daw1..3 for (daw) channel offset given as an integer.
        /// </summary>
        /// <param name="regular">Input channel count offset value </param>
        /// <returns>The appropriate (valid.  nonnull) LayeringTarget, or null if given input is not one of {1, 2, 3}</returns>
        public static LayeringTarget? DawTargetFromRegular(this int regular) =>
            s_dawRegularsToDawTargets.TryGetValue(regular, out var target)
            ? (LayeringTarget?)target: null;
    }
}
