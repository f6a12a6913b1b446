/*
 * Code-behind for the full presets navigator view. After loading its markup, it seeds the
 * selection state inherited from PresetsNavigatorBase. Each of its three button handlers opens the
 * on-screen keyboard for one name text box (new source folder, rename, new destination folder)
 * using the AboveBottom positioning mode.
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
	/// Interaction logic for PresetsNavigatorFull.xaml
	/// </summary>
	public partial class PresetsNavigatorFull : PresetsNavigatorBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public PresetsNavigatorFull()
		{
			this.InitializeComponent();

			// Runtime defaults are set only outside design mode, so the designer can render the
			// view without building a selection path.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				SelectedPath = new RegularityRegularValueEventArgs();
				SelectedFXType = EffectsRackType.Gformula; // default to gformula.
			}
		}

		private void NewSourceFolderButton_Click(object sender, System.Windows.RoutedEventArgs e) => PRIRORA.VirtualKeyboard.KeyboardWindow.ShowKeyboard(m_newSourceFolderName, positioningMode: KeyboardWindow.VirtualKeyboardPositioningMode.AboveBottom);

		private void RenameButton_Click(object sender, System.Windows.RoutedEventArgs e) => PRIRORA.VirtualKeyboard.KeyboardWindow.ShowKeyboard(m_renameTextBox, positioningMode: KeyboardWindow.VirtualKeyboardPositioningMode.AboveBottom);

		private void NewDestFolderButton_Click(object sender, System.Windows.RoutedEventArgs e) => PRIRORA.VirtualKeyboard.KeyboardWindow.ShowKeyboard(m_newDestFolderName, positioningMode: KeyboardWindow.VirtualKeyboardPositioningMode.AboveBottom);
	}
}
