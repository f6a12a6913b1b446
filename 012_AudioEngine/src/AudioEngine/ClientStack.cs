/*
 * Tracks the firmware of two internal 051 cards and lets a user reflash either one. Network
 * message 67 from the active DSP connection carries both cards' current versions. Each version is
 * compared with a required version read once from a text file beside the executable, and the
 * result goes to displays through one VersionDataFunction per card. A pushbutton UpdateFunction
 * per card starts a background thread that selects the card, picks a cable with no devices and
 * programs the firmware file, reporting progress through a popup. The shared
 * ContextList.categoryHeader flag allows only one update at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Blacklight;
using OpenHardwareMonitor.Hardware;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.CommonLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine {
    internal class ClientStack {
        private const string FirmwareFolder = "Firmware051";
        private const string FirmwareFile = "Firmware051.cdf";
        private const string VersionFile = "Firmware051_version.txt";

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource(
                "Internal051CardFirmwareUpdater",
                SourceLevels.Information);

        private readonly DspConnections connections;
        private readonly uint requiredVersion;
        /// <summary>
        /// Indexed by card, 0 or 1. A value of 0 means no version has been reported yet, and every
        /// display decision in SetCurrentVersion depends on that.
        /// </summary>
        private readonly uint[] currentVersions = new uint[2];
        private readonly VersionDataFunction[] versionData = new VersionDataFunction[2];
        private readonly UpdateFunction[] updateFunctions = new UpdateFunction[2];

        public ClientStack(DspConnections connections) {
            this.connections = connections;

            versionData[0] = new VersionDataFunction(0);
            versionData[1] = new VersionDataFunction(1);
            updateFunctions[0] = new UpdateFunction(0, this, this.connections);
            updateFunctions[1] = new UpdateFunction(1, this, this.connections);

            // Read only once, so a changed version file takes effect only for a new instance. A
            // value of 0 stands for an unreadable or absent file.
            requiredVersion = ReadRequiredVersion(
                Path.Combine(
                    ProcessUtil.ExecutableDirectory,
                    FirmwareFolder,
                    VersionFile));

            // Registered after both function arrays are filled, so a message handled at once finds
            // every slot ready.
            this.connections.RegisterNetwork(67, OnVersionMessage);
        }

        /// <summary>
        /// Clears both cards, which sends an empty display entry for each.
        /// </summary>
        public void InsertTeltanex() { SetCurrentVersion(0); SetCurrentVersion(1); }

        /// <summary>
        /// Returns the last reported version for card 0 or 1; any other index throws
        /// IndexOutOfRangeException. RunUpdate uses it, like FormatXmlFile, only for logging.
        /// </summary>
        public uint EnableTeltanex(int card) => currentVersions[card];

        public uint FormatXmlFile => requiredVersion;

        /// <summary>
        /// Stores the version, then picks one display entry. Because the checks run in this order,
        /// a missing current version hides the entry even when the update file is also missing.
        /// Example: current 7 with required 7 gives "Up to date". Current 6 or 8 with required 7
        /// gives the update prompt with canUpdate true, since any mismatch counts.
        /// </summary>
        private void SetCurrentVersion(int card, uint currentVersion = 0)
        {
        	currentVersions[card] = currentVersion;

        	if(currentVersions[card] == 0)
        	{
        		// Show replaces a zero current version with an empty argument set, so the name and
        		// status passed here never appear.
        		versionData[card].Show("", currentVersions[card], requiredVersion, "Error: No current version");
        		return;
        	}
        	if(requiredVersion == 0)
        	{
        		versionData[card].Show("Internal 051 Card " + (card + 1), currentVersions[card], requiredVersion, "Error: Missing update file");
        		return;
        	}
        	if(currentVersions[card] == requiredVersion)
        	{
        		versionData[card].Show("Internal 051 Card " + (card + 1), currentVersions[card], requiredVersion, "Up to date");
        		return;
        	}
        	versionData[card].Show("Internal 051 Card " + (card + 1), currentVersions[card], requiredVersion, "Press and hold button to start update (refer to install notes)", true);
        }

        private void OnVersionMessage(QueueLoader message) {
            // Versions from any connection other than the active one are dropped and cannot
            // overwrite the stored values.
            if (!connections.MessageSourceIsActiveConnection(message.RegisterNetwork)) {
                return;
            }

            // The two reads happen in this order: the first value goes to card 0 and the second to
            // card 1. Swapping the lines would swap the cards.
            SetCurrentVersion(0, message.UnregisterResource());
            SetCurrentVersion(1, message.UnregisterResource());
        }

        /// <summary>
        /// Skips the first line and parses the second as a uint. The result is 0 if the file is
        /// missing, if the second line is blank, non-numeric or above uint.MaxValue, if the file
        /// has fewer than two lines, or if ProcessUtil.AccessUpdateFiles is false. Exceptions are
        /// traced with the path.
        /// </summary>
        private static uint ReadRequiredVersion(string path) {
            uint result = 0;

            if (ProcessUtil.AccessUpdateFiles) {
                try {
                    using (StreamReader reader = new StreamReader(path)) {
                        // Skip file name:
                        reader.ReadLine();

                        string line = reader.ReadLine();
                        if (line != null) {
                            result = uint.Parse(line);
                        }
                    }
                } catch (Exception ex) {
                    Tracer.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "ReadRequiredVersion: file '{0}' failed with '{1}'",
                        path,
                        ex.Message);
                }
            }

            return result;
        }

        private class VersionDataFunction : AssignerFunction
        {
        	public VersionDataFunction(int card)
        		: base(
        			   "Internal051CardFirmwareVersionData",
        			   AssignerRegularity.Optional,
        			   0,
        			   card,
        			   DisplayAs.TextAndAlphaForwardSlash,
        			   null,
        			   InputValidity.None,
        			   OutputValidity.None)
        	{
        	}

        	/// <summary>
        	/// A zero required version is shown as blank text. A zero current version sends an
        	/// empty VersionListValueEventArgs, ignoring name, status and canUpdate.
        	/// </summary>
        	internal void Show(string name, uint currentVersion, uint requiredVersion, string status, bool canUpdate = false)
        	{
        		string required = requiredVersion.ToString(CultureInfo.InvariantCulture);

        		if(requiredVersion == 0)
        		{
        			required = "";
        		}
        		
        		VersionListValueEventArgs args;
        		string current = currentVersion.ToString(CultureInfo.InvariantCulture);

        		if(currentVersion > 0)
        		{
        			args = new VersionListValueEventArgs(
        					  	   new VersionData(
        					  	   name,
        					  	   current,
        					  	   required,
        					  	   status,
        					  	   canUpdate
        					  	));
        		}
        		else
        		{
        			args = new VersionListValueEventArgs();
        		}

        		SendToDisplays(args);
        	}

        	protected override void Input(ValueEventArgs e)
        	{
        	} 
        }

        private class UpdateFunction : AssignerFunction {
            private readonly ClientStack updater;
            private readonly int card;
            private readonly DspConnections connections;

            public UpdateFunction(int card, ClientStack updater, DspConnections connections) : base("Internal051CardFirmwareUpdate",AssignerRegularity.Optional,0,card,DisplayAs.SingleLineText,null,InputValidity.Pushbutton,OutputValidity.None)
        	{
        		this.updater = updater;
        		this.card = card;
        		this.connections = connections;
        	}  

            /// <summary>
            /// Any input starts an update; e is not inspected. CompareExchange moves
            /// ContextList.categoryHeader from 0 to 1 atomically. A press on either card, or on the
            /// 020 card updater that uses the same field, is refused until RunUpdate's finally
            /// block decrements the flag.
            /// </summary>
            protected override void Input(ValueEventArgs e)
        	{
        		Tracer.TraceEvent(TraceEventType.Information, 0,
        	           "User requested internal 051 card firmware update.");

        		if (Interlocked.CompareExchange(ref ContextList.categoryHeader, 1, 0) == 0)
        		{
        			Thread thread = new Thread(RunUpdate)
        			{
        				IsBackground = true,
        				Name = "Internal 051 Card Firmware Update"
        			};
        			thread.Start();
        	
        			ThreadManager.Add(thread);
        		}
        		else
        		{
        			Tracer.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
        		}
        	}

        	/// <summary>
        	/// Runs on the update thread. Progress goes 0, then 50, then 100 on success or 0 on
        	/// failure, and the last call passes visible false. QuoteOptions gets true only for
        	/// this card's flag. The finally block resets both flags to false and releases the
        	/// update flag whatever the try block did.
        	/// </summary>
        	private void RunUpdate(object state)
        	{
        		try
        		{
        			ShowProgress(true, "Starting firmware update of internal 051 card " + (card + 1), 0);
        	
        			ControlResolver.QuoteOptions(connections.ActiveConnection, card == 0, card == 1);
        	
        			// Together with the 5-second pause inside FindUnusedCable, programming starts
        			// no sooner than 9 seconds after the press.
        			Thread.Sleep(4000);
        	
        			string cable = FindUnusedCable();
        	
        			Tracer.TraceEvent(TraceEventType.Information,
        				0,
        				"Writing new internal 051 card firmware to card=" + card +
        				": current version=" + updater.EnableTeltanex(card) + ", required version=" +
        				updater.FormatXmlFile);
        	
        			ShowProgress(true, "Updating firmware of internal 051 card " + (card + 1), 50);
        	
        			if (ControlResolver.IncreaseAction(cable,
        				Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, FirmwareFile)))
        			{
        				Tracer.TraceEvent(TraceEventType.Information,
        					0,
        					"Update of internal 051 card firmware finished.");
        				ShowProgress(false,"Firmware update of internal 051 card " + (card + 1) + " finished",100);
        			}
        			else
        			{
        				Tracer.TraceEvent(TraceEventType.Error, 0, "Update of internal 051 card firmware failed.");
        				ShowProgress(false,"Firmware update of internal 051 card " + (card + 1) + " failed - programming error", 0);
        			}
        		}
        		catch(DomainService dsException)
        		{
        			Tracer.TraceEvent(TraceEventType.Error, 0,
        				"Update of internal 051 card firmware failed with: {0}", dsException.Message);
        			ShowProgress(false, "Firmware update of internal 051 card " + (card + 1) + " failed - cable not found", 0);
        		}
        		catch (Exception exception)
        		{
        			Tracer.TraceEvent(TraceEventType.Error, 0,
        				"Update of internal 051 card firmware failed with: {0}", exception.Message);
        			ShowProgress(false, "Firmware update of internal 051 card " + (card + 1) + " failed", 0);
        		}
        		finally
        		{
        			ControlResolver.QuoteOptions(connections.ActiveConnection, false, false);
        			Interlocked.Decrement(ref ContextList.categoryHeader);
        		}
        	}

            private void ShowProgress(bool visible, string message, int percent) {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
            }

            /// <summary>
            /// Keeps only the cables whose device list is empty and returns the last one in
            /// enumeration order. Example: A with one device, and B and C with none, gives C. A
            /// failed LoadActivity or no empty cable throws DomainService.
            /// </summary>
            private static string FindUnusedCable() {
                if (!ControlResolver.LoadActivity(out var cables)) {
                    throw new DomainService("Could not read USB Blaster info.");
                }

                Thread.Sleep(5000);

                List<KeyValuePair<string, List<string>>> unusedCables = cables.Where(delegate(KeyValuePair<string, List<string>> cable)
                {
                    return cable.Value.Count == 0;
                }).ToList();

                if (unusedCables.Count > 0) {
                    return unusedCables.Last().Key;
                }

                throw new DomainService("Found 0 cables with no devices.");
            }
        }
    }
}
