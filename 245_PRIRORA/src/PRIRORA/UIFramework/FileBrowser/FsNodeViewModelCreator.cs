/*
 * Turns DirItems into node view models, either plain or checkable. Each node gets a metadata view
 * model from the virtual MakeMetaDataVm method. Derived creators override only that method to
 * choose the metadata type and text, and inherit the list and single-item builders.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class FsNodeViewModelCreator
    {
        public FsNodeViewModelCreator() { }

        public List<FileSystemNodeViewModel> MakeFsNodeVms(IEnumerable<DirItem> dirItems)
        {
            // Materialised with ToList, so the nodes are built once and the source is enumerated
            // once.
            return dirItems.Select(MakeFsNodeViewModel).ToList();
        }

        public List<CheckableFileSystemNodeViewModel> MakeSelectableFsNodeVms(IEnumerable<DirItem> dirItems)
        {
            return dirItems.Select(MakeSelectableFsNodeViewModel).ToList();
        }

        public FileSystemNodeViewModel MakeFsNodeViewModel(DirItem dirItem)
        {
            return new FileSystemNodeViewModel(dirItem, MakeMetaDataVm(dirItem));
        }

        public CheckableFileSystemNodeViewModel MakeSelectableFsNodeViewModel(DirItem dirItem)
        {
            return new CheckableFileSystemNodeViewModel(dirItem, MakeMetaDataVm(dirItem));
        }

        /// <summary>
        /// The base version wraps the raw metadata with no summary or information text.
        /// </summary>
        protected virtual FsNodeMetadataViewModel MakeMetaDataVm(DirItem dirItem) => new FsNodeMetadataViewModel(dirItem.ItemMetaData);
    }
}
