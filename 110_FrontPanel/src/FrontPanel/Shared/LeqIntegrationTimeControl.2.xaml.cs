/*
 * Provides a toggle button that opens its context menu to pick an integration setting or send a
 * reset, and a converter that turns that setting into display text. When the DataContext is a
 * PhaseScopeBasicFrontPanelVm, the menu's DataContext becomes its LeqIntegrationInput and its
 * LeqReset is kept for the reset item. A click flips Checked, and OnCheckedChanged then opens or
 * closes the menu to the button's right. Choosing an item or closing the menu clears Checked
 * again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

using FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using PRIRORA.Effects.ViewModels.Tools.PhaseScope;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.WpfCustomControls;
using PRIRORA.UIFramework;

namespace FrontPanel.Shared
{
    public partial class DeviceDesigner : PriroraButton, IComponentConnector, IStyleConnector
    {
        PhaseScopeBasicFrontPanelVm m_model;
        LedSwitchAssignerControlViewModel m_resetLeqModel;

        public DeviceDesigner()
        {
            this.InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Click += OnClick;
        }

        public static readonly DependencyProperty LeqIntegrationTimeStyleProperty =
            DependencyProperty.Register("LeqIntegrationTimeStyle", typeof(Style), typeof(DeviceDesigner));

        public Style LeqIntegrationTimeStyle
        {
            get { return (Style)GetValue(LeqIntegrationTimeStyleProperty); }
            set { SetValue(LeqIntegrationTimeStyleProperty, value); }
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ReplaceContext();
        }


        /// <summary>
        /// Does nothing when no ContextMenu is set, so the view model is read only once a menu
        /// exists.
        /// </summary>
        void ReplaceContext()
        {
            var contextMenu = ContextMenu;
            if (contextMenu != null)
            {
                m_model = DataContext as PhaseScopeBasicFrontPanelVm;

                if (m_model != null)
                {
                    contextMenu.DataContext = m_model.LeqIntegrationInput;
                    m_resetLeqModel = m_model.LeqReset;
                }
            }
        }


        /// <summary>
        /// Each click flips Checked, so a second click closes a menu that is already open.
        /// </summary>
        void OnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            Press();
        }

        void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            Release();
        }

        void Press()
        {
            Checked = !Checked;
        }

        void Release()
        {
            Checked = false;
        }

        /// <summary>
        /// An item whose DataContext is a PhaseScopeLeqIntegration sends its integer value.
        /// Otherwise only a header reading exactly RESET, with matching case, sends a press.
        /// Nothing is sent when no view model is held, but the button is released either way.
        /// </summary>
        void OnMenuItemSelected(MenuItem menuItem)
        {
            var contextInputTypeData = m_model != null ? m_model.LeqIntegrationInput : null;

            if (contextInputTypeData != null)
            {
                object data = menuItem.DataContext;
                if (data is PhaseScopeLeqIntegration)
                {
                    contextInputTypeData.RequestSetValue((int) data);
                }
                else if (menuItem.Header.ToString().Equals("RESET"))
                    m_resetLeqModel.SendPress();
            }
            Release();
        }

        protected override void OnCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnCheckedChanged(args);
            if (Checked)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                ContextMenu.IsOpen = true;
            }
            else
                ContextMenu.IsOpen = false;
        }

        /// <summary>
        /// Click passes OriginalSource and touch-up passes sender, and each is taken as the chosen
        /// MenuItem.
        /// </summary>
        void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            OnMenuItemSelected(e.OriginalSource as MenuItem);
        }

        void ContextMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            OnMenuItemSelected(sender as MenuItem);
        }
    }

    public sealed class DirectoryService : IValueConverter
    {
        /// <summary>
        /// Shared instance for bindings that refer to the converter statically; the public
        /// constructor still allows separate instances.
        /// </summary>
        static readonly DirectoryService s_instance = new DirectoryService();

        public static DirectoryService Instance
        {
            get { return s_instance; }
        }

        public DirectoryService()
        {
        }

        /// <summary>
        /// Values that are not defined members of PhaseScopeLeqIntegration yield UnsetValue, so the
        /// binding falls back instead of showing a number. Defined values show their
        /// FullDisplayName.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var type = typeof(PhaseScopeLeqIntegration);
            if (!Enum.IsDefined(type, value) )
            {
               return DependencyProperty.UnsetValue;
            }

            var id = (PhaseScopeLeqIntegration) Enum.ToObject( type, value);

            return id.FullDisplayName();
        }

        /// <summary>
        /// Conversion is one-way, so converting back always returns UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
