/*
 * Lets the user pick an event and its event module for a cue action: pressing an item sends the
 * unique ids of its event and module to the EventActionViewModel. The nested multi-value converter
 * returns a bool telling whether all bound EventAndEventModule values name the same event and
 * module.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using PRIRORA.FrontPanel.Data.Automation.CueDetails.IOActions;
using PRIRORA.ViewModel.Events;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails.IOActions;

/// <summary>
/// Interaction logic for EventActionView.xaml
/// </summary>
public partial class EventActionView : UserControl
{
    public EventActionView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Used to pass the current Event and Event module to the event view model
    /// </summary>
    private void EventItem_OnInputDown(object sender, InputEventArgs e)
    {
        // The pressed element's DataContext is the item's EventAndEventModule. Any other sender
        // gives null, and then nothing is sent.
        EventAndEventModule eventAndEventModule;
        if (sender is FrameworkElement)
        {
            eventAndEventModule = ((FrameworkElement) sender).DataContext as EventAndEventModule;
        }
        else
        {
            eventAndEventModule = null;
        }

        // An item without an event module is ignored, since it has no module id to send.
        if (DataContext is EventActionViewModel eventActionViewModel && eventAndEventModule?.EventModule != null)
        {
            eventActionViewModel.SetEventAndEventModuleUniqueId(eventAndEventModule.Event.UniqueId, eventAndEventModule.EventModule.UniqueId);
        }
    }
        
        
    /// <summary>
    /// Checks that an <see cref="EventAndEventModule"/> is the same event and module as another <see cref="EventAndEventModule"/>
    /// </summary>
    public class EventAndEventModuleEqualityConverter : IMultiValueConverter
    {
        public static EventAndEventModuleEqualityConverter Instance { get; } = new EventAndEventModuleEqualityConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // OfType skips nulls and other types, so a length mismatch means at least one value is
            // null or not an EventAndEventModule, and the result is false.
            EventAndEventModule[] eventAndEventModules = values.OfType<EventAndEventModule>().ToArray();
            if (values.Length == 0 ||
                values.Length != eventAndEventModules.Length ||
                eventAndEventModules.All(value => value == null))
            {
                // Even one is null, don't work on them
                return false;
            }

            int eventUid = eventAndEventModules[0].Event.UniqueId;
            int? eventModuleUid = eventAndEventModules[0].EventModule?.UniqueId;

            // Compares every value with the first. For example, event ids 5 and 5 with module ids
            // 3 and 3 give true. Two values with the same event and both modules null also match,
            // since null equals null for int?.
            return eventAndEventModules.All(value =>
                value.Event.UniqueId == eventUid &&
                value.EventModule?.UniqueId == eventModuleUid);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter works one way only; nothing is written back to the sources.
            return null;
        }
    }
}
