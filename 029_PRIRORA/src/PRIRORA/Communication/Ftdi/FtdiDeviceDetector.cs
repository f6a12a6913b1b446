/*
 * Finds FTDI devices for the device-detection framework and watches the driver's device count for
 * changes. The static constructor registers an "FTDI" console command level and, when the driver
 * library is present, starts a background thread. That thread polls the device count at a
 * configurable interval and prompts a full redetection whenever the count differs from the last
 * value it saw. DetectDevices then lists the devices through the driver and wraps each one for
 * communication. The polling interval is static state: the polling thread reads it, and the
 * console command or SetCheckDeviceNumInterval writes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.UtilsLib;
using PRIRORA.Communication.Ftdi;

namespace PRIRORA.Communication.Ftdi
{
    public class FtdiDeviceDetector : IDetectsDevices
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("FtdiDeviceDetector", SourceLevels.Warning);
        private const int DefaultCheckNumDevicesIntervalInMs = 1000;
        /// <summary>
        /// Not readonly, because the console command can change it at run time. The polling thread
        /// reads it again before each wait, and -1 makes WaitOne block until shutdown, which stops
        /// polling.
        /// </summary>
        private static int CheckNumDevicesIntervalInMs = DefaultCheckNumDevicesIntervalInMs;
        /// <summary>
        /// Last device count seen by the polling thread, starting at 0. The first successful poll
        /// with any device attached therefore differs and triggers a redetection prompt.
        /// </summary>
        private static uint _deviceCount;

        /// <summary>
        /// Registers the FTDI console commands once per process, the first time this type is used,
        /// and starts polling the device count where the driver library is present.
        /// </summary>
        static FtdiDeviceDetector()
        {
            RegisterCmdInterp();
            if (FtdiDriver.LibraryIsPresent())
            {
                new Thread(CheckDeviceCount) { IsBackground = true, Name = "FtdiDeviceDetector.CheckDeviceCount" }.Start();
            }
        }

        private static void CheckDeviceCount()
        {
            ThreadManager.Add((string)null);
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // WaitOne returns true as soon as the shutdown event is signalled, so the thread
                // exits without finishing the interval. A timeout returns false and falls through
                // to one poll; with the default of 1000, that is about one poll per second.
                if (LifetimeManagement.ApplicationHasBegunShuttingDownEvent.WaitOne(CheckNumDevicesIntervalInMs))
                {
                    return;
                }

                uint newDeviceCount;
                // If the driver call fails, the stored count stays as it was and no prompt is
                // raised; the next interval simply tries again.
                if (true == FtdiDriver.GetNumDevices(out newDeviceCount)) 
                {
                    if (_deviceCount != newDeviceCount)
                    {
                        TraceSource.TraceEvent(TraceEventType.Verbose, "Number of detected Ftdi devices has changed. Was {0}, now {1}", _deviceCount, newDeviceCount);
                        // The new count is stored before prompting, so one change produces exactly
                        // one prompt.
                        _deviceCount = newDeviceCount;
                        PriroraDeviceDetector.PromptRedetection("Number of detected Ftdi devices has changed");
                    }
                }
            }
            // Reached only when the loop condition sees the shutdown flag, not when the event wait
            // returns early.
            TraceSource.TraceEvent(TraceEventType.Information, "CheckDeviceCountCallback is shutting down.");
        }

        #region IDetectsDevices Members

        public string DetectionType => "Ftdi";

        public bool LibraryIsPresent()
        {
            return FtdiDriver.LibraryIsPresent();
        }

        private static bool GetFtdiLibraryVersion(out string result)
        {
            // Stays "unknown" when the driver call fails.
            result = "unknown";
            FtdiDriver.FT_STATUS ftStatus;
            uint libraryVersion;
            ftStatus = FtdiDriver.GetLibraryVersion(out libraryVersion);
            if (FtdiDriver.FT_STATUS.FT_OK != ftStatus)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, string.Format("Ftdi failed to get Library version: {0}", ftStatus));
                return false;
            }

            // Formats the low three bytes as lowercase hex and ignores the top byte. For example,
            // 0x00021A04 gives "2.1a.4".
            result = string.Format("{0:x}.{1:x}.{2:x}",
                (libraryVersion >> 16) & 0xFF, 
                (libraryVersion >> 8) & 0xFF,
                (libraryVersion & 0xFF));
            return true;
        }

        /// <summary>
        /// Explicit interface implementation that delegates to the static helper, which the console
        /// command also uses without an instance.
        /// </summary>
        bool IDetectsDevices.GetLibraryVersion(out string result)
        {
            return GetFtdiLibraryVersion(out result);
        }

        public bool DetectDevices(out List<PriroraDeviceCommunication> devices)
        {
            FtdiDriver.FT_STATUS ftStatus;
            List<FtdiDriver.FT_DEVICE_LIST_INFO_NODE> ftDevices;
            ftStatus = FtdiDriver.GetDeviceList(out ftDevices);
            if (FtdiDriver.FT_STATUS.FT_OK != ftStatus)
            {
                TraceSource.TraceEvent(TraceEventType.Error, string.Format("Ftdi detection error: {0}", ftStatus));
                // On driver failure the list is null and the result is false, so callers must
                // check the return value before using devices.
                devices = null;
                return false;
            }

            // An empty driver list still returns true with an empty list.
            devices = new List<PriroraDeviceCommunication>();
            TraceSource.TraceEvent(TraceEventType.Verbose, "Found {0} devices", ftDevices.Count);
            foreach (FtdiDriver.FT_DEVICE_LIST_INFO_NODE device in ftDevices)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, string.Format("{0}", device));
                // Each driver node becomes one entry, in the order the driver returned them.
                devices.Add(FtdiDeviceCommunication.GetInstanceForDeviceNodeAndUpdate(device));
            }

            return true;
        }

        #endregion

        private static void RegisterCmdInterp()
        {
            CmdLevel cmdLevel = Singleton<Interp>.Instance.FindOrAddLevel("FTDI", "FTDI Library Diagnostics");
            cmdLevel.AddCmd(new Cmd(
                "LibraryVersion",
                "Show the library version",
                () => {
                    string result;
                    if (GetFtdiLibraryVersion(out result))
                    {
                        Console.WriteLine("Library version: " + result);
                    }
                    else
                    {
                        Console.WriteLine("Failed to get library version.");
                    }
                }));
            // Lambdas taking x ignore the parsed argument values.
            cmdLevel.AddCmd(new Cmd(
                "ListDevicesTest",
                "Shows information about ListDevices", 
                (x) => FtdiDriver.ListDevicesTest()));
            cmdLevel.AddCmd(new Cmd(
                "GetNumDevices",
                "Uses ListDevices to get the number of connected ftdi devices",
                () => {
                    uint numDevices;
                    if (FtdiDriver.GetNumDevices(out numDevices))
                    {
                        Console.WriteLine(string.Format("Ftdi driver detected {0} device(s).", numDevices));
                    }
                    else
                    {
                        Console.WriteLine("Ftdi driver failed to get number of devices.");
                    }
                }));
            cmdLevel.AddCmd(new Cmd(
                "ShowDetectorDiagnostics",
                "Writes diagnostics related to the device detection",
                (x) => FtdiDriver.WriteDiagnosticsDataToCommandLine()));
            cmdLevel.AddCmd(new Cmd(
                "StartNewDetectorDiagnostics",
                "Starts a new collection of Ftdi function timing diagnostics",
                (x) => FtdiDriver.StartNewDiagnosticsData()));
            cmdLevel.AddCmd(new Cmd(
                "DisableDetectorDiagnostics",
                "Disables and clears the Ftdi function timing diagnostics",
                (x) => FtdiDriver.DisableDiagnosticsData()));
            cmdLevel.AddCmd(new Cmd(
                "SetCheckDeviceNumInterval",
                "Sets the interval in milliseconds between checking how many devices there are",
                SetCheckDeviceNumIntervalCallback,
                new MandatoryArgument("CheckDeviceNumInterval", "Number of milliseconds to wait between checking the number of devices connected. Enter \"-1\" for infinite timeout.")));
        }

        public static void SetCheckDeviceNumInterval(int checkNumDeviceIntervalMs)
        {
            TraceSource.TraceEvent(TraceEventType.Information, string.Format("SetCheckDeviceNumInterval: Updating check devices interval. Was {0}ms, now {1}ms.", CheckNumDevicesIntervalInMs, checkNumDeviceIntervalMs));
            // Plain static write with no locking. A wait already in progress keeps its old
            // timeout, and the new value applies from the next WaitOne.
            CheckNumDevicesIntervalInMs = checkNumDeviceIntervalMs;
        }

        private static void SetCheckDeviceNumIntervalCallback(UserArgumentValues values)
        {
            int newCheckNumDeviceIntervalMsArgValue;
            if (false == values.GetInt32ValueForArgument("CheckDeviceNumInterval", out newCheckNumDeviceIntervalMsArgValue))
            {
                TraceSource.TraceEvent(TraceEventType.Warning, "SetCheckDeviceNumInterval: You must supply an integer value for the check devices interval.");
                return;
            }

            // -1 is allowed through as an infinite wait, and 0 makes the polling loop run without
            // pausing. Anything below -1 is replaced by the 1000 ms default. For example, -5
            // becomes 1000.
            if (newCheckNumDeviceIntervalMsArgValue < -1)
            {
                newCheckNumDeviceIntervalMsArgValue = DefaultCheckNumDevicesIntervalInMs;
                TraceSource.TraceEvent(TraceEventType.Warning, string.Format("SetCheckDeviceNumInterval: Received invalid value for milliseconds. Defaulting to {0}ms.", newCheckNumDeviceIntervalMsArgValue));
            }

            // The public setter stores whatever value it is given; only this callback
            // range-checks.
            SetCheckDeviceNumInterval(newCheckNumDeviceIntervalMsArgValue);
        }

        public void WriteDiagnosticsDataToCommandLine()
        {
            FtdiDriver.WriteDiagnosticsDataToCommandLine();
        }

        /// <summary>
        /// Begins a fresh collection of driver timing data, the same as the
        /// StartNewDetectorDiagnostics command.
        /// </summary>
        public void ResetDiagnosticsData()
        {
            FtdiDriver.StartNewDiagnosticsData();
        }
    }
}
