/*
 * Tracks and updates the firmware of two internal 051 cards. The constructor reads the required
 * version from a text file beside the executable and hands DeleteFunction to the DSP connection as
 * a callback. Each version report from the active connection is stored per card in propStore and
 * turned by DeleteClient into a status row sent through that card's TeltanexQueue. A press on a
 * card's FormEventArgs starts a background thread that picks a USB cable with no devices and
 * programs the card from the .cdf file, showing progress popups. A shared counter on PackageLoader
 * lets only one update run at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using TraceSource = System.Diagnostics.TraceSource;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace AudioEngine
{
    #region Class EmulatorDesigner

    /// <summary>
    /// 051 Card Firmware Version Update
    /// </summary>
    internal class EmulatorDesigner
    {
        #region Private Members

        /// <summary>
        /// Folder under the executable directory that holds both the firmware image and the version
        /// file.
        /// </summary>
        private const string parentName = "Firmware051";
        private const string lastSyncObject = "Firmware051.cdf";
        private const string nextWrapper = "Firmware051_version.txt";
        private readonly DspConnections previousNode;
        /// <summary>
        /// Required firmware version read from the version file, or 0 when it could not be read; it
        /// is fixed for the life of the object.
        /// </summary>
        private readonly uint optionsPosition;
        /// <summary>
        /// Last reported firmware version per card, index 0 or 1; it stays 0 until a report
        /// arrives.
        /// </summary>
        private readonly uint[] propStore = new uint[2];

        /// <summary>
        /// One status publisher per card, indexed by the same card number used everywhere in this
        /// class.
        /// </summary>
        private readonly TeltanexQueue[] timerEnabled =
            new TeltanexQueue[2];

        /// <summary>
        /// One update trigger per card; each keeps this object for the version numbers and the
        /// connection to reach the card.
        /// </summary>
        private readonly FormEventArgs[] activeQuery =
            new FormEventArgs[2];

        #endregion

        #region Constructors

        /// <summary>
        /// The required version is read only once here, so a new version file is only seen by a new
        /// instance. DeleteFunction is handed over last, after both per-card arrays are filled,
        /// because it indexes into them.
        /// </summary>
        public EmulatorDesigner(DspConnections parentName)
        {
            previousNode = parentName;
            timerEnabled[0] = new TeltanexQueue(0);
            timerEnabled[1] = new TeltanexQueue(1);
            activeQuery[0] = new FormEventArgs(0, this, previousNode);
            activeQuery[1] = new FormEventArgs(1, this, previousNode);
            // The folder constant is qualified with the class name because the constructor
            // parameter of the same name hides it.
            optionsPosition = BuildImage(Path.Combine(ProcessUtil.ExecutableDirectory, EmulatorDesigner.parentName, nextWrapper));
            previousNode.DetachDirectory(67, DeleteFunction);
        }

        #endregion

        #region Private Static Members

        /// <summary>
        /// Error trace source used by BuildImage and by the update threads of both cards.
        /// </summary>
        private static readonly SeverityTraceSource containerSet =
            new SeverityTraceSource(
                "Internal051CardFirmwareUpdater",
                System.Diagnostics.SourceLevels.Verbose,
                true,
                false);

        #endregion

        #region Public Methods

        public void ViewConnection()
        {
            // Pushes a "no current version" status for both cards until a version report arrives.
            DeleteClient(0, 0);
            DeleteClient(1, 0);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the last version reported for card 0 or 1; the update thread reads it for its
        /// log line.
        /// </summary>
        public uint SearchStream(int parentName)
        {
            return propStore[parentName];
        }

        /// <summary>
        /// Required version from the version file, 0 if it was missing or could not be read.
        /// </summary>
        public uint EnableAspect
        {
            get
            {
                return optionsPosition;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Stores the card's new version, then picks exactly one status in this order: no current
        /// version, no required version, versions equal, otherwise an update prompt. For example,
        /// current 5 and required 7 reaches the last branch, which is the only one that passes
        /// true. The label is the index plus one, so card 0 shows as Internal 051 Card 1.
        /// </summary>
        private void DeleteClient(int parentName, uint lastSyncObject)
        {
            propStore[parentName] = lastSyncObject;

            if (propStore[parentName] == 0)
            {
                timerEnabled[parentName].CloneTeltanexAndClearCommand("", propStore[parentName], optionsPosition, "Error: No current version", false);
            }
            else if (optionsPosition == 0)
            {
                timerEnabled[parentName].CloneTeltanexAndClearCommand("Internal 051 Card " + (parentName + 1), propStore[parentName], optionsPosition, "Error: Missing update file", false);
            }
            else if (propStore[parentName] == optionsPosition)
            {
                timerEnabled[parentName].CloneTeltanexAndClearCommand("Internal 051 Card " + (parentName + 1), propStore[parentName], optionsPosition, "Up to date", false);
            }
            else
            {
                timerEnabled[parentName].CloneTeltanexAndClearCommand("Internal 051 Card " + (parentName + 1), propStore[parentName], optionsPosition, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        /// <summary>
        /// Acts only on messages whose source is the active connection, and gives card 0 and then
        /// card 1 the result of a separate JoinMethod call each.
        /// </summary>
        private void DeleteFunction(FileService parentName)
        {
            if (previousNode.MessageSourceIsActiveConnection(parentName.JoinOutline))
            {
                DeleteClient(0, parentName.JoinMethod());
                DeleteClient(1, parentName.JoinMethod());
            }
        }

        /// <summary>
        /// Skips the first line and parses the second as an unsigned number. Returns 0 when update
        /// file access is off, when the file has fewer than two lines, or when opening or parsing
        /// throws. Exceptions are logged and not rethrown, so a bad file does not stop
        /// construction.
        /// </summary>
        private static uint BuildImage(string parentName)
        {
            uint lastSyncObject = 0;

            if (ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (var swVersion = new StreamReader(parentName))
                    {
                        swVersion.ReadLine();
                        string optionsPosition = swVersion.ReadLine();

                        if (optionsPosition != null)
                        {
                            // uint.Parse throws on text such as "-1" or an empty line; the catch
                            // below leaves the result at 0.
                            lastSyncObject = uint.Parse(optionsPosition);
                        }
                    }
                }
                catch (Exception ex)
                {
                    containerSet.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "ReadRequiredVersion: file '{0}' failed with '{1}'",
                        parentName,
                        ex.Message);
                }
            }

            return lastSyncObject;
        }

        #endregion

        #region Nested type: TeltanexQueue
        /// <summary>
        /// Publishes one card's version status to the displays; its empty Input override means it
        /// takes no input.
        /// </summary>
        private class TeltanexQueue : AssignerFunction
        {
            #region Constructors

            public TeltanexQueue(int parentName)
                : base(
                    "Internal051CardFirmwareVersionData",
                    AssignerRegularity.Bounded,
                    0,
                    parentName,
                    DisplayAs.UnsignedHex50,
                    null,
                    InputValidity.None,
                    OutputValidity.Disabled,
                    DisplayUnits.None,
                    LedColourType.Red,
                    true)
            {
            }

            #endregion

            #region Internal Methods

            /// <summary>
            /// Builds one VersionData row from the name, the current and required versions as
            /// invariant-culture text, the status text and the update flag. A required version of 0
            /// shows as an empty string, and a current version of 0 sends an empty
            /// VersionListValueEventArgs instead of a row.
            /// </summary>
            internal void CloneTeltanexAndClearCommand(
                string parentName,
                uint lastSyncObject,
                uint nextWrapper,
                string containerSet,
                bool previousNode)
            {
                string optionsPosition =
                    nextWrapper.ToString(CultureInfo.InvariantCulture);
                if (nextWrapper == 0)
                {
                    optionsPosition = "";
                }
                VersionListValueEventArgs e;
                string propStore =
                    lastSyncObject.ToString(CultureInfo.InvariantCulture);
                if (lastSyncObject > 0)
                {
                    e =
        new VersionListValueEventArgs(
            new[]
            {
                new VersionData(
                    parentName, propStore, optionsPosition, containerSet, previousNode, 0, 0, 0)
            });
                }
                else
                {
                    e = new VersionListValueEventArgs();
                }
                SendToDisplays(e);
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Empty override: values that arrive on this function are dropped.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }

            #endregion
        }
        #endregion


        /// <summary>
        /// Per-card update button: a hidden boolean with momentary input, so each press starts a
        /// request.
        /// </summary>
        private class FormEventArgs : AssignerFunction
        {
            #region Constructors

            public FormEventArgs(
                int parentName,
                EmulatorDesigner lastSyncObject,
                DspConnections nextWrapper)
                : base(
                    "Internal051CardFirmwareUpdate",
                    AssignerRegularity.Bounded,
                    0,
                    parentName,
                    DisplayAs.HiddenBoolean,
                    null,
                    InputValidity.Momentary,
                    OutputValidity.Disabled,
                    DisplayUnits.None,
                    LedColourType.Red,
                    true)
            {
                syncObjectHeader = lastSyncObject;
                lastAddress = parentName;
                nextColor = nextWrapper;
            }

            #endregion

            #region Overrides

            /// <summary>
            /// The value in e is not examined; any input event counts as an update request.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                SeverityTraces.UserActionTrace.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0,
                    "User requested internal 051 card firmware update.");

                // Atomically changes the shared counter from 0 to 1 and returns the old value, so
                // only a caller that saw 0 starts a thread. A second press during an update, on
                // either card, gets the warning below until the thread's finally block decrements
                // the counter.
                int optionsPosition = Interlocked.CompareExchange(
                    ref PackageLoader.parentName, 1, 0);
                if (optionsPosition == 0)
                {
                    // A background thread does not keep the process alive; it is registered with
                    // ThreadManager after Start.
                    var propStore = new Thread(FreeNodeAndClearCommand)
                    {
                        IsBackground = true,
                        Name = "Internal 051 Card Firmware Update"
                    };
                    propStore.Start();
                    ThreadManager.Add(propStore);
                }
                else
                {
                    SeverityTraces.SystemEventTrace.TraceEvent(
                        System.Diagnostics.TraceEventType.Warning,
                        0,
                        "Ignoring request as another update is in progress.");
                }
            }
            #endregion

            #region Private Static Members
            /// <summary>
            /// Filter delegate created on first use by SelectXmlFileAndClearCommand and reused on
            /// later calls.
            /// </summary>
            private static Func<KeyValuePair<string, List<string>>, bool> currentContainer;

            #endregion

            #region Private Methods

            /// <summary>
            /// Runs on the update thread. Progress goes 0, then 50, then 100 on success or 0 on
            /// failure. The first popup argument is true for the in-progress messages and false for
            /// the final one. A GroupType exception reports "cable not found", any other exception
            /// a general failure, and a false result from CheckAction a programming error.
            /// </summary>
            private void FreeNodeAndClearCommand(object parentName)
            {
                try
                {
                    PrintGroupAndClearCommand(
                        true,
                        "Starting firmware update of internal 051 card " + (lastAddress + 1),
                        0);

                    // if our firmware is running on a card, giving the card any command
                    // will cause the watchdog to back off for 3 seconds.  Use this to reset
                    // the watchdog while we wait for the card's firmware to boot up.
                    BitmapAttribute.RebuildOutline(
                        nextColor.ActiveConnection,
                        lastAddress == 0,
                        lastAddress == 1);
                    Thread.Sleep(4000);

                    // Throws GroupType when the cable info cannot be read or no cable without
                    // devices is found, which the first catch handles.
                    string optionsPosition = SelectXmlFileAndClearCommand();

                    SeverityTraces.SystemEventTrace.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "Writing new internal 051 card firmware to card="
                        + lastAddress
                        + ": current version="
                        + syncObjectHeader.SearchStream(
                            lastAddress) + ", required version="
                        + syncObjectHeader.EnableAspect);

                    PrintGroupAndClearCommand(
                        true,
                        "Updating firmware of internal 051 card " + (lastAddress + 1),
                        50);
                    // CheckAction gets the chosen cable key and the full path of the .cdf image,
                    // and its result picks the success or programming-error branch.
                    if (BitmapAttribute.CheckAction(
                        optionsPosition,
                            Path.Combine(ProcessUtil.ExecutableDirectory, EmulatorDesigner.parentName, EmulatorDesigner.lastSyncObject)))
                    {
                        SeverityTraces.SystemEventTrace.TraceEvent(
                            System.Diagnostics.TraceEventType.Information,
                            0,
                            "Update of internal 051 card firmware finished.");
                        PrintGroupAndClearCommand(
                            false,
                            "Firmware update of internal 051 card " + (lastAddress + 1) + " finished",
                            100);
                    }
                    else
                    {
                        containerSet.TraceEvent(
                            System.Diagnostics.TraceEventType.Error,
                            0,
                            "Update of internal 051 card firmware failed.");
                        PrintGroupAndClearCommand(
                            false,
                            "Firmware update of internal 051 card " + (lastAddress + 1) + " failed - programming error",
                            0);
                    }
                }
                catch (GroupType ex)
                {
                    containerSet.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "Update of internal 051 card firmware failed with: {0}",
                        ex.Message);
                    PrintGroupAndClearCommand(
                        false,
                        "Firmware update of internal 051 card " + (lastAddress + 1) + " failed - cable not found",
                        0);
                }
                catch (Exception ex)
                {
                    containerSet.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "Update of internal 051 card firmware failed with: {0}",
                        ex.Message);
                    PrintGroupAndClearCommand(
                        false,
                        "Firmware update of internal 051 card " + (lastAddress + 1) + " failed",
                        0);
                }
                finally
                {
                    // Runs on success, failure or exception: it clears both card flags and
                    // releases the counter, so a later press can start a new update.
                    BitmapAttribute.RebuildOutline(nextColor.ActiveConnection, false, false);

                    Interlocked.Decrement(ref PackageLoader.parentName);
                }
            }

            /// <summary>
            /// Reads a map from cable name to its device list, waits, then keeps only the entries
            /// with no devices. For example, cable A with one device and cables B and C with none
            /// leave B and C, and the key of whichever comes last in enumeration order is returned.
            /// </summary>
            private static string SelectXmlFileAndClearCommand()
            {
                Dictionary<string, List<string>> optionsPosition;
                if (!BitmapAttribute.AllocateTemplate(out optionsPosition))
                {
                    throw new GroupType("Could not read USB Blaster info.");
                }

                // Give Quartus some time to connect to the USB Blasters
                Thread.Sleep(5000);

                if (currentContainer == null)
                {
                    currentContainer = NavigateProcessAndClearCommand;
                }
                List<KeyValuePair<string, List<string>>> previousNode =
                    optionsPosition.Where(currentContainer).ToList();

                if (previousNode.Count > 0)
                {
                    // if there is more than one empty cable, just select the last one
                    return previousNode.Last().Key;
                }

                throw new GroupType("Found 0 cables with no devices.");
            }

            /// <summary>
            /// Sends a progress popup to the displays with the in-progress flag, the message and a
            /// percentage.
            /// </summary>
            private void PrintGroupAndClearCommand(bool parentName, string lastSyncObject, int nextWrapper)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(
                    parentName,
                    lastSyncObject,
                    nextWrapper));
            }

            /// <summary>
            /// True for a cable whose device list is empty.
            /// </summary>
            private static bool NavigateProcessAndClearCommand(KeyValuePair<string, List<string>> parentName)
            {
                return parentName.Value.Count == 0;
            }

            #endregion
            /// <summary>
            /// Owning designer, read for the current and required versions in the log line.
            /// </summary>
            private readonly EmulatorDesigner syncObjectHeader;
            /// <summary>
            /// Card index, 0 or 1; it chooses which card flag RebuildOutline sets and the number
            /// shown in messages.
            /// </summary>
            private readonly int lastAddress;
            /// <summary>
            /// Connection whose ActiveConnection is passed to RebuildOutline when it sets and
            /// clears the card flags.
            /// </summary>
            private readonly DspConnections nextColor;
        }
    }
    #endregion
}
