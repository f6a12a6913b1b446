#region using

using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.WpfCustomControls;

#endregion

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for SetUpPowerControl.xaml
    /// </summary>
    public partial class SetUpPowerControl
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SetUpPowerControl", SourceLevels.Information);

        public SetUpPowerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs only on the HoldReleased event. When the sequencer accepts the request, nothing
        /// more happens here. When it does not, power is cut directly.
        /// </summary>
        private void m_powerButton_HoldReleased(object sender, RoutedEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "User requested Shutdown via System Power Off button.");

            // try to shut down through system start sequencer first so that a clean shut down with save occurs
            if (!SystemStartSequencerClient.Instance.RequestExitAndShutdown())
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "SSS failed to shut us down so calling PowerOff directly!");
                // Reached only when RequestExitAndShutdown returns false. The console still powers
                // off, but without the sequencer's clean shutdown and save.
                TalbeVik.PowerManagement.PowerOff();
            }
        }
    }
}
