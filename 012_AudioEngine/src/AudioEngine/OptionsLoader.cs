/*
 * Tracks one slot of an external 051 card on a Blacklight port: its firmware file path, its
 * current and required versions, and the status shown through a ConditionStack. ExtractBuilder
 * takes each device status and picks the single or twin firmware set from DriveToken. It then
 * calls DisconnectStub, which chooses a status text, or resets the display when the slot has
 * nothing to show. A TeltanexInvoker created with this instance reads FullFilePath, CurrentVersion
 * and RequiredVersion when an update is requested, so those values reflect the last status handled
 * here.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.IODevice;


namespace AudioEngine
{
    /// <summary>
    /// Tracks the firmware version of one slot of an external 051 card on a Blacklight port.
    /// </summary>
    internal class OptionsLoader
    {
        private static readonly SeverityTraceSource dspTrace = new SeverityTraceSource("External051Card");
        private readonly ConditionStack updateVersionString;


        private string firmwareFileName;
        private uint currentVersion;
        private uint requiredVersion;
        private readonly int blacklightPortIndex;
        private readonly StoreService.MenuDesigner hwSlot;

        public OptionsLoader(int blacklightPortIndex, StoreService.MenuDesigner hwSlot)
        {
            // Port index and slot are set first because the TeltanexInvoker and ConditionStack
            // constructors read BlacklightPortIndex and CardIndex.
            this.blacklightPortIndex = blacklightPortIndex;
            this.hwSlot = hwSlot;
            new TeltanexInvoker(this);
            updateVersionString = new ConditionStack(this);
            // Starts with an empty version list, since the reset passes a current version of 0.
            TestEmulator();
        }



        public string FullFilePath
        {
            get
            {
                return firmwareFileName;
            }
            private set
            {
                firmwareFileName = value;
            }
        }

        public uint CurrentVersion
        {
            get
            {
                return currentVersion;
            }
            private set
            {
                currentVersion = value;
            }
        }

        public uint RequiredVersion
        {
            get
            {
                return requiredVersion;
            }
            private set
            {
                requiredVersion = value;
            }
        }

        public int BlacklightPortIndex
        {
            get
            {
                return blacklightPortIndex;
            }
        }

        public StoreService.MenuDesigner CardIndex
        {
            get
            {
                return hwSlot;
            }
        }

        /// <summary>
        /// Stores the current version, then picks the status. A required version of 0 means the
        /// update file is missing, equal versions mean up to date, and anything else offers the
        /// button-driven update with the update flag set. For example, required 12 and current 10
        /// flag an update; current 12 does not.
        /// </summary>
        public void DisconnectStub(string displayName, uint newCurrentVersion, uint newRequiredVersion)
        {
            CurrentVersion = newCurrentVersion;
            if (newRequiredVersion == 0)
            {
                updateVersionString.RemoveStub(displayName, CurrentVersion, newRequiredVersion, "Error: Missing update file", false);
                return;
            }

            if (CurrentVersion == newRequiredVersion)
            {
                updateVersionString.RemoveStub(displayName, CurrentVersion, newRequiredVersion, "Up to date", false);
                return;
            }

            updateVersionString.RemoveStub(displayName, CurrentVersion, newRequiredVersion, "Press and hold button to start update (refer to install notes)", true);
        }

        internal void TestEmulator()
        {
            updateVersionString.ToggleWindow();
        }

        public void ExtractBuilder(BlacklightDeviceStatus statusIn)
        {
            switch (statusIn.DeviceType)
            {
                // The path and required version from the last Single or Twin status are kept; only
                // the display is reset.
                case BlacklightDeviceType.None:
                    TestEmulator();
                    break;

                // A single card uses the 051 firmware, and only slot 1 shows a version, taken from
                // LowerVer; slot 2 is reset.
                case BlacklightDeviceType.Single:
                    FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, DriveToken.firmware051Dir, DriveToken.firmwareFileName);
                    RequiredVersion = DriveToken.RequiredVersion051;
                    switch (CardIndex)
                    {
                        case StoreService.MenuDesigner.HwSlot1:
                            DisconnectStub(string.Format("BLII/MADI Concentrator 051 Card {0}", BlacklightPortIndex), statusIn.LowerVer, RequiredVersion);
                            break;

                        case StoreService.MenuDesigner.HwSlot2:
                            TestEmulator();
                            break;
                    }
                    break;

                // A twin card uses the twin firmware. Slot 1 reads LowerVer and slot 2 reads
                // UpperVer, and port 2 yields names ending "Card 2a" and "Card 2b".
                case BlacklightDeviceType.Twin:
                    FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, DriveToken.firmware051TwinDir, DriveToken.firmware051TwinFileName);
                    RequiredVersion = DriveToken.RequiredVersion051Twin;

                    switch (CardIndex)
                    {
                        case StoreService.MenuDesigner.HwSlot1:
                            DisconnectStub(string.Format("BLII/MADI Concentrator 051 Card {0}a", BlacklightPortIndex), statusIn.LowerVer, RequiredVersion);
                            break;

                        case StoreService.MenuDesigner.HwSlot2:
                            DisconnectStub(string.Format("BLII/MADI Concentrator 051 Card {0}b", BlacklightPortIndex), statusIn.UpperVer, RequiredVersion);
                            break;
                    }
                    break;

                default:
                    dspTrace.TraceEvent(TraceEventType.Information, 0, string.Format("SetDeviceType - ResetCurrentVersion as we don't handle {0}", statusIn.DeviceType));
                    TestEmulator();
                    break;
            }
        }
    }
}
