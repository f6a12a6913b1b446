/*
 * Tells an EventManagerViewModel data context whether routing is allowed, passing the view's
 * current visibility each time it changes.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Data.EventManagement;

namespace PRIRORA.FrontPanel.Controls.EventManagement
{
    public partial class EventManagerView : UserControl
    {
        public EventManagerView() => InitializeComponent();

        private void EventManagerView_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Other data context types are ignored.
            if (DataContext is EventManagerViewModel dataContext)
                dataContext.UpdateRoutingAllowed(IsVisible);
        }
    }
}
