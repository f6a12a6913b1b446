/*
 * Code-behind for the small presets navigator view. It seeds the inherited selection state, opens
 * the on-screen keyboard for its save-as and new-folder name boxes, and turns a close button click
 * into a bubbling CloseClicked routed event that an enclosing element can handle.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.VirtualKeyboard;
using PRIRORA.WpfCustomControls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
	/// <summary>
	/// Interaction logic for PresetsNavigatorSmall.xaml
	/// </summary>
	public partial class PresetsNavigatorSmall : PresetsNavigatorBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public PresetsNavigatorSmall()
		{
			this.InitializeComponent();

			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				// Unlike the full view, the path here is built from the default AssignerRegularity
				// value and 0.
				SelectedPath = new RegularityRegularValueEventArgs(default(AssignerRegularity), 0);
				SelectedFXType = EffectsRackType.Gformula; // default to gformula.
			}
		}

		/// <summary>
		/// Identifies the CloseClicked routed event
		/// </summary>
		public static readonly RoutedEvent CloseClickedEvent = EventManager.RegisterRoutedEvent("CloseClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LayerBankColorBar));

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.OnCloseClicked();
		}

		/// <summary> 
		/// Occurs when the close button is clicked
		/// </summary> 
		public event RoutedEventHandler CloseClicked
		{
			// Subscribers are kept in the element's routed-handler store under CloseClickedEvent,
			// so this matches calling AddHandler directly.
			add { this.AddHandler(CloseClickedEvent, value); }
			remove { this.RemoveHandler(CloseClickedEvent, value); }
		}

		/// <summary> 
		/// A method that raises the CloseClicked event 
		/// </summary> 
		private void OnCloseClicked()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(PresetsNavigatorSmall.CloseClickedEvent);
			// Handlers up the tree see this navigator as the origin, because RaiseEvent bubbles
			// the event from here.
			newEventArgs.Source = this;
			RaiseEvent(newEventArgs);
		}

		private void SaveAsButton_Click(object sender, RoutedEventArgs e) => PRIRORA.VirtualKeyboard.KeyboardWindow.ShowKeyboard(m_saveAsName, positioningMode: KeyboardWindow.VirtualKeyboardPositioningMode.AboveBottom);

		private void NewFolderButton_Click(object sender, RoutedEventArgs e) => PRIRORA.VirtualKeyboard.KeyboardWindow.ShowKeyboard(m_newFolderName, positioningMode: KeyboardWindow.VirtualKeyboardPositioningMode.AboveBottom);
	}
}
