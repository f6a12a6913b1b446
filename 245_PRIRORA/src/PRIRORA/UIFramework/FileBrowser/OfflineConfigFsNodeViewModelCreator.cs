/*
 * Creator that gives offline configuration files their own metadata view model and falls back to
 * the base behaviour for every other item.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FileAssignerArgs.Display.Metadata;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class OfflineConfigFsNodeViewModelCreator : FsNodeViewModelCreator
    {
        public OfflineConfigFsNodeViewModelCreator() { }

        protected override FsNodeMetadataViewModel MakeMetaDataVm(DirItem dirItem)
        {
            // The pattern match both tests the metadata type and binds the cast value in one step.
            if (dirItem.ItemMetaData is OfflineConfigFileMetadata olcMetadata)
                return new OfflineConfigFsNodeMetadataViewModel(olcMetadata);

            return base.MakeMetaDataVm(dirItem);
        }
    }
}
