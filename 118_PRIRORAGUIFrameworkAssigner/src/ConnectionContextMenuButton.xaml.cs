using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PRIRORA.GUIFramework.Assigner
{
	/// <summary>
	/// Defines the <see cref="ConnectionContextMenuButton"/> view class.
	/// </summary>
	public partial class ConnectionContextMenuButton
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="ConnectionContextMenuButton"/> class.
		/// </summary>
		public ConnectionContextMenuButton( )
		{
			InitializeComponent( );
			// The callback is set after InitializeComponent so that the ContextMenu declared in
			// XAML already exists.
			ContextMenu.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlacePopup);
		}
		/// <summary>
		/// Places the context menu to the right of the button.
		/// </summary>
		/// <param name="popupSize">The size of the popup.</param>
		/// <param name="targetSize">The size of the placement target.</param>
		/// <param name="offset">The offset of the popup.</param>
		/// <returns>The placement of the popup.</returns>
		private CustomPopupPlacement[]  PlacePopup ( Size popupSize, Size targetSize, Point offset )
		{
			// Shifting by the button's Width places the menu's left edge at the button's right
			// edge; with a Width of 80 and an offset X of 0, the menu opens at X 80. If Width is
			// unset it is NaN, and the placement is then undefined.
			offset.X += Width;
			return new[] {new CustomPopupPlacement(offset, PopupPrimaryAxis.Horizontal)};
		}
	}
}
