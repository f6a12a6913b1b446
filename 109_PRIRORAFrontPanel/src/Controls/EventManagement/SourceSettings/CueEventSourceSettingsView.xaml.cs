/*
 * Holds the cue event-source settings view; this code only loads the XAML through
 * InitializeComponent and adds no handlers or state, so its layout and bindings live in the
 * markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.SourceSettings
{
    //========================================================================================================================
    public partial class CueEventSourceSettingsView : UserControl
    //========================================================================================================================
    {
        //--------------------------------------------------------------------------------------------------------------------
        public CueEventSourceSettingsView()
        //--------------------------------------------------------------------------------------------------------------------
        {
            InitializeComponent();
        }
    }
}
