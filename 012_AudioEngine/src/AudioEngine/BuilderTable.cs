/*
 * Two device-side handlers live here. BuilderTable registers a handler with the DspConnections
 * given to its constructor; each message it receives is parsed into a MAC address, logged and
 * raised again as ConnectedDeviceChanged, always for module port index 0. TemplateCollection is a
 * dashboard switch that requests a firmware toggle for the next boot by creating or deleting a
 * request file. On construction it carries out a pending toggle by rotating the local hex and
 * version files through .tmp and .alt names. Its LED shows whether the request file is set.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal class BuilderTable : IAnnouncesConnectedDeviceChanged
    {
        public event EventHandler<ConnectedDeviceEventArgs> ConnectedDeviceChanged;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveDanteExpansionMacAddressPushHandler", SourceLevels.Information);
        /// <summary>
        /// Every ConnectedDeviceChanged event carries this index, so listeners see a single port
        /// whatever the message contains.
        /// </summary>
        private const int ModulePortIndex = 0;

        public BuilderTable(DspConnections connections)
        {
            // Registration happens once, in the constructor, and this class never unregisters.
            connections.ResolveStub(89, OnDetectedMacAddress);
        }

        private void AnnounceConnectedDevice(PhysicalAddress macAddress)
        {
            ConnectedDeviceChanged?.Invoke(this, new ConnectedDeviceEventArgs(ModulePortIndex, macAddress));
        }

        private void OnDetectedMacAddress(BookmarkSet message)
        {
            // The address is read from the message by the extension method, and the log line and
            // the event then use the same PhysicalAddress object.
            var macAddress = PhysicalAddressExtensions.RebuildServer(message);
            trace.TraceEvent(TraceEventType.Information, 0, "Received MAC Address: " + macAddress.PublishLine() + " for Brooklyn module.");
            AnnounceConnectedDevice(macAddress);
        }
    }

    internal sealed class TemplateCollection : AssignerFunction
    {
        private const string ToggleRequestFileName = @"\Firmware023\Toggle023CardInternalFirmware.txt";
        private enum ToggleStep
        {
            NotStarted,
            DeleteStaleTemporaryFiles,
            MoveCurrentHexToTemporary,
            MoveCurrentVersionToTemporary,
            MoveAlternateHexToCurrent,
            MoveAlternateVersionToCurrent,
            MoveTemporaryHexToAlternate,
            MoveTemporaryVersionToAlternate,
            DeleteTemporaryFiles,
            DeleteToggleRequest
        }

        public TemplateCollection()
            : base("ToggleInternal023CardFirmware", AssignerRegularity._1,
                0, 0, DisplayAs.GreenSwitchForDashboard, null, InputValidity.AlwaysAccept, OutputValidity.SendOnly, DisplayUnits.Unmatched,
                LedColourType.Off888, true)
        {
            // The order matters: the toggle runs first, and only then is the request flag read
            // from disk. After a successful toggle the request file has been deleted, so the flag
            // starts false. If the toggle failed at any step the file remains, so the flag starts
            // true, the LED stays on and the toggle is tried again on the next construction.
            ToggleFirmwareFilesIfRequested();
            toggleRequested = System.IO.File.Exists(ToggleRequestFilePath);
            UpdateDisplays();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ToggleInternal023CardFirmwareFunction", SourceLevels.Information);

        private string ToggleRequestFilePath
        {
            get { return UpdateFileAccess.BuildFilePath(ToggleRequestFileName); }
        }

        private bool ToggleRequested
        {
            get { return toggleRequested; }
            set
            {
                // The file is created or deleted before the field and LED change, so those change
                // only if the file operation succeeded. On an exception the old state is kept and
                // only an error is logged.
                try
                {
                    // Setting the value it already has does nothing: no file is touched and no LED
                    // update is sent.
                    if (value != toggleRequested)
                    {
                        if (value)
                        {
                            trace.TraceInformation("User is requesting toggle of 023 card firmware on next boot.");
                            // The created stream is disposed at once; the file stays empty because
                            // only its existence carries meaning.
                            System.IO.File.Create(ToggleRequestFilePath).Dispose();
                        }
                        else
                        {
                            trace.TraceInformation("User is cancelling toggle of 023 card firmware on next boot.");
                            System.IO.File.Delete(ToggleRequestFilePath);
                        }

                        toggleRequested = value;
                        UpdateDisplays();
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to set to toggle with {0}", ex);
                }
            }
        }

        private void ToggleFirmwareFilesIfRequested()
        {
            // step holds the last stage entered, so the error log names the point where a failure
            // stopped the rotation.
            ToggleStep step = ToggleStep.NotStarted;
            try
            {
                if (System.IO.File.Exists(ToggleRequestFilePath))
                {
                    trace.TraceInformation("User has requested toggle of 023 card firmware on this boot. Toggling files.");
                    var hexPath = UpdateFileAccess.BuildFilePath(@"\Firmware023\Firmware023Local.hex") ?? string.Empty;
                    var versionPath = UpdateFileAccess.BuildFilePath(@"\Firmware023\Firmware023Local_version.txt") ?? string.Empty;
                    // The alternate and temporary names differ from the current files only in
                    // extension, e.g. Firmware023Local.hex pairs with Firmware023Local.alt and
                    // Firmware023Local.tmp.
                    var alternateHexPath = System.IO.Path.ChangeExtension(hexPath, ".alt");
                    var alternateVersionPath = System.IO.Path.ChangeExtension(versionPath, ".alt");
                    var temporaryHexPath = System.IO.Path.ChangeExtension(hexPath, ".tmp");
                    var temporaryVersionPath = System.IO.Path.ChangeExtension(versionPath, ".tmp");

                    step = ToggleStep.DeleteStaleTemporaryFiles;	// delete any crap that's hanging out there on error.
                    // A .tmp file whose current file is missing is the only copy, so it is moved back first.
                    if (!System.IO.File.Exists(hexPath) && System.IO.File.Exists(temporaryHexPath))
                        System.IO.File.Move(temporaryHexPath, hexPath);
                    if (!System.IO.File.Exists(versionPath) && System.IO.File.Exists(temporaryVersionPath))
                        System.IO.File.Move(temporaryVersionPath, versionPath);
                    System.IO.File.Delete(temporaryHexPath);
                    System.IO.File.Delete(temporaryVersionPath);

                    // The six moves below swap current and alternate through the temporary name.
                    // With current A and alternate B, A becomes .tmp, B becomes current, then A
                    // becomes .alt. A missing source or an existing destination makes File.Move
                    // throw, which ends the sequence at that step.
                    step = ToggleStep.MoveCurrentHexToTemporary;	// rename current files to .tmp
                    System.IO.File.Move(hexPath, temporaryHexPath);

                    step = ToggleStep.MoveCurrentVersionToTemporary;
                    System.IO.File.Move(versionPath, temporaryVersionPath);

                    step = ToggleStep.MoveAlternateHexToCurrent;	// rename .alt to current
                    System.IO.File.Move(alternateHexPath, hexPath);

                    step = ToggleStep.MoveAlternateVersionToCurrent;
                    System.IO.File.Move(alternateVersionPath, versionPath);

                    step = ToggleStep.MoveTemporaryHexToAlternate;	// rename .tmp to .alt
                    System.IO.File.Move(temporaryHexPath, alternateHexPath);

                    step = ToggleStep.MoveTemporaryVersionToAlternate;
                    System.IO.File.Move(temporaryVersionPath, alternateVersionPath);

                    step = ToggleStep.DeleteTemporaryFiles;		// delete any .tmp files
                    System.IO.File.Delete(temporaryHexPath);
                    System.IO.File.Delete(temporaryVersionPath);

                    // The request file is removed only after every move has succeeded, so any
                    // earlier failure leaves the request in place.
                    step = ToggleStep.DeleteToggleRequest;		// delete boot toggle request file from last boot.
                    System.IO.File.Delete(ToggleRequestFilePath);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to toggle 023 card firmware at step {0} with {1}", step, ex);
            }
        }

        private void UpdateDisplays()
        {
            // The LED is On while a toggle is pending and Off otherwise.
            SendToDisplays(ToggleRequested ? (ValueEventArgs) LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchValue;
            // Only a latch switch event flips the request, and other value types and switch events
            // are ignored. Each latch switches between requesting and cancelling.
            if (((switchValue = e as SwitchValueEventArgs) != null) && (switchValue.SwitchValue == SwitchEventType.Latch))
            {
                ToggleRequested = !ToggleRequested;
            }
        }

        /// <summary>
        /// Cached copy of whether the request file exists, kept in step with the file by the
        /// ToggleRequested setter.
        /// </summary>
        private bool toggleRequested;
    }
}
