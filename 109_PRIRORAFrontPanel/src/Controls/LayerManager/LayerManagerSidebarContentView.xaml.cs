/*
 * Acts as a trash-can drop target in the layer manager sidebar, exposing one DeleteCommand that
 * pairs a can-execute check with a delete handler. A drop is accepted only when its source
 * parameter is a LayersStructureViewModel or LayerBankCollectionViewModel whose SectionName is
 * Destination. On execute, the drop target parameter must be a LayersStructureViewModel and the
 * drag source a SelectionContentControl. A dragged bank item is then deleted by its Regular as a
 * layer or a bank, depending on the source collection type, while dragged path items are all
 * removed through one DeletePaths call.
 */
using PRIRORA.ViewModel.LayerManager;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PriroraDragDrop;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.LayerManager
{
	public partial  class LayerManagerSidebarContentView
	{
		/// <summary>
		/// The default is null, so the command exists only once the constructor assigns a fresh
		/// DropCommand to each instance.
		/// </summary>
		public static readonly DependencyProperty DeleteCommandProperty =
		DependencyProperty.Register("DeleteCommand", typeof(DropCommand), typeof(LayerManagerSidebarContentView), new PropertyMetadata(null));

		public LayerManagerSidebarContentView()
		{
			InitializeComponent();
			// The command is a dependency property value, so XAML bindings to DeleteCommand see
			// this instance as soon as it is set.
			DeleteCommand = new DropCommand(ExecuteDelete, CanExecuteDelete);
		}

		public DropCommand DeleteCommand
		{
			get { return (DropCommand)GetValue(DeleteCommandProperty); }
			set { SetValue(DeleteCommandProperty, value); }
		}

		private static bool CanExecuteDelete(object sender, DropCommandArgs commandArgs)
		{
			bool canDelete = false;

			// If trashcan drop is coming from layerlist-panel or bank-panel
			if ((commandArgs.SourceDropCommandParameter).GetType() == typeof(LayersStructureViewModel))
			{
				if (((LayersStructureViewModel)commandArgs.SourceDropCommandParameter).SectionName == LayerManagerUtils.SectionName.Destination)
					canDelete = true;
			}
			// If trashcan drop is coming from bank-panel
			else if ((commandArgs.SourceDropCommandParameter).GetType() == typeof(LayerBankCollectionViewModel))
				if (((LayerBankCollectionViewModel)commandArgs.SourceDropCommandParameter).SectionName == LayerManagerUtils.SectionName.Destination)
					canDelete = true;

			// Any other source type, or a section other than Destination, leaves this false.
			return canDelete;
		}

		private static void ExecuteDelete(object sender, DropCommandArgs commandArgs)
		{
			var targetLayerBankCollectionViewModel = commandArgs.TargetDropCommandParameter as LayersStructureViewModel;
			// A drop onto anything other than a LayersStructureViewModel is ignored without any
			// effect.
			if (targetLayerBankCollectionViewModel == null)
			{
				return;
			}

			var selectionContentControl = commandArgs.DragSource as SelectionContentControl;
			if (selectionContentControl == null)
			{
				return;
			}

			// This also compares exact types, so a derived bank view model matches neither branch
			// and nothing is deleted.
			var isBank = selectionContentControl.DataContext.GetType() == typeof(LayerBankBaseViewModel);
			if (isBank)
			{
				var sourceLayerBankBaseViewModel = (LayerBankBaseViewModel)selectionContentControl.DataContext;
				
				var layerBankSourceLayerCollect = commandArgs.SourceDropCommandParameter as LayerBankCollectionViewModel;
				
				if (layerBankSourceLayerCollect == null)
				{
					return;
				}

				// If the collection type is neither Layers nor Banks, the bank item is dropped
				// silently.
				if (layerBankSourceLayerCollect.CollectionType == LayerManagerUtils.CollectionType.Layers)
					targetLayerBankCollectionViewModel.DeleteLayer(((LayerBankBaseViewModel)sourceLayerBankBaseViewModel).Regular);
				else if (layerBankSourceLayerCollect.CollectionType == LayerManagerUtils.CollectionType.Banks)
					targetLayerBankCollectionViewModel.DeleteBank(((LayerBankBaseViewModel)sourceLayerBankBaseViewModel).Regular);

			}
			else if (selectionContentControl.DataContext.GetType() == typeof(PathViewModel))
			{
				// Elements whose DataContext is not a PathViewModel are filtered out by OfType, so
				// a mixed selection deletes only its paths.
				var selectedItems = PriroraDragDrop.GetElementsToDragList(selectionContentControl);
				targetLayerBankCollectionViewModel.DeletePaths(selectedItems.Select(element => element.DataContext).OfType<PathViewModel>()						
					.Select(pathViewModel => pathViewModel.PathRegular).ToList());
			}

		}				

	}

}
