/*
 * Code-behind for the MIDI action view; it only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails.IOActions
{
    public partial class MidiIoActionView
    {
        public MidiIoActionView()
        {
            InitializeComponent();
        }
    }
}
