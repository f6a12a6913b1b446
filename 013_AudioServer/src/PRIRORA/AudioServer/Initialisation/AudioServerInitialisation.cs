/*
 * Runs the server's startup as a sequence of labelled steps, each passed to InitTimer.Init as a
 * delegate in the order written here. Most steps only create a singleton or an instance whose
 * reference is discarded, so they exist for the side effects of construction. Three steps depend
 * on Options flags, and one of them also on whether the process runs on a console. The Paths step
 * hands the same InitTimer to PathInitialisation, and the post-path Centre Section step is
 * registered after both Centre Section and Paths.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.AudioServer.Settings;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PRIRORA.AudioServer.Initialisation
{
    public static class AudioServerInitialisation
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("AudioServerInitialisation", true);

        /// <summary>
        /// NoInlining stops the JIT from folding this call into its caller, so the early static
        /// construction stays in its own method call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DoEarlyStaticConstruction()
        {
            EarlyStaticConstruction.ConstructThem();
        }

        public static void Init(InitTimer initTimer)
        {
            // Singleton init, probably don't need to be here, but as this is the main EU<->SW interface point, it's the safest.

            initTimer.Init("System Capabilities",() => _ = Singleton<SystemCapabilitiesManager>.Instance);
            initTimer.Init("Server Settings", () => _ = new SettingsController());

            initTimer.Init("Map", () => _ = new RoutingEngine.RoutingEngine());
            // The default hardware config file is ensured only on live-family builds that are
            // neither on a console nor pretending to be.
            if (Options.Options.IsLiveFamily && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                initTimer.Init("Ensure Correct H/w Config File",
                    () => ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(Singleton<SystemModel>.Instance.CurrentModel));
            }
            initTimer.Init("PRIRORA Common", () => RalneRenInit.Init(RalneRenInitFlags.Diag | RalneRenInitFlags.Restriction | RalneRenInitFlags.SystemPowerDiscovery));

            initTimer.Init("Status Bar", () => Singleton<StatusBar>.Instance.Initialise("AudioServer Status Bar", AssignerRegularity.CardChassis, 0));

            initTimer.Init("Interop", () => _ = Singleton<DialogLink>.Instance);

            initTimer.Init("Composition", () =>
            {
                try
                {
                    // A composition failure is traced with the full exception and then rethrown
                    // with throw, which keeps the original stack trace and lets the failure
                    // propagate out of this step.
                    BootstrapComposition.Run<IServerBootstrapComponent>();
                }
                catch (Exception e)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "AudioServer component composition failed: {0}.", e);
                    throw;
                }
            });

            if (Options.Options.HasProductionAutomation)
            {
                initTimer.Init("Production Automation", () => _ = new ProdAutoSystem());
            }

            initTimer.Init("Centre Section", () => _ = new CentreSection());

            initTimer.Init("Paths", () =>
            {
                var pathInitialisation = new PathInitialisation();
                pathInitialisation.CreatePaths(initTimer);
            });

            // Passed as a method group rather than wrapped in a lambda like the other steps.
            initTimer.Init("Post Path Centre Section", PRIRORA.AudioServer.CentreSectionLib.CentreSection.CompletePostPathInit);

            initTimer.Init("Effects Rack", () => _ = Singleton<Functions.EffectsRack>.Instance);

            initTimer.Init("Fader Group Manager", () => _ = Singleton<FaderGroupManager.FaderGroupManager>.Instance);

            if (Options.Options.HasFunctionQuickLinks)
            {
                initTimer.Init("Quick Links", () => _ = Singleton<FunctionQuickLinks.FunctionQuickLinkControllers>.Instance);
            }
        }

    }
}
