/*
 * Runs the system setup panel: it shows or hides console-only controls, guards a service menu with
 * a four-digit challenge and response, and passes button presses on to process refreshes, the
 * About window and the SystemSetup data context. Holding the service button shows a random
 * challenge and opens the on-screen keyboard. Each edit of the password box works out the expected
 * response from that challenge, and on a match it swaps the update box for the service box. The
 * service button's Checked state serves as the flag for being inside the service menu, and
 * LeaveServiceMenu clears it along with the boxes.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.Controls;
using PRIRORA.Severity;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.UtilsLib;
using PRIRORA.VirtualKeyboard;
using PRIRORA.WpfCustomControls;
#endregion Using Directives


namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for SetUpSystemControl.xaml
    /// </summary>
    public partial class SetUpSystemControl : UserControl
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SetUpSystemControl", SourceLevels.Information);
        /// <summary>
        /// Length of both the challenge and the typed response, one decimal digit per byte.
        /// </summary>
        private const int NUM_BYTES = 4;
        /// <summary>
        /// One About window per control, created with it and reused by every About click.
        /// </summary>
        private readonly AboutWindow m_aboutWindow = new AboutWindow();
        /// <summary>
        /// Shared by all instances; supplies the random challenge digits.
        /// </summary>
        private static readonly RNGCryptoServiceProvider s_random = new RNGCryptoServiceProvider();
        /// <summary>
        /// Shared by all instances; hashes the challenge when a response is checked.
        /// </summary>
        private static readonly MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

        public SetUpSystemControl()
        {
            this.InitializeComponent();
            // Fader calibration is offered only on a console or when the embedded setup menus flag
            // is exactly true.
            this.CalibrateFadersButton.Visibility = (ProcessUtil.IsOnAConsole || ProcessUtil.ShowEmbeddedSetupMenus == true ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Returns the panel to its normal state. The update box comes back only on a real or
        /// pretended console, the service box and challenge text are hidden, and the service button
        /// is unchecked so the next hold starts a new challenge.
        /// </summary>
        private void LeaveServiceMenu()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, 
                               "User left service menu.");
            this.m_updateBox.Visibility = (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? Visibility.Visible : Visibility.Collapsed);
            this.m_serviceBox.Visibility = Visibility.Collapsed;
            this.m_textBox.Visibility = Visibility.Collapsed;
            this.m_serviceButton.Checked = false;
        }

        /// <summary>
        /// Fires on both showing and hiding, so the service menu is closed whenever the panel's
        /// visibility changes.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LeaveServiceMenu();
        }

        /// <summary>
        /// A short press only acts inside the service menu, where it exits; outside the menu it
        /// does nothing.
        /// </summary>
        private void m_serviceButton_PressReleased(object sender, RoutedEventArgs e)
        {
            //user pressed the (pressed state of the hold) service button a second time without completing a hold.
            if (this.m_serviceButton.Checked == true)
            {
                LeaveServiceMenu();
            }
        }

        /// <summary>
        /// A hold toggles: inside the service menu it exits, otherwise it starts a new challenge.
        /// </summary>
        private void m_serviceButton_HoldReleased(object sender, RoutedEventArgs e)
        {
            //user held the service button a second time
            if (this.m_serviceButton.Checked == true)
            {
                LeaveServiceMenu();
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "User requested service menu.");

                byte[] randomBytes = new byte[NUM_BYTES];
                s_random.GetBytes(randomBytes);

                for (int i = 0; i < NUM_BYTES; ++i)
                {
                    // Reduces each random byte to a digit from 0 to 9, e.g. 0x3A (58) becomes 8.
                    randomBytes[i] = (byte)(randomBytes[i] % 10);
                }
                this.m_textBox.Visibility = Visibility.Visible;
                // Joining the byte values gives a four-character challenge, e.g. bytes 5, 0, 2, 1
                // produce "5021".
                this.m_textBox.Text = randomBytes.Aggregate(string.Empty, (s, next) => s + next);

                KeyboardWindow.ShowKeyboard(this.m_servicePasswordTextBox);
            }
        }

        private void ServicePasswordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every edit; any length other than four fails without hashing, so partial
            // input is logged as a failed attempt.
            bool areEqual = (this.m_servicePasswordTextBox.Text.Length == NUM_BYTES);
            if (areEqual)
            {

                // The expected response comes from the displayed challenge: the MD5 hash of its
                // ASCII text with a fixed suffix appended.
                byte[] theirHashBytes = md5.ComputeHash(Encoding.ASCII.GetBytes(this.m_textBox.Text + "<SERVICE_SALT>"));
                // Hash bytes 2, 6, 10 and 14 taken modulo 10 give the four expected digits, e.g.
                // 0xC9 (201) gives 1.
                byte[] ourHashBytes = new byte[NUM_BYTES] {(byte)(theirHashBytes[2] % 10),
                                                           (byte)(theirHashBytes[6] % 10),
                                                           (byte)(theirHashBytes[10] % 10),
                                                           (byte)(theirHashBytes[14] % 10)};
                byte[] passwordBytes = new byte[NUM_BYTES];

                for (int i = 0; i < NUM_BYTES; ++i)
                {
                    // Subtracting '0' turns each typed digit into its value, e.g. '7' becomes 7,
                    // for an in-order comparison.
                    passwordBytes[i] = (byte)(this.m_servicePasswordTextBox.Text[i] - '0'); //-48
                }
                areEqual = ourHashBytes.SequenceEqual(passwordBytes);
            }

            if (areEqual)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "User entered service menu.");

                //update controls flip back and forth
                this.m_updateBox.Visibility = Visibility.Collapsed;
                // The service box appears only on a real or pretended console; elsewhere both
                // boxes stay hidden.
                this.m_serviceBox.Visibility = (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? Visibility.Visible : Visibility.Collapsed);

                // Marks the menu as entered, which the press and hold handlers check when deciding
                // to exit.
                this.m_serviceButton.Checked = true;
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "User failed to enter service menu.");
            }

            // The challenge is hidden after every edit, whether or not the response matched.
            this.m_textBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each refresh button acts on a hold release and passes a pair of names to ProcessKiller.
        /// </summary>
        private void m_refreshTilesButton_HoldReleased(object sender, RoutedEventArgs e)
        {
            ProcessKiller.KillProcess("CLive.ControlSurface", "ControlSurface");
        }

        private void m_refreshFrontPanelButton_HoldReleased(object sender, RoutedEventArgs e)
        {
            ProcessKiller.KillProcess("CLive.FrontPanel", "FrontPanel");
        }

        private void m_refreshSmallScreenButton_HoldReleased(object sender, RoutedEventArgs e)
        {
            ProcessKiller.KillProcess("CLive.SmallScreen", "SmallScreen");
        }

        private void AboutButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The owner is set on the first click only; later clicks leave it unchanged and just
            // show the same window again.
            if (this.m_aboutWindow.Owner == null)
            {
                this.m_aboutWindow.Owner = Application.Current.MainWindow;
            }
            this.m_aboutWindow.Show();
        }

        private void RhcButtonHoldReleased(object sender, RoutedEventArgs e)
        {
            // Does nothing when the data context is not a SystemSetup, including when it is null.
            SystemSetup system = this.DataContext as SystemSetup;
            if (null != system)
            {
                system.HardwareConfig.RebuildHardwareConfiguration();
            }
        }

        private void BackupDataButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Same guard as the rebuild handler: a missing or other data context skips the backup.
            SystemSetup system = this.DataContext as SystemSetup;
            if (null != system)
            {
                system.BackupData();
            }
        }
    }
}
