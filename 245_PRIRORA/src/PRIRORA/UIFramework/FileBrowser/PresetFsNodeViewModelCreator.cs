/*
 * Builds metadata view models for effect presets. The full information and the summary are given
 * the same text: the slot type's display name for slot presets, a fixed label for rack presets,
 * and empty text otherwise. Any exception is written to the console, and the partly filled view
 * model is still returned.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class PresetFsNodeViewModelCreator : FsNodeViewModelCreator
    {
        public PresetFsNodeViewModelCreator() { }

        protected override FsNodeMetadataViewModel MakeMetaDataVm(DirItem dirItem)
        {
            var vm = new FsNodeMetadataViewModel();

            try
            {
                // Runs first, so the metadata is already attached if the information lookup
                // throws.
                vm.Update(dirItem.ItemMetaData);

                var info = "";

                if (dirItem.ItemMetaData is FxSlotPresetFileMetadata slotMetadata)
                    info = EffectsRackTypeNames.FullDisplayName(slotMetadata.SavedEffectsRackSlotType);

                // Checked after the slot case, so a rack preset's fixed label replaces any slot
                // name.
                if (dirItem.ItemMetaData is FxRackSlotPresetFileMetadata)
                    info = "FX Rack Preset";

                vm.SetFileInformation(info);
                vm.SetFileSummary(info);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"PresetFsNodeViewModelCreator exception during MakeMetaDataVm {ex}");
            }

            return vm;
        }
    }
}
