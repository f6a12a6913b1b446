/*
 * Code-behind for the event manager panel; its constructor only loads the XAML.
 */
namespace PRIRORA.FrontPanel.Controls.EventManagement
{
    public partial class EventManagerPanel
    {
        public EventManagerPanel()
        {
            InitializeComponent();
        }
    }
}
