using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PRIRORA.BrariTor.Helper
{
    #region ControlOrientation enum
    /// <summary>
    /// sets the orientation of a control.
    /// </summary>
    [Localizability(LocalizationCategory.None, Readability = Readability.Unreadable)]
	public enum ControlOrientation
    {
        /// <summary>
        /// Orientation is horizontal
        /// </summary>
        Horizontal = 0,

        /// <summary>
        /// Orientation is vertical
        /// </summary>
        Vertical = 1,

        /// <summary>
        /// Orientation is horizontal
        /// scale to the right of the control
        /// </summary>
        HorizontalScale = 2,

        /// <summary>
        /// Orientation is vertical
        /// scale to the bottom of the control
        /// </summary>
        VerticalScale = 3,

        /// <summary>
        /// Orientation is (physically) diagonal
        /// and changing lower and higher values in
        /// linear order is done by changing the
        /// geometrical X coordinate
        /// </summary>
        Diagonal = 4,

        /// <summary>
        /// Orientation is horizontal
        /// and only one item is displayed for
        /// drag drop
        /// </summary>
        HorizontalDrag = 5,

        /// <summary>
        /// Orientation is vertical
        /// and only one item is displayed for
        /// drag drop
        /// </summary>
        VerticalDrag = 6,

        /// <summary>
        /// Control is not oriented at all
        /// </summary>
        None = 7
	}
	#endregion
}
