/*
 * Provides the button that starts a DSP 020 card firmware update on a background thread. Input
 * claims the shared flag SymbolEditor.lockCache and captures the owner's name, variant and
 * versions in an UpdateRequest. It then starts UpdateFirmware with that request. UpdateFirmware
 * validates the request, looks up the device groups and the programmer file, and finds a USB
 * Blaster cable that carries the devices. It programs through StreamContext.CopyBuilder, reports
 * each stage as a progress popup, and releases the flag on every path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.Severity;
using AudioEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    sealed partial class PluginCollection
    {
        /// <summary>
        /// A button function named from the prefix. It accepts any input and sends its output only
        /// to displays.
        /// </summary>
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            /// <summary>
            /// The owning collection, whose state is read only when a request starts.
            /// </summary>
            private readonly PluginCollection firmwareUpdater;

            public FirmwareUpdateFunction(string namePrefix, PluginCollection updater)
                : base(namePrefix + "Dsp020CardFirmwareUpdate", AssignerRegularity.FrequentExecutionAllowed, 0, 0,
                DisplayAs.Button, null,
                InputValidity.All, OutputValidity.ToDisplays, DisplayUnits.NoConversion, LedColourType.None, true)
            {
                firmwareUpdater = updater;
            }

            private PluginCollection FirmwareUpdater { get { return firmwareUpdater; } }

            /// <summary>
            /// Only one update may run at a time. The shared flag is set from 0 to 1 here and
            /// decremented when UpdateFirmware ends; a request made while it is 1 is
            /// dropped.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // The request is logged before the flag check, so dropped requests also appear in
                // the trace.
                Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested {0} {1} card firmware update.",
                    FirmwareUpdater.DspDisplayName, FirmwareUpdater.HardwareVariant.ToDescription());
                // The flag is kept in SymbolEditor.lockCache, not in this instance, so a second
                // request waits on the same flag whichever object receives it.
                if (Interlocked.CompareExchange(ref SymbolEditor.lockCache, 1, 0) != 0)
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                        "Ignoring request as another update is in progress.");
                    return;
                }

                // A background thread does not keep the process alive if the application shuts
                // down during an update.
                var updateThread = new Thread(UpdateFirmware)
                {
                    IsBackground = true,
                    Name = "Internal " + FirmwareUpdater.DspDisplayName + " 020 Card Firmware Update"
                };
                // The owner's values are copied at this moment, so a later DisconnectPackage or
                // SelectAddin does not change the update already running.
                updateThread.Start(new UpdateRequest
                {
                    DspDisplayName = FirmwareUpdater.DspDisplayName,
                    HardwareVariant = FirmwareUpdater.HardwareVariant,
                    CurrentVersion = FirmwareUpdater.CurrentVersion,
                    RequiredVersion = FirmwareUpdater.RequiredVersion
                });
                ThreadManager.Add(updateThread);
            }

            /// <summary>
            /// When show is false the popup is hidden, but the message is still sent as its final
            /// text.
            /// </summary>
            private void SendProgress(Boolean show, String message, int percentage)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(show, message, percentage));
            }

            /// <summary>
            /// Every return path here hides the progress popup (show is false) and releases the
            /// shared update flag taken in Input: an early return itself, else the finally block.
            /// </summary>
            private void UpdateFirmware(object state)
            {
                // The cast gives null for any state that is not an UpdateRequest.
                var request = state as UpdateRequest;
                // This early return happens before the try, so it releases the flag itself.
                if (request == null)
                {
                    this.SendProgress(false, "Firmware update failed", 0);
                    Interlocked.Decrement(ref SymbolEditor.lockCache);
                    return;
                }

                // This local hides the DspDisplayName property and adds the card suffix used in
                // every message below.
                var DspDisplayName = request.DspDisplayName + " 020 card";
                if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(request.HardwareVariant))
                {
                    this.SendProgress(false, "Firmware update of " + DspDisplayName + " failed - invalid hardware revision", 0);
                    Interlocked.Decrement(ref SymbolEditor.lockCache);
                    return;
                }

                // A zero version means it is unknown. DisconnectPackage leaves RequiredVersion at
                // zero when no version file is read, and SelectAddin zeroes both versions, so
                // requests made in those states stop here.
                if (request.CurrentVersion == 0 || request.RequiredVersion == 0)
                {
                    this.SendProgress(false, "Firmware update of " + DspDisplayName + " failed - invalid current or required version", 0);
                    Interlocked.Decrement(ref SymbolEditor.lockCache);
                    return;
                }

                List<string[]> deviceGroups;
                // FirmwareDevices and ProgrammerFiles both have entries for Non020, Emulated and
                // TotalRecall. Only other variants fail these lookups.
                if (!FirmwareDevices.TryGetValue(request.HardwareVariant, out deviceGroups))
                {
                    this.SendProgress(false, "Firmware update of " + DspDisplayName + " failed - unknown firmware devices", 0);
                    Interlocked.Decrement(ref SymbolEditor.lockCache);
                    return;
                }

                string programmerFile;
                if (!ProgrammerFiles.TryGetValue(request.HardwareVariant, out programmerFile))
                {
                    this.SendProgress(false, "Firmware update of " + DspDisplayName + " failed - unknown programmer file", 0);
                    Interlocked.Decrement(ref SymbolEditor.lockCache);
                    return;
                }

                try
                {
                    // Progress goes from 0 to half of this value before programming. It ends at
                    // the full value on success, or at 0 on any failure.
                    const int firmwareDataPercentage = 100;
                    this.SendProgress(true, "Starting firmware update of " + DspDisplayName, 0);
                    // FindCable either returns a cable name or throws CableException, which the
                    // first catch turns into "cable not found".
                    var cableName = FindCable(deviceGroups);
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Writing new " + DspDisplayName + " firmware: revision="
                        + request.HardwareVariant.ToString() + ", current version=" + request.CurrentVersion.ToString()
                        + ", required version=" + request.RequiredVersion.ToString());
                    this.SendProgress(true, "Updating " + DspDisplayName + " firmware", firmwareDataPercentage / 2);
                    // The path is the executable directory, then the firmware folder, then the
                    // variant's programmer file; for Emulated that file is
                    // "MADIMax_5CGXFC9E7F31C8N.cdf". A false return gives the "programming error"
                    // message.
                    if (StreamContext.CopyBuilder(cableName, Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, programmerFile)))
                    {
                        Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Update of " + DspDisplayName + " firmware finished.");
                        this.SendProgress(false, "Firmware update of " + DspDisplayName + " finished (power cycle required)", firmwareDataPercentage);
                    }
                    else
                    {
                        Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Update of " + DspDisplayName + " firmware failed.");
                        this.SendProgress(false, "Firmware update of " + DspDisplayName + " failed - programming error", 0);
                    }
                }
                catch (CableException e)
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Update of " + DspDisplayName + " firmware failed with: {0}", e.Message);
                    this.SendProgress(false, "Firmware update of " + DspDisplayName + " failed - cable not found", 0);
                }
                catch (Exception e)
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Update of " + DspDisplayName + " firmware failed with: {0}", e.Message);
                    this.SendProgress(false, "Firmware update of " + DspDisplayName + " failed", 0);
                }
                finally
                {
                    // Releases the flag for every outcome of the try. The validation returns above
                    // are outside the try and release it themselves.
                    Interlocked.Decrement(ref SymbolEditor.lockCache);
                }
            }

            /// <summary>
            /// Returns the first cable whose device list contains every name in at least one group.
            /// Cables are tried in dictionary order, and for each cable the groups are tried in
            /// list order. For example, a cable listing "EP4CGX50" and "5M1270Z/EPM1270" fails the
            /// first Non020 group but matches the second.
            /// </summary>
            private static string FindCable(List<string[]> deviceGroups)
            {
                Dictionary<string, List<string>> source;
                if (!StreamContext.AttachWindow(out source))
                {
                    throw new CableException("Could not read USB Blaster info.");
                }
                foreach (var cable in source)
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Looking on cable: " + cable.Key);
                    foreach (var group in deviceGroups)
                    {
                        Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Looking for devices:"
                            + group.Aggregate(String.Empty, (text, device) => text + " " + device));
                        // Contains compares whole strings, so a group entry is matched as literal
                        // text, not as a pattern. A name that appears twice in a group is counted
                        // twice and still has to be present.
                        if (group.Count(cable.Value.Contains) != group.Length)
                        {
                            continue;
                        }

                        Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Found cable: {0}", cable.Key);
                        return cable.Key;
                    }
                }
                throw new CableException("Could not find cable with the required devices.");
            }

            /// <summary>
            /// A snapshot of the owner's values, passed as the thread's start parameter.
            /// </summary>
            private class UpdateRequest
            {
                public string DspDisplayName { get; set; }
                public ConsoleHardwareConfiguration.DspSoundCardHardwareVariant HardwareVariant { get; set; }
                public uint CurrentVersion { get; set; }
                public uint RequiredVersion { get; set; }
            }
        }
    }
}
