using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Constants and code to define each `LayerOption` as "daw_based" or not.
    /// </summary>
    public static class LayerOptionEx
    {
        /// <summary>Hashset of all daw based layer options</summary>
        static readonly HashSet<LayerOption> s_dawBasedLayerOptions = new HashSet<LayerOption>
        {
            LayerOption.ProToolsHui, LayerOption.LogicProMcu, LayerOption.CubaseMcu,
            LayerOption.AbletonLiveMcu, LayerOption.StudioOneMcu, LayerOption.LunaMcu,
            LayerOption.PyramixMcu, LayerOption.MixbusMcu, LayerOption.ReaperMcu, 
            LayerOption.DigitalPerformer, LayerOption.Bitwig, LayerOption.Samplitude, 
            LayerOption.FLStudio
        };

        /// <summary>Array of valid layer options for param.`LayerType`</summary>
        public static readonly LayerOption[] AllValidOptions = new[]
        {
            LayerOption.None, LayerOption.ProToolsHui,
            LayerOption.LogicProMcu, LayerOption.CubaseMcu, LayerOption.AbletonLiveMcu,
            LayerOption.StudioOneMcu, LayerOption.LunaMcu, LayerOption.PyramixMcu, LayerOption.MixbusMcu,
            LayerOption.ReaperMcu,
            LayerOption.PluginMixer,
            LayerOption.MidiCc,
            LayerOption.DigitalPerformer, LayerOption.Bitwig, LayerOption.Samplitude, 
            LayerOption.FLStudio
        };

        /// <summary> Embedded dictionary map of LayerOption # to protocol (DawType) primary key  </summary>
        static readonly Dictionary<LayerOption, DawType> s_layerToProtocolMap = new Dictionary<LayerOption, DawType>
        {
            // none
            { LayerOption.None, DawType.None },
            { LayerOption.Unknown, DawType.None },

            {LayerOption.ProToolsHui,     DawType     .Hui},
            {LayerOption.LogicProMcu,     DawType     .McuLogicPro},
            {LayerOption.CubaseMcu,       DawType     .McuCubase},
            {LayerOption.AbletonLiveMcu,  DawType     .McuAbletonLive},
            {LayerOption.StudioOneMcu,    DawType     .McuStudioOne},
            {LayerOption.PluginMixer,     DawType     .None},
            {LayerOption.LunaMcu,         DawType     .McuLuna},
            {LayerOption.PyramixMcu,      DawType     .McuPyramix},
            {LayerOption.MixbusMcu,       DawType     .McuMixbus},
            {LayerOption.ReaperMcu,       DawType     .McuReaper},
            {LayerOption.DigitalPerformer, DawType     .McuDigitalPerformer},
            {LayerOption.Bitwig,          DawType     .McuBitwig},
            {LayerOption.MidiCc,          DawType     .None},
            {LayerOption.Samplitude,      DawType     .McuSamplitude},
            {LayerOption.FLStudio,        DawType     .McuFLStudio}
        };

        /// <summary>
        /// Gets the DawType value for the given LayerOption
        /// </summary>
        /// <returns>The DawType mapped to the given LayerOption</returns>
        /// <exception cref="System.InvalidOperationException">thrown if unknown input value</exception>
        public static DawType GetDawTypeForLayerOption(this LayerOption option)
        {
            // Unknown, PluginMixer and MidiCc map to DawType.None rather than throwing, so a None
            // result does not mean the option was None.
            if(s_layerToProtocolMap.TryGetValue(option, out var ret))
                return ret;
            // A LayerOption member absent from the table throws here, and therefore also from
            // IsHuiBased and IsMcuBased.
            throw new System.InvalidOperationException("Unknown layer option " + option.ToString());
        }

        /// <summary>
        /// List of LayerOptions for daw-based layers. Daw-based LayerOptions map one-to-one to DawType values.
        /// </summary>
        static readonly LayerOption[] s_allValidDawBasedLayerOptions =
            AllValidOptions.Where(curLayerOption => curLayerOption.IsDawBased()).ToArray();

        /// <summary>Convenience: Provides s_allValidDawBasedLayerOptions</summary>
        public static IReadOnlyList<LayerOption> AllValidDawBasedLayerOptions
        { get { return s_allValidDawBasedLayerOptions; } }

        /// <summary>Convenience: Provides a copy of s_allValidDawBasedLayerOptions, filtering out HUI</summary>
        public static IReadOnlyList<LayerOption> AllValidMcuDawBasedLayerOptions
        { get { return s_allValidDawBasedLayerOptions.Where(x => x != LayerOption.ProToolsHui).ToArray(); } }

        /// <summary>Convenience: Function to test if casted &lt;LayerOption&gt; is daw-based</summary>
        /// <returns>true if is daw-based; false otherwise</returns>
        public static bool IsDawBased(this LayerOption layerOption) => s_dawBasedLayerOptions.Contains(layerOption);

        /// <summary>Convenience: Function to determine if casted &lt;LayerOption&gt; is of HUI type</summary>
        public static bool IsHuiBased(this LayerOption type)
        {
            // Goes through the DawType table, so it throws for any LayerOption not listed there.
            return type.GetDawTypeForLayerOption().IsHuiProtocolBased();
        }

        /// <summary>Convenience: Function to determine if casted &lt;LayerOption&gt; is of MCU type</summary>
        public static bool IsMcuBased(this LayerOption type)
        {
            // Same path as IsHuiBased; MidiCc and PluginMixer map to None and so report false.
            return type.GetDawTypeForLayerOption().IsMcuProtocolBased();
        }
    }
}
