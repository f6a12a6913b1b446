/*
 * A sidebar control that deletes layer-manager items dropped onto a layer structure. The
 * constructor builds DeleteCommand from two static handlers: SortVector, which performs the
 * deletion, and CleanAspect, which returns whether the dragged source qualifies. Both handlers
 * read only the drop arguments, so no instance state is involved.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.LayerManager;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PriroraDragDrop;

namespace PRIRORA.SetupMenu.Controls.Live
{
    /// <summary>
    /// Interaction logic for LayerManagerSidebarContentView.xaml
    /// </summary>
    public partial class LayerManagerSidebarContentView : UserControl
    {
        public LayerManagerSidebarContentView()
        {
            InitializeComponent();
            // DeleteCommand is assigned once here, after InitializeComponent.
            DeleteCommand = new DropCommand(SortVector, CleanAspect);
        }

        #region DependentProperties

        public DropCommand DeleteCommand
        {
            get { return (DropCommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register("DeleteCommand", typeof(DropCommand), typeof(LayerManagerSidebarContentView), new PropertyMetadata(null));

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when the source parameter's exact runtime type is
        /// LayersStructureViewModel or LayerBankCollectionViewModel and its SectionName is Layers.
        /// Subclasses fail the exact GetType comparison, and any other source type yields false.
        /// </summary>
        private static bool CleanAspect(object sender, DropCommandArgs e)
        {
            var result = false;
            if (e.SourceDropCommandParameter.GetType() == typeof(LayersStructureViewModel))
            {
                if (((LayersStructureViewModel)e.SourceDropCommandParameter).SectionName ==
                    LayerManagerUtils.SectionName.Layers)
                {
                    result = true;
                }
            }
            else if (e.SourceDropCommandParameter.GetType() == typeof(LayerBankCollectionViewModel))
            {
                if (((LayerBankCollectionViewModel)e.SourceDropCommandParameter).SectionName ==
                    LayerManagerUtils.SectionName.Layers)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes from the target layer structure according to what was dragged. It returns with
        /// no effect when the target is not a LayersStructureViewModel or the drag source is not a
        /// SelectionContentControl.
        /// </summary>
        private static void SortVector(object sender, DropCommandArgs e)
        {
            if (!(e.TargetDropCommandParameter is LayersStructureViewModel layerStructure))
            {
                return;
            }

            var sender1 = e.DragSource as SelectionContentControl;

            if (!(sender1 is SelectionContentControl))
            {
                return;
            }

            // This is an exact-type match, so view models derived from LayerBankBaseViewModel do
            // not take this branch.
            if (sender1.DataContext.GetType() == typeof(LayerBankBaseViewModel))
            {
                var paths = (LayerBankBaseViewModel)sender1.DataContext;
                
                if (!(e.SourceDropCommandParameter is LayerBankCollectionViewModel
                    layerBankCollectionsViewModel)) return;
                // The source collection's CollectionType decides whether the dragged item's
                // Regular value is deleted as a layer or as a bank. Any other collection type
                // deletes nothing.
                if (layerBankCollectionsViewModel.CollectionType == LayerManagerUtils.CollectionType.Layer)
                {
                    layerStructure.DeleteLayer(paths.Regular);    
                }
                else if (layerBankCollectionsViewModel.CollectionType == LayerManagerUtils.CollectionType.Bank)
                {
                    layerStructure.DeleteBank(paths.Regular);    
                }
            }
            else if (sender1.DataContext.GetType() == typeof(PathViewModel))
            {
                // Every element in the drag list is collected. Only those whose DataContext is a
                // PathViewModel contribute their PathRegular, and all of them go to a single
                // DeletePaths call.
                var elements = PriroraDragDrop.GetElementsToDragList(sender1);
                layerStructure.DeletePaths(elements.Select(x => x.DataContext).OfType<PathViewModel>().Select(x => x.PathRegular).ToList());
            }
        }
        
        #endregion
    }
}
