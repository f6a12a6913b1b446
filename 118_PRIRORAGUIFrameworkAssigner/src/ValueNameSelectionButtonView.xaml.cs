/*
 * Code-behind for a context-menu button that lets the user pick a value by name. When a menu item
 * is chosen, its CommandParameter is passed as a string to the DataContext if that implements
 * IValueNameDisplayAndSelection. PopupPlacement and ButtonTitle are dependency properties for the
 * markup, defaulting to Left and an empty title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner
{
    public partial class ValueNameSelectionButtonView : PriroraContextMenuButton
    {
        public static readonly DependencyProperty PopupPlacementProperty = DependencyProperty.Register(
            "PopupPlacement",
            typeof(PlacementMode),
            typeof(ValueNameSelectionButtonView),
            new PropertyMetadata(PlacementMode.Left)
        );

        public static readonly DependencyProperty ButtonTitleProperty = DependencyProperty.Register(
            "ButtonTitle",
            typeof(string),
            typeof(ValueNameSelectionButtonView),
            new PropertyMetadata("")
        );

        public PlacementMode PopupPlacement
        {
            get => (PlacementMode) GetValue(PopupPlacementProperty);
            set
            {
                // Values other than Left and Right are silently dropped; this check runs only
                // through the CLR setter, because XAML and bindings call SetValue directly.
                if (value == PlacementMode.Left || value == PlacementMode.Right)
                {
                    SetValue(PopupPlacementProperty, value);
                }
            }
        }

        public string ButtonTitle
        {
            get => (string) GetValue(ButtonTitleProperty);
            set => SetValue(ButtonTitleProperty, value);
        }

        public ValueNameSelectionButtonView()
        {
            InitializeComponent();
        }

        protected override void SelectValueFromMenuItem(MenuItem menuItem)
        {
            if (DataContext is IValueNameDisplayAndSelection selectableObjects)
            {
                // A non-string CommandParameter reaches RequestSetValue as null; if the
                // DataContext lacks the interface, the selection is ignored.
                selectableObjects.RequestSetValue(menuItem.CommandParameter as string);
            }
        }
    }
}
