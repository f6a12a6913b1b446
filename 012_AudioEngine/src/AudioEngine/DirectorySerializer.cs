/*
 * Checks and updates the firmware of one 020 card. Its hardware revision, 0 or 1, selects the
 * version file, firmware file and expected device sets from three static arrays that share that
 * index. At construction the required version for each revision is read from the MadiMaxFirmware
 * folder, and the display shows "Not connected". PublishDialog later records the reported revision
 * and current version and picks the status shown, while ShowTemplate shows the connection as lost.
 * The update button starts a background thread that finds a cable carrying the revision's devices
 * and programs the matching file, guarded by the same ContextList.categoryHeader flag as
 * ClientStack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Blacklight;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.CommonLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine {
    internal sealed class DirectorySerializer : DspSoundCardFirmwareUpdater {
        private static readonly SeverityTraceSource Tracer;
        private const string FirmwareFolder = "MadiMaxFirmware";

        private static readonly string[] FirmwareFiles;

        private static readonly string[] VersionFiles;

        /// <summary>
        /// One list per revision, where each entry is an alternative set of device names. A cable
        /// qualifies if it reports every name in any one set; revision 0 accepts two sets and
        /// revision 1 accepts one.
        /// </summary>
        private static readonly List<string[]>[] RequiredDevices;

        private readonly VersionDataFunction versionData;
        private readonly UpdateFunction updateFunction;
        private readonly string name;
        /// <summary>
        /// Indexed by hardware revision; 0 means that revision's version file could not be read.
        /// </summary>
        private readonly uint[] requiredVersions = new uint[2];

        static DirectorySerializer() {
            Tracer = new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);
            FirmwareFiles = new[] {"MADIMax.cdf", "MADIMax_5CGXFC9E7F31C8N.cdf"};
            VersionFiles = new[] {"MADIMax_version.txt", "MADIMax_version_5CGXFC9E7F31C8N.txt"};
            List<string[]> revision0Devices = new List<string[]>();
            revision0Devices.Add(new[] {"EP4CGX75", "5M1270Z/EPM1270"});
            revision0Devices.Add(new[] {"EP4CGX50", "5M1270Z/EPM1270"});
            List<string[]> revision1Devices = new List<string[]>();
            revision1Devices.Add(new[] {"5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270"});
            RequiredDevices = new[] {revision0Devices, revision1Devices};
        }

        /// <summary>
        /// name is set first because the Show call below builds its label from owner.name. prefix
        /// is prepended to both function names, so each instance's functions get distinct names.
        /// </summary>
        public DirectorySerializer(string prefix, string name) {
            this.name = name;
            CurrentVersion = 0;
            HardwareRevision = 0;
            ReadRequiredVersions();
            versionData = new VersionDataFunction(prefix, this);
            versionData.Show("", "", "Error: Not connected", false);
            updateFunction = new UpdateFunction(prefix, this);
        }
        
        /// <summary>
        /// Throws IndexOutOfRangeException for a revision above 1. In RunUpdate's log line that
        /// exception would reach the general catch and show as a plain failure.
        /// </summary>
        private uint RequiredVersion => requiredVersions[HardwareRevision];

        /// <summary>
        /// Stores both values before any check, so they keep the reported numbers even when an
        /// error is shown. The checks run in this order: revision too new, missing required
        /// version, current version 0 or 1, equal, otherwise mismatch. Example: revision 1, current
        /// 305 and required 310 shows "305"/"310" with the update prompt. Current 1 shows "No
        /// current version" whatever is required.
        /// </summary>
        internal override void PublishDialog(uint hardwareRevision, uint currentVersion) {
            HardwareRevision = hardwareRevision;
            CurrentVersion = currentVersion;

            // Checked before requiredVersions is indexed, since it holds only revisions 0 and 1; a
            // newer revision is shown as a missing update file.
            if (HardwareRevision > 1) {
                Tracer.TraceEvent(
                    TraceEventType.Error,
                    0,
                    name + " 020 card hardware revision is too new: " + HardwareRevision);

                versionData.Show("", "", "Error: Missing update file", false);
                return;
            }

            uint required = requiredVersions[HardwareRevision];

            if (required == 0) {
                versionData.Show("", "", "Error: Missing update file", false);
                return;
            }

            // Both 0 and 1 count as no version here, whereas the 051 card path treats only 0 that
            // way.
            if (CurrentVersion == 0 || CurrentVersion == 1) {
                Tracer.TraceEvent(
                    TraceEventType.Error,
                    0,
                    name + " 020 card firmware current version is missing: " +
                    CurrentVersion);

                versionData.Show("", "", "Error: No current version", false);
                return;
            }

            string current = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            string requiredText = required.ToString(CultureInfo.InvariantCulture);

            if (CurrentVersion == required) {
                versionData.Show(current, requiredText, "Up to date", false);
                return;
            }

            versionData.Show(current, requiredText,
                "Press and hold button to start update (refer to install notes)", true);
        }

        internal override void ShowTemplate() {
            versionData.Show("", "", "Error: Connection lost", false);
        }

        /// <summary>
        /// Each slot is reset to 0 and then filled from its own file, so one unreadable file leaves
        /// only that revision at 0. The first line is skipped and the second parsed as a uint; I/O
        /// and parse errors are traced with the path.
        /// </summary>
        private void ReadRequiredVersions() {
            for (int i = 0; i < requiredVersions.Length; ++i) {
                requiredVersions[i] = 0;

                if (ProcessUtil.AccessUpdateFiles) {
                    string path =
                        Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, VersionFiles[i]);

                    try {
                        using (StreamReader reader = new StreamReader(path)) {
                            // Skip file name:
                            reader.ReadLine();

                            string line = reader.ReadLine();
                            if (line != null) {
                                requiredVersions[i] = uint.Parse(line);
                            }
                        }
                    } catch (Exception ex) {
                        Tracer.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "ReadRequiredVersions: file '{0}' failed with '{1}'",
                            path, ex.Message);
                    }
                }
            }
        }

        private sealed class VersionDataFunction : AssignerFunction
        {
        	private readonly DirectorySerializer owner;

        	public VersionDataFunction(string prefix, DirectorySerializer owner)
        		: base(
        			   prefix + "Dsp020CardVersionData",
        			   AssignerRegularity.Optional,
        			   0,
        			   0,
        			   DisplayAs.TextAndAlphaForwardSlash,
        			   null,
        			   InputValidity.None,
        			   OutputValidity.None)
        	{
        		this.owner = owner;
        	} 

        	/// <summary>
        	/// Every entry is labelled with the owner's name plus " 020 Card". Empty version
        	/// strings are sent as given rather than replacing the entry.
        	/// </summary>
        	public void Show(string currentVersion, string requiredVersion, string status, bool canUpdate = false)
        	{
        		VersionListValueEventArgs args = new VersionListValueEventArgs(
        				new VersionData(
        					owner.name + " 020 Card",
        					currentVersion,
        					requiredVersion,
        					status,
        					canUpdate
        			));
        		SendToDisplays(args);
        	} 

        	protected override void Input(ValueEventArgs e)
        	{
        	} 
        }

        private sealed class UpdateFunction : AssignerFunction
        {
        	private readonly DirectorySerializer owner;

        	public UpdateFunction(string prefix, DirectorySerializer owner)
        		: base(
        			   prefix + "Dsp020CardFirmwareUpdate",
        			   AssignerRegularity.Optional,
        			   0,
        			   0,
        			   DisplayAs.SingleLineText,
        			   null,
        			   InputValidity.Pushbutton,
        			   OutputValidity.None)
        	{
        		this.owner = owner;
        	}

        	/// <summary>
        	/// Any input starts an update. The CompareExchange on ContextList.categoryHeader
        	/// refuses a press while any update using that field is running, and RunUpdate's
        	/// finally block releases it.
        	/// </summary>
        	protected override void Input(ValueEventArgs e)
        	{
        		Tracer.TraceEvent(TraceEventType.Information,
        			0,
        			"User requested {0} 020 card firmware update.",
        			owner.name);

        		if (Interlocked.CompareExchange(ref ContextList.categoryHeader, 1, 0) == 0)
        		{
        			Thread thread = new Thread(RunUpdate)
        			{
        				IsBackground = true,
        				Name = "Internal " + owner.name + " 020 Card Firmware Update"
        			};
        			thread.Start();
        	
        			ThreadManager.Add(thread);
        		}
        		else
        		{
        			Tracer.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
        		}
        	}

        	private void ShowProgress(bool visible, string message, int percent) {
        		SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
            }

        	/// <summary>
        	/// The firmware file comes from FirmwareFiles[HardwareRevision], the same revision
        	/// FindCable matched devices for. DomainService from FindCable is reported as cable not
        	/// found; anything else is reported as a general failure.
        	/// </summary>
        	private void RunUpdate() {
        		string cardName = owner.name + " 020 card";

        		try {
        			ShowProgress(true, "Starting firmware update of " + cardName, 0);

        			string cable = FindCable();

        			Tracer.TraceEvent(TraceEventType.Information,
        				0,
        				"Writing new " + cardName + " firmware: revision=" + owner.HardwareRevision +
        				", current version=" + owner.CurrentVersion + ", required version=" +
        				owner.RequiredVersion);

        			ShowProgress(true, "Updating " + cardName + " firmware", 50);

        			if (ControlResolver.IncreaseAction(cable,
        				Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder,
        							 FirmwareFiles[owner.HardwareRevision])))
        			{
        				Tracer.TraceEvent(TraceEventType.Information,
        					0,
        					"Update of " + cardName + " firmware finished.");
        				ShowProgress(false,"Firmware update of " + cardName + " finished (power cycle required)",100);
        			}
        			else
        			{
        				Tracer.TraceEvent(TraceEventType.Error, 0, "Update of " + cardName + " firmware failed.");
        				ShowProgress(false,"Firmware update of " + cardName + " failed - programming error", 0);
        			}
        		}
        		catch(DomainService dsException)
        		{
        			Tracer.TraceEvent(TraceEventType.Error, 0,
        				"Update of " + cardName + " firmware failed with: {0}", dsException.Message);
        			ShowProgress(false, "Firmware update of " + cardName + " failed - cable not found", 0);
        		}
        		catch (Exception exception)
        		{
        			Tracer.TraceEvent(TraceEventType.Error, 0,
        				"Update of " + cardName + " firmware failed with: {0}", exception.Message);
        			ShowProgress(false, "Firmware update of " + cardName + " failed", 0);
        		}
        		finally
        		{
        			Interlocked.Decrement(ref ContextList.categoryHeader);
        		}
        	}

        	/// <summary>
        	/// Walks the cables in enumeration order and tries each device set of the current
        	/// revision, returning the first cable that reports every name of one set. Extra
        	/// devices on the cable do not matter. Names are compared by string equality, so
        	/// revision 1's parenthesised entry must match a reported name exactly. Example: a
        	/// cable with EP4CGX50, 5M1270Z/EPM1270 and a third device matches revision 0.
        	/// </summary>
        	private string FindCable() {
        		if (!ControlResolver.LoadActivity(out var cables)) {
        			throw new DomainService("Could not read USB Blaster info.");
        		}

        		List<string[]> requiredDevices = RequiredDevices[owner.HardwareRevision];

        		// Find cable with specified devices - for debugging log names
        		foreach (var cable in cables) {
        			Tracer.TraceEvent(TraceEventType.Information, 0, "Looking on cable: " + cable.Key);
        			foreach (string[] devices in requiredDevices) {
        				// Debugging - Display required devices
        				string reqDevices = devices.Aggregate("Looking for devices:",
        					(text, device) =>
        						text + " " + device);

        				Tracer.TraceEvent(TraceEventType.Information, 0, reqDevices);

        				// Compare portscan with the required devices
        				if (devices.Count(device => cable.Value.Contains(device)) == devices.Length) {
        					Tracer.TraceEvent(TraceEventType.Information,
        						0,
        						"Found cable: {0}",
        						cable.Key);
        					return cable.Key;
        				}
        			}
        		}

        		throw new DomainService("Could not find cable with the required devices.");
        	}
        }
    }
}
