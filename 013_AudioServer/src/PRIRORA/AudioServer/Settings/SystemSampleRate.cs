namespace PRIRORA.AudioServer.Settings
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using AssignerLib;

    using AudioEngineLib.Misc;

    using PRIRORA.CmdInterp;

    using GenericFunctionLib;

    using NetworkTypes;

    using ProjectLib;

    using Severity;

    using TempestUtils;

    using UtilsLib;

    /// <summary>Provides the system sample rate setting and handles its changes.</summary>
    public class SystemSampleRate : Singleton<SystemSampleRate>, ISystemSampleRateProvider
    {
        /// <summary>The severity trace source</summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(
            "SystemSampleRate",
            SourceLevels.Information);

        /// <summary>The function.</summary>
        private readonly global::AudioServer.ImageService function;

        /// <summary>The last handled sample rate.</summary>
        private SampleRate lastHandledSampleRate;

        /// <summary>Initializes a new instance of the <see cref="SystemSampleRate"/> class.</summary>
        public SystemSampleRate()
        {
            var cmd = new CmdLevel("SAmpleRAte", "The system's sample rate");
            Interp.Instance.AddCmd(cmd);

            var rates = GetRates();
            // The setting offers only 48 kHz and 96 kHz, and a console command level is attached.
            this.function = new global::AudioServer.ImageService("SampleRate", new[] { "Rate" }, EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(GetDefaultRate()), cmd, rates);
            var functionId = this.function.GenericAssignerFunction.Id;
            // Adds one switch function per rate, each sharing the setting's id and named as, for
            // example, SampleRate.Rate48000.
            foreach (var rate in rates)
            {
                // ReSharper disable once ObjectCreationAsStatement
                new EnumToSwitch<SampleRate>(
                    functionId.Name,
                    functionId.Regularity,
                    functionId.Regular,
                    functionId.Index,
                    functionId.Name + "." + rate,
                    SampleRateHelper.ToLegends(rate),
                    rate);
            }

            // Seeded with the initial value, so the first real change is compared against the
            // startup rate rather than a default.
            this.lastHandledSampleRate = this.function.CurrentEnumValue.EnumValue;
            // Subscribed after the seed is set, so a change can never be compared against an unset
            // last rate.
            this.function.lastId += this.HandleSampleRateChange;
        }

        /// <summary>Gets the default rate.</summary>
        /// <returns>The default rate.</returns>
        private static SampleRate GetDefaultRate()
        {
            return Options.Options.IsLiveFamily ? SampleRate.Rate96000 : SampleRate.Rate48000;
        }

        /// <summary>Gets the rates.</summary>
        /// <returns>The rates. </returns>
        private static SampleRate[] GetRates()
        {
            return new[] { SampleRate.Rate48000, SampleRate.Rate96000 };
        }

        /// <summary>Gets a flag indicating whether a sample rate change is handled without a restart.</summary>
        /// <param name="previousSampleRate">The old sample rate.</param>
        /// <param name="currentHandledRate">The new sample rate.</param>
        /// <returns>True if the processing is sample rate agnostic.</returns>
        private static bool GetShouldHandle(SampleRate previousSampleRate, SampleRate currentHandledRate)
        {
            // The rates passed in are ignored; the result depends only on the sample-rate-agnostic
            // processing option.
            return Options.Options.HasSampleRateAgnosticProcessingCapabilities;
        }

        /// <summary>Gets the current sample rate.</summary>
        public SampleRate CurrentSampleRate => this.function.CurrentEnumValue.EnumValue;

        /// <summary>Handles sample rate changes.</summary>
        private void HandleSampleRateChange()
        {
            var lastHandledSampleRateCopy = this.lastHandledSampleRate;
            var newRate = this.function.CurrentEnumValue.EnumValue;

            // Repeated notifications of the same rate return here without tracing, restarting or
            // raising the event.
            if (lastHandledSampleRateCopy == newRate)
            {
                return;
            }

            // Recorded before the restart, exit or show clear below, so a change raised again
            // during that work is ignored.
            this.lastHandledSampleRate = newRate;

            TraceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "System sample rate changed from {0} ({1}Hz) to {2} ({3}Hz)",
                lastHandledSampleRateCopy,
                SampleRateHelper.Rate(lastHandledSampleRateCopy),
                newRate,
                SampleRateHelper.Rate(newRate));

            var raisedEvent = false;
            var shouldHandle = GetShouldHandle(lastHandledSampleRateCopy, newRate);

            if (!shouldHandle)
            {
                //// "The system needs to do something (because we have neither Sample Rate Agnostic I/O or sample rate conversion") 
                if (ProcessUtil.ConnectToDsp)
                {
                    //// "... but it can only do it when the system is not running"

                    raisedEvent = true;

                    // Under the start sequencer a restart is requested; otherwise storage is
                    // prepared for shutdown and the process exits with code 0.
                    if (SystemStartSequencerClientLib.SystemStartSequencerClient.IsStartedUsingSss)
                    {
                        TraceSource.TraceEvent(
                            TraceEventType.Critical,
                            0,
                            "Asking SystemStartSequencer to restart AudioServer following a change of sample rate");

                        SystemStartSequencerClientLib.SystemStartSequencerClient.Instance.RequestRestart(
                            "TempestLive.LiveAudioServer",
                            "Sample rate changed");
                    }
                    else
                    {
                        // if not under the control os SSS, then shut down gracefully
                        TraceSource.TraceEvent(
                            TraceEventType.Critical,
                            0,
                            "Quitting AudioServer following a change of sample rate");

                        ConsoleStorageGenericStorage.PrepareForShutdown();
                        Environment.Exit(0);
                    }
                }
                else
                {
                    //// We're a server in AudioTool/UI, so we don't need to wait until the system restarts

                    TraceSource.TraceEvent(
                        TraceEventType.Critical,
                        0,
                        "Clearing the current showfile following a change of sample rate");

                    // Without a DSP connection the show is cleared instead of restarting, and the
                    // change event is still raised afterwards.
                    Project.Instance.Server.UserClearAll("Local Server Code");
                }
            }

            // The event is skipped only when a restart or exit was started, since the process is
            // about to end.
            if (!raisedEvent)
            {
                this.CurrentSampleRateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The current sample rate has changed.</summary>
        public event EventHandler CurrentSampleRateChanged;
    }
}
