/*
 * A button that opens its context menu to its right while checked, and turns a chosen menu item
 * into a command on its view model. A click toggles Checked, OnCheckedChanged opens or closes the
 * menu to match, and closing the menu unchecks the button. An item whose data context is a
 * PhaseScopeLeqIntegration value is sent as an integer through LeqIntegrationInput. An item headed
 * RESET presses LeqReset instead. The view model is cached each time the data context changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Effects.Tools.PhaseScope;
using PRIRORA.WpfCustomControls;

namespace FrontPanel.Shared
{
    public partial class AssistantResolverRegistryTree : PriroraButton
    {
        private PhaseScopeBasicFrontPanelVm m_leqVm;

        public AssistantResolverRegistryTree()
        {
            this.InitializeComponent();
            this.DataContextChanged += OnDataContextChanged;
            this.Click += (s, e) => OnClick();
        }

        public static readonly DependencyProperty LeqIntegrationTimeStyleProperty =
            DependencyProperty.Register("LeqIntegrationTimeStyle", typeof(Style), typeof(AssistantResolverRegistryTree), new PropertyMetadata(null));

        public Style LeqIntegrationTimeStyle
        {
            get { return (Style)GetValue(LeqIntegrationTimeStyleProperty); }
            set { SetValue(LeqIntegrationTimeStyleProperty, value); }
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Any other data context leaves this null, and menu items then do nothing.
            m_leqVm = DataContext as PhaseScopeBasicFrontPanelVm;
        }

        private void OnClick()
        {
            ToggleChecked();
        }

        private void ContextMenu_OnClosed(object sender, System.Windows.RoutedEventArgs e)
        {
            Uncheck();
        }

        private void ToggleChecked()
        {
            Checked = !Checked;
        }

        private void Uncheck()
        {
            Checked = false;
        }

        private void HandleMenuItem(MenuItem pMenuItem)
        {
            if (m_leqVm != null)
            {
                EnumValueAssignerControlViewModel leqInput = m_leqVm.LeqIntegrationInput;
                if (leqInput != null)
                {
                    object selectedItem = pMenuItem.DataContext;
                    if (selectedItem is PhaseScopeLeqIntegration)
                    {
                        // The assigner receives the enum's integer value.
                        leqInput.RequestSetValue((int) selectedItem);
                    }
                    else if (pMenuItem.Header.ToString().Equals("RESET"))
                    {
                        m_leqVm.LeqReset.SendPress();
                    }
                }
                // Unchecking also closes the menu, through OnCheckedChanged.
                Uncheck();
            }
        }

        protected override void OnCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnCheckedChanged(args);

            if (this.Checked)
            {
                // The menu is anchored to this button again on every open.
                this.ContextMenu.PlacementTarget = this;
                this.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                this.ContextMenu.IsOpen = true;
            }
            else
            {
                this.ContextMenu.IsOpen = false;
            }
        }

        private void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Takes the item from the event's original source rather than from the sender.
            HandleMenuItem(e.OriginalSource as MenuItem);
        }

        private void ContextMenuItem_OnTouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Touch on menu items is acted on only when ProcessUtil allows it.
            if (!ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }
            HandleMenuItem(sender as MenuItem);
        }

    }
}
