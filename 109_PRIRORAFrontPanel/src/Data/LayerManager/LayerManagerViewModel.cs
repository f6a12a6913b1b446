/*
 * Sets up the layer manager: source and destination layer structures and a data-sync model as
 * children, plus four drag-drop groups for paths, banks, layers and a bin. The bin group is built
 * from the other three. Loading into an assigner scope passes straight on to the scoped children.
 */
using PRIRORA.WpfCustomControls.PriroraDragDrop;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.LayerManager;
using PRIRORA.UIFramework;

namespace PRIRORA.FrontPanel.Data.LayerManager
{
    public sealed class LayerManagerViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public LayerManagerViewModel()
        {
            AddChildren(
                SourceLayerBankStructure = new LayersStructureViewModel(LayerManagerUtils.SectionName.Source),
                DestinationLayerBankStructure = new LayersStructureViewModel(LayerManagerUtils.SectionName.Destination),
                LayerDataSync = new LayerDataSyncViewModel()
                );

            // Paths can only be moved, while the banks and layers groups keep the default mode.
            PathsDragDropGroup = new DragDropGroup()
            {
                Name = "Paths",
                Mode = DragDropGroupMode.MoveOnly,
            };

            BanksDragDropGroup = new DragDropGroup()
            {
                Name = "Banks",
            };

            LayersDragDropGroup = new DragDropGroup()
            {
                Name = "Layers",
            };

            // Must be built after the three groups it takes as arguments; building it earlier
            // would pass null groups.
            BinDragDropGroup = new DragDropGroup(PathsDragDropGroup, BanksDragDropGroup, LayersDragDropGroup)
            {
                Name = "Bin"
            };
        }

        /// <summary>
        /// The constructor registers only the first instance as a child, so a value assigned later
        /// is not added as a child here.
        /// </summary>
        public LayersStructureViewModel SourceLayerBankStructure
        {
            get;
            set;
        }

        public LayersStructureViewModel DestinationLayerBankStructure
        {
            get;
            set;
        }

        public LayerDataSyncViewModel LayerDataSync
        {
            get;
            private set;
        }

        #region Drag drop groups

        public DragDropGroup PathsDragDropGroup
        {
            get;
            private set;
        }

        public DragDropGroup BanksDragDropGroup
        {
            get;
            private set;
        }

        public DragDropGroup LayersDragDropGroup
        {
            get;
            private set;
        }

        public DragDropGroup BinDragDropGroup
        {
            get;
            private set;
        }


        #endregion


        /// <summary>
        /// Works on the children registered in the constructor; the drag-drop groups are not
        /// children and take no part in loading.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
        }
    }
}
