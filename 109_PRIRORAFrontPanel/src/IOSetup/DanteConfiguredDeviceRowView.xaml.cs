/*
 * Code-behind for a device row that can signal a request to edit. Two bool dependency properties
 * carry its editing state, and both default to false. When the edit button is clicked while
 * IsEditEnabled is true, the row raises its EditClick event and marks the click as handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for DanteConfiguredDeviceRowView.xaml
    /// </summary>
    public partial class DanteConfiguredDeviceRowView : UserControl
    {
        public DanteConfiguredDeviceRowView()
        {
            InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// IsEditing is stored and exposed for binding only; no code in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register
        (
            "IsEditing",
            typeof (bool),
            typeof (DanteConfiguredDeviceRowView),
            new PropertyMetadata(default(bool))
        );

        public static readonly DependencyProperty IsEditEnabledProperty = DependencyProperty.Register
        (
            "IsEditEnabled",
            typeof (bool),
            typeof (DanteConfiguredDeviceRowView),
            new PropertyMetadata(default(bool))
        );

        #endregion

        #region Framework Properties

        public bool IsEditing
        {
            get { return (bool) GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        public bool IsEditEnabled
        {
            get { return (bool) GetValue(IsEditEnabledProperty); }
            set { SetValue(IsEditEnabledProperty, value); }
        }

        #endregion

        #region Events

        public event EventHandler EditClick;

        private void OnEditClick()
        {
            // Copying the delegate to a local before the null check stops a handler that
            // unsubscribes between the check and the call from causing a null invocation.
            EventHandler handler = EditClick;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        private void EditButton_OnClick(object sender, RoutedEventArgs e)
        {
            // When editing is disabled the click stays unhandled, so the routed event keeps
            // bubbling to parent elements.
            if (IsEditEnabled)
            {
                OnEditClick();
                e.Handled = true;
            }
        }
    }
}
