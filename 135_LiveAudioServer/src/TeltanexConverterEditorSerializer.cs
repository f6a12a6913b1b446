/*
 * Composes drivers for each listed device family by calling each family's static
 * DriverComposer.ComposeDriver in a fixed order, with information trace events before and after so
 * logs show start and finish.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace LiveAudioServer
{
    internal static class TeltanexConverterEditorSerializer
    {
        /// <summary>
        /// Trace source named LiveDriverComposer at Information level, which is high enough for the
        /// two progress events written below.
        /// </summary>
        private static SeverityTraceSource _programTraceSource = new SeverityTraceSource("LiveDriverComposer",
            SourceLevels.Information);

        /// <summary>
        /// If any composer throws, the later composers do not run and the finishing trace is not
        /// written.
        /// </summary>
        internal static void ReplaceBuilder()
        {
            _programTraceSource.TraceEvent(TraceEventType.Information, 0, "Started Composing Live Dante Device Drivers.");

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
            PRIRORA.SB_16_12.Driver.DriverComposer.ComposeDriver();
            PRIRORA.SB_32_24.Driver.DriverComposer.ComposeDriver();
            PRIRORA.VelneVio.Driver.DriverComposer.ComposeDriver();
            PRIRORA.TempestDante.GenericControl.DriverComposer.ComposeDriver();
            PRIRORA.TempestDante.IODevice.GenericControl.DriverComposer.ComposeDriver();
            PRIRORA.XLightBridge.Driver.DriverComposer.ComposeDriver();

            _programTraceSource.TraceEvent(TraceEventType.Information, 0,  "Finished Composing Live Dante Device Drivers.");

        }
    }
}
