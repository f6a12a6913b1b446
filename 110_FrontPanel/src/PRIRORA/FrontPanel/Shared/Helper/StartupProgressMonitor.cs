/*
 * Shows a progress splash while the system starts. The splash is removed when a showfile command
 * reaches the control surface or port config app, or when a product-dependent timeout expires. The
 * constructor picks the timeout and title from the product family; only if startup is below 100
 * percent does it show the dialog, follow progress events, watch showfile command feedback and
 * start the watchdog. A lock guards access to the dialog id, and CopyCondition hides the dialog at
 * most once, so only the first of feedback or timeout counts. On timeout the ConnectionTimedOut
 * event is raised and an error message is displayed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerClientLib;

using PRIRORA.NetworkTypes;

using static System.Diagnostics.TraceEventType;
using static PRIRORA.ModalDialogLib.NetworkDisplayScope;
using static PRIRORA.ModalDialogLib.RequestData;
using static Options.Options;
using static PRIRORA.ModalDialogLib.DialogType;
using static PRIRORA.AssignerLib.Assigner;
using static PRIRORA.NetworkTypes.AssignerFunctionLocation;
using static PRIRORA.NetworkTypes.ComponentType;
using static PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    public class StartupProgressMonitor
    {
        private static SeverityTraceSource TRACE = new SeverityTraceSource(nameof(StartupProgressMonitor),
            System.Diagnostics.SourceLevels.Error);

        private TimeSpan waitDuration;
        private string dialogTitle;
        
        private const string dialogContents = "Please wait while the system initialises";
        /// <summary>
        /// Set while the splash is shown and cleared when it is hidden; null means there is no
        /// dialog to update or hide.
        /// </summary>
        private Guid? dialogGUID;
        private readonly object syncObject = new object();

        private readonly ModalDialogManager dialogMgr;
        private AutoEventAssignerControl getShowfileFeedback;

        public event EventHandler ConnectionTimedOut;

        public StartupProgressMonitor(SystemStartSequencerClient sssC, ModalDialogManager mgr)
        {
            // Must run first: it sets the dialogTitle and waitDuration used below, and throws for
            // an unsupported product family.
            IncreaseProject();
            dialogMgr = mgr;

            // At 100 percent or more nothing is shown or subscribed, and the watchdog never
            // starts.
            if (sssC.TotalStartupProgressPercent < 100)
            {
                dialogGUID = dialogMgr.ShowDialog(
                    new RequestData(
                        DialogType.MessageSplash,
                        dialogTitle,
                        dialogContents,
                        ScopeAll,
                        AllAppComponents()));

                sssC.TotalStartProgressChanged += UpdateStub;

                // Feedback watching starts before the watchdog, and the watchdog unassigns the
                // feedback control when it finishes.
                DeployCommand();
                InsertEmulator();
            }
        }

        private void DeployCommand()
        {
            getShowfileFeedback = new AutoEventAssignerControl("StartupProgressShowfileFeedback",
                AssignerRegularity.LogicalConsole,
                0,
                0
            );
            getShowfileFeedback.DisplayChanged += ReplacePage;
            TheAssigner.AssignByName(getShowfileFeedback,
                "ShowfileCommandDetails",
                AssignerRegularity.Board,
                0,
                0,
                Trigger);
        }

        private void ReplacePage(object sender, ValueEventArgs e)
        {
            var commandDetailsValueEventArgs = e as CommandDetailsValueEventArgs;
            if (commandDetailsValueEventArgs != null)
            {
                TRACE.TraceEvent(Information, 0, "OnDisplayChanged called with command {0}",
                    commandDetailsValueEventArgs);
                // Any matching client ends the wait; feedback with no such client, or values that
                // are not command details, leave the dialog up.
                if (commandDetailsValueEventArgs.Clients.Any(CheckComponent))
                {
                    CopyCondition();
                }
            }
        }

        private void UpdateStub(object sender, SystemStartSequencerClient.TotalStartProgressEventArgs e)
        {
            lock (syncObject)
            {
                // Checking and updating under the same lock as CopyCondition means no update
                // reaches a dialog after it is hidden.
                if (dialogGUID.HasValue)
                {
                    // Converts a percentage to a fraction, so 45 becomes 0.45.
                    var percent = e.StartupPercent / 100f;
                    TRACE.TraceEvent(Information, 0, "TotalStartProgressChanged called with {0}", percent);

                    dialogMgr.UpdateDialog(dialogGUID.Value, percent, dialogContents);
                }
            }
        }

        /// <summary>
        /// Runs in the background once started by the constructor; after waitDuration it treats a
        /// still-visible dialog as a failed connection.
        /// </summary>
        private async void InsertEmulator()
        {
            await Task.Delay(waitDuration);

            // True only if the dialog was still up, meaning no matching feedback arrived in time.
            if (CopyCondition())
            {
                TRACE.TraceEvent(Error, 0,
                    $"WatchdogFunc removed the startup progress dialog after {waitDuration} minutes as no showfile commands were detected");

                // TotalMinutes keeps fractions, so the live family's 3.5 minute wait is reported as 3.5.
                var msg = $"Unable to connect to the Audio Server after waiting {waitDuration.TotalMinutes} minutes.";
                // The error is both raised as an event and shown on the displays for the
                // ThreeMinutes duration.
                var arg = new ErrorMsgEventArgs(msg, ThreeMinutes);
                ConnectionTimedOut?.Invoke(this, arg);
                getShowfileFeedback.AllDisplayMessage(arg);
            }

            // Runs in both outcomes, detaching the feedback control from its function.
            TheAssigner.Assign(getShowfileFeedback, TheAssigner.NoFunction);
            TRACE.TraceEvent(Information, 0, "WatchdogFunc exiting.");
        }

        /// <summary>
        /// Returns true only for the call that actually hides the dialog; later calls return false
        /// because dialogGUID has been cleared.
        /// </summary>
        private bool CopyCondition()
        {
            lock (syncObject)
            {
                if (dialogGUID.HasValue)
                {
                    dialogMgr.HideDialog(dialogGUID.Value);
                    dialogGUID = null;
                    return true;
                }
            }

            return false;
        }

        private void IncreaseProject()
        {
            // For example, a live-family product waits 3.5 minutes under the LIVE CONSOLE STARTING
            // title.
            if (IsBroadcastFamily)
            {
                waitDuration = TimeSpan.FromMinutes(5);
                dialogTitle = "SYSTEM T STARTING";
            }
            else if (IsLiveFamily)
            {
                waitDuration = TimeSpan.FromMinutes(3.5);
                dialogTitle = "LIVE CONSOLE STARTING";
            }
            else
            {
                throw new InvalidOperationException("Unsupported product option!");
            }
        }

        /// <summary>
        /// Matches clients by component type and is used with Any over a command's client list.
        /// </summary>
        private bool CheckComponent(ClientParticipantData client)
        {
            return client.AppComponentType.Equals(ConsoleControlSurface)
                   || client.AppComponentType.Equals(CCRPortConfigApp);
        }
    }
}
