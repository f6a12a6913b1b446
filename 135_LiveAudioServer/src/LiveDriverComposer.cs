/*
 * Composes the Live Dante device drivers by calling each driver library's static ComposeDriver one
 * after another, in a fixed sequence. The calls sit between two Information trace events. The work
 * happens only inside the called libraries, and this class keeps no state apart from its trace
 * source.
 */
using PRIRORA.A16_D16.Driver;
using PRIRORA.A32.Driver;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.D64.Driver;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.GenericDanteDevice;
using PRIRORA.GPIO32.Driver;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.PatchR.Driver;
using PRIRORA.BrineLinStageBox.Driver;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.Severity;
using PRIRORA.VelneVio.Driver;
using PRIRORA.RenveliaWirelessStagebox.Driver;
using PRIRORA.TempestDante.GenericControl;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.XLightBridge.Driver;
using System.Diagnostics;

namespace LiveAudioServer
{
    static class LiveDriverComposer
    {
        /// <summary>
        /// The Information level lets both the start and finish messages through.
        /// </summary>
        private static SeverityTraceSource traceSource = new SeverityTraceSource("LiveDriverComposer", SourceLevels.Information);

        internal static void ComposeDrivers()
        {
            // If any ComposeDriver throws, the finished message is never traced. A start message
            // without a matching finish in the log therefore marks a failure partway through.
            traceSource.TraceEvent(TraceEventType.Information, 0, "Started Composing Live Dante Device Drivers.");
            // Every imported namespace declares its own DriverComposer, so each call is fully
            // qualified to avoid ambiguity. Adding a driver means adding both a using directive
            // and a call here.
            PRIRORA.A16_D16.Driver.DriverComposer.ComposeDriver();
            PRIRORA.A32.Driver.DriverComposer.ComposeDriver();
            PRIRORA.BlacklightIIBridge.Driver.DriverComposer.ComposeDriver();
            PRIRORA.D64.Driver.DriverComposer.ComposeDriver();
            PRIRORA.ZenleLin.Driver.DriverComposer.ComposeDriver();
            PRIRORA.DanteStageBox.Driver.DriverComposer.ComposeDriver();
            PRIRORA.GenericDanteDevice.DriverComposer.ComposeDriver();
            PRIRORA.GPIO32.Driver.DriverComposer.ComposeDriver();
            PRIRORA.IODevice.GenericControl.DriverComposer.ComposeDriver();
            PRIRORA.SolraLor.GenericControl.DriverComposer.ComposeDriver();
            PRIRORA.LiveDanteExpansion.Driver.DriverComposer.ComposeDriver();
            PRIRORA.MadiBridge.Driver.DriverComposer.ComposeDriver();
            PRIRORA.MixedFormatStageBox.Driver.DriverComposer.ComposeDriver();
            PRIRORA.PatchR.Driver.DriverComposer.ComposeDriver();
            PRIRORA.BrineLinStageBox.Driver.DriverComposer.ComposeDriver();
            PRIRORA.SB_16_12.Driver.DriverComposer.ComposeDriver();
            PRIRORA.SB_32_24.Driver.DriverComposer.ComposeDriver();
            PRIRORA.VelneVio.Driver.DriverComposer.ComposeDriver();
            PRIRORA.RenveliaWirelessStagebox.Driver.DriverComposer.ComposeDriver();
            PRIRORA.TempestDante.GenericControl.DriverComposer.ComposeDriver();
            PRIRORA.TempestDante.IODevice.GenericControl.DriverComposer.ComposeDriver();
            PRIRORA.XLightBridge.Driver.DriverComposer.ComposeDriver();
            // This is reached only after all calls have returned normally.
            traceSource.TraceEvent(TraceEventType.Information, 0, "Finished Composing Live Dante Device Drivers.");
        }
    }
}
