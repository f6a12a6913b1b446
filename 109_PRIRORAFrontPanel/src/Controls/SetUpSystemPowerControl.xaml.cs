/*
 * Runs the setup page's system and power panel: a service menu unlocked by challenge and response,
 * restart buttons for three processes, an About window, hardware rebuild, data backup and power
 * off. A hold on the admin button shows four random digits and opens the on-screen keyboard. The
 * entered code must match four digits derived from an MD5 hash of the challenge. The service menu
 * closes on every visibility change and on a second admin press. View-model actions work only when
 * the DataContext is a SystemSetup.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.Severity;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.WpfCustomControls;
using PRIRORA.VirtualKeyboard;
using PRIRORA.TempestUtils;

namespace PRIRORA.FrontPanel.Controls
{
    public partial class SetUpSystemPowerControl : UserControl
    {
        private const int NUM_BYTES = 4;
        /// <summary>
        /// One instance is reused for every About click; its owner and DataContext are set on first
        /// use.
        /// </summary>
        private readonly PRIRORA.FrontPanel.Shared.Controls.AboutWindow m_aboutWindow = new PRIRORA.FrontPanel.Shared.Controls.AboutWindow();

        public SetUpSystemPowerControl()
        {
            this.InitializeComponent();
            // The fader calibration button shows only on a console or when embedded setup menus
            // are enabled.
            this.CalibrateFadersButton.Visibility = ProcessUtil.IsOnAConsole || ProcessUtil.ShowEmbeddedSetupMenus ? Visibility.Visible : Visibility.Collapsed;
        }

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("SetUpSystemPowerControl", SourceLevels.Information);

        private static readonly RNGCryptoServiceProvider s_random = new RNGCryptoServiceProvider();
 
        private static readonly MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

        public static bool ShowThePowerButton
        {
            get { return ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole; }
        }

        /// <summary>
        /// Returns the panel to its locked state and unchecks the admin button so that the next
        /// hold starts a new challenge. The update box shows only on a console, real or pretended.
        /// </summary>
        private void LeaveServiceMenu()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "User left service menu.");

            this.m_updateBox.Visibility = Visibility.Collapsed;
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                this.m_updateBox.Visibility = Visibility.Visible;

            this.m_serviceBox.Visibility = Visibility.Collapsed;
            this.m_textBox.Visibility = Visibility.Collapsed;
            this.m_adminAccessButton.Checked = false;
        }

        /// <summary>
        /// Runs on both showing and hiding, so the service menu never stays unlocked across a
        /// visibility change.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender,
    DependencyPropertyChangedEventArgs e)
        {
            LeaveServiceMenu();
        }

        private void m_adminAccessButton_PressReleased(object sender, RoutedEventArgs e)
        {
            // A short press can only close the service menu, never open it.
            if (m_adminAccessButton.Checked)
            {
                LeaveServiceMenu();
            }
        }

        /// <summary>
        /// A hold toggles the menu: if it is unlocked, it closes; otherwise it issues a new
        /// challenge.
        /// </summary>
        private void m_adminAccessButton_HoldReleased(object sender, RoutedEventArgs e)
        {
            if (m_adminAccessButton.Checked)
            {
                LeaveServiceMenu();
                return;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "User requested service menu.");

            var random = new byte[NUM_BYTES];
            s_random.GetBytes(random);
            for (int i = 0; i < NUM_BYTES; i++)
            {
                // Each byte from 0 to 255 becomes one digit, for example 237 % 10 = 7.
                random[i] = (byte)(random[i] % 10);
            }
            m_textBox.Visibility = Visibility.Visible;
            // Joins the digits as text, for example {7,3,0,5} gives "7305"; the text is always
            // four characters long.
            m_textBox.Text = random.Aggregate(string.Empty, (s, next) => s + next);

            KeyboardWindow.ShowKeyboard(m_servicePasswordTextBox);
        }

        private void ServicePasswordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an entry of exactly four characters is checked; any other length takes the
            // failure branch.
            bool success = m_servicePasswordTextBox.Text.Length == NUM_BYTES;
            if (success)
            {
                // The expected response is built from the challenge text on screen plus a fixed
                // suffix, ASCII-encoded and hashed.
                var hashed = md5.ComputeHash(Encoding.ASCII.GetBytes(m_textBox.Text + "SERVICE_SALT_PLACEHOLDER"));
                // Takes digest bytes 2, 6, 10 and 14 of the 16-byte hash, each reduced mod 10, as
                // the four expected digits.
                var numbered = new[] { (byte)(hashed[2] % 10), (byte)(hashed[6] % 10), (byte)(hashed[10] % 10), (byte)(hashed[14] % 10) };

                byte[] pwdBytes = new byte[NUM_BYTES];
                for (int i = 0; i < NUM_BYTES; i++)
                {
                    // Subtracts '0' from each character, so '5' gives 5; a non-digit gives a value
                    // outside 0–9 and cannot match.
                    pwdBytes[i] = (byte)(this.m_servicePasswordTextBox.Text[i] - '0');
                }
                success = pwdBytes.SequenceEqual(numbered);
            }
            if (success)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "User entered service menu.");

                m_updateBox.Visibility = Visibility.Collapsed;
                m_serviceBox.Visibility = Visibility.Collapsed;
                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                    m_serviceBox.Visibility = Visibility.Visible;
                // Marks the menu as unlocked, so the next admin press or hold closes it.
                m_adminAccessButton.Checked = true;

            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "User failed to enter service menu.");
            }
            // Hides the challenge after every text change.
            m_textBox.Visibility = Visibility.Collapsed;
        }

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
            if (m_aboutWindow.Owner == null)
            {
                m_aboutWindow.Owner = Application.Current.MainWindow;
            }

            if (m_aboutWindow.DataContext == null)
            {
                // If the DataContext is not a SystemSetup, the window opens without one and the
                // next click tries again.
                var viewModel = this.DataContext as SystemSetup;
                if (viewModel != null)
                {
                    m_aboutWindow.DataContext = viewModel.AboutWindowViewModel;
                }

            }
            m_aboutWindow.Show();
        }

        private void RhcButtonHoldReleased(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as SystemSetup;
            if (viewModel != null)
            {
                viewModel.HardwareConfig.RebuildHardwareConfiguration();
            }
        }

        private void BackupDataButton_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as SystemSetup;
            if (viewModel != null)
            {
                viewModel.BackupData();
            }
        }

        private void m_powerButton_HoldReleased(object sender, RoutedEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "User requested Shutdown via System Power Off button.");
            // The shutdown request goes to the start sequencer first; a direct PowerOff runs only
            // when that request returns false.
            bool trueSuccess = SystemStartSequencerClient.Instance.RequestExitAndShutdown();
            if (!trueSuccess)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "SSS failed to shut us down so calling PowerOff directly!");
                PowerManagement.PowerOff();
            }
        }
    }
}
