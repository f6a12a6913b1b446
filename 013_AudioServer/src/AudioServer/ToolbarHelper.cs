/*
 * Builds a processing block holding six PluginType knobs, one per slot from 0 to 5, each starting
 * at its own slot number and registered through StoreFunction. ReduceMenu returns the array
 * itself, so a caller can replace its elements.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace AudioServer
{
    internal class ToolbarHelper : ProcessingBlock
    {
        private const int PresetCount = 6;

        private readonly PluginType[] presets;

        public ToolbarHelper(int index, AutoSection autoSection, LedColourType ledColour = LedColourType.DarkGreen)
            : base(AssignerRegularity.Post_BTFM_AssignerRegularity, 0, autoSection, ledColour, true, false)
        {
            presets = new PluginType[PresetCount];
            for (int i = 0; i < PresetCount; i++)
            {
                // All six share one name built from index and differ only by slot and initial
                // value. For example, with index 2, slot 3 starts at 3.
                StoreFunction(presets[i] = new PluginType("LegSelectPreset" + index, Regularity, Regular, i, i), null);
            }
        }

        public PluginType[] ReduceMenu
        {
            get { return presets; }
        }
    }
}
