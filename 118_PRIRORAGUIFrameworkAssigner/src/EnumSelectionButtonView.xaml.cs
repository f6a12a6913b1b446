/*
 * Code-behind for a selection button. Two dependency properties set which side its popup opens on
 * and the title it shows. A menu-item override passes the chosen item's string parameter to an
 * enum-value view model as a request to set that value.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.GUIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Interaction logic for EnumSelectionButtonView.xaml
    /// </summary>
    public partial class EnumSelectionButtonView
    {
        public EnumSelectionButtonView()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PopupPlacementProperty =
            DependencyProperty.Register("PopupPlacement", typeof (PlacementMode), typeof (EnumSelectionButtonView),
                new PropertyMetadata(PlacementMode.Left));
        
        public static readonly DependencyProperty ButtonTitleProperty =
            DependencyProperty.Register("ButtonTitle", typeof (string), typeof (EnumSelectionButtonView),
                new PropertyMetadata(""));

        public PlacementMode PopupPlacement
        {
            get { return (PlacementMode)GetValue(PopupPlacementProperty); }
            set
            {

                // Placements other than Left and Right are ignored here, and the previous value
                // (Left by default) is kept.
                if (value == PlacementMode.Left || value == PlacementMode.Right)
                    SetValue(PopupPlacementProperty, value);
            }
        }

        public string ButtonTitle
        {
            get { return (string) GetValue(ButtonTitleProperty); }
            set { SetValue(ButtonTitleProperty, value); }
        }

        /// <summary>
        /// Does nothing if the DataContext is not an EnumValueNameAssignerControlViewModel; a
        /// CommandParameter that is not a string reaches RequestSetValue as null.
        /// </summary>
        protected override void SelectValueFromMenuItem(MenuItem menuItem)
        {
            (DataContext as EnumValueNameAssignerControlViewModel)?.RequestSetValue(menuItem.CommandParameter as string);
        }
    }
}
