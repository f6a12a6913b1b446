/*
 * Base WPF control that exposes an EventManagerViewModel as a bindable dependency property, so
 * derived settings views can receive the event manager through XAML binding or styles.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Data.EventManagement;

namespace PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings
{
    public class EventModuleSettingsView : UserControl
    {
        /// <summary>
        /// The default value is null, so the property stays null until it is bound or set.
        /// </summary>
        public static readonly DependencyProperty EventManagerProperty =
            DependencyProperty.Register(
                nameof(EventManager),
                typeof(EventManagerViewModel),
                typeof(EventModuleSettingsView),
                new PropertyMetadata(null)
            );

        public EventManagerViewModel EventManager
        {
            get { return (EventManagerViewModel)GetValue(EventManagerProperty); }
            set { SetValue(EventManagerProperty, value); }
        }
    }
}
