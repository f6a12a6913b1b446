/*
 * Defines three selection states, numbered 0 to 2, that base helper elements can be put in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PRIRORA.BrariTor.HelperUserControls
{
    #region enum BaseElementStates
	public enum BaseElementStates
    {
        Selected = 0,
        HalfSelected = 1,
        Unselected = 2
    }
    #endregion
}
