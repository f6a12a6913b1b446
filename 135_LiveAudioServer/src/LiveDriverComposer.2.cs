/*
 * Composes the Live Dante device drivers by calling each driver library's static
 * DriverComposer.ComposeDriver in a fixed order, with information traces marking the start and the
 * finish. Each call names its namespace in full because every library has a class called
 * DriverComposer, so the using directives alone would make the name ambiguous. There is no error
 * handling, so an exception from one library stops the remaining calls and the finish trace is not
 * written.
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
using PRIRORA.VelneVio.Driver;
using PRIRORA.RenveliaWirelessStagebox.Driver;
using PRIRORA.TempestDante.GenericControl;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.XLightBridge.Driver;
using System.Diagnostics;
using PRIRORA.Severity;
namespace LiveAudioServer
{
    static class LiveDriverComposer
    {
        /// <summary>
        /// Traces at Information level and above, which covers both messages written in
        /// ComposeDrivers.
        /// </summary>
        private static SeverityTraceSource trace = new SeverityTraceSource("LiveDriverComposer", SourceLevels.Information);
        /// <summary>
        /// No flag records an earlier run, so every call repeats every ComposeDriver call below.
        /// </summary>
        internal static void ComposeDrivers()
        {
            LiveDriverComposer.trace.TraceEvent(TraceEventType.Information, 0, "Started Composing Live Dante Device Drivers.");
            // Calls run in the order written. A new driver library is added as another fully
            // qualified call in this list.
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
            // Reached only if every ComposeDriver call above returned without throwing.
            LiveDriverComposer.trace.TraceEvent(TraceEventType.Information, 0, "Finished Composing Live Dante Device Drivers.");
        }
    }
}
