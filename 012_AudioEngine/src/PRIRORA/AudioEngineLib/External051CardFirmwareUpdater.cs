namespace PRIRORA.AudioEngineLib
{
    #region Initial using block

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Severity;

    using PRIRORA.UtilsLib;

    #endregion Initial using block

    /// <summary>
    /// This class controls the external 051 card firmware update process.
    /// </summary>
    public static class External051CardFirmwareUpdater
    {
        /// <summary>
        /// Trace severity.
        /// </summary>
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("External051CardFirmwareUpdater", System.Diagnostics.SourceLevels.Verbose);

        /// <summary>
        /// Performs an update of the external 051 card firmware.
        /// </summary>
        /// <param name="updateProgress">Delegate to report update progress.</param>
        /// <param name="cardIndex">Which external 051 card to update.</param>
        /// <param name="fullFilePath">Full file path of the new firmware file.</param>
        /// <param name="currentVersion">The current version of the firmware.</param>
        /// <param name="requiredVersion">The required version of the firmware.</param>
        /// <returns>True if update starts successfully.</returns>
        public static bool DoUpdate(
            UpdateProgress updateProgress,
            int cardIndex,
            string fullFilePath,
            uint currentVersion,
            uint requiredVersion)
        {
            bool success = true;

            // The token goes from 0 to 1 here and back to 0 when Update ends. Nothing else may
            // change it, or updates stop starting.
            if (Interlocked.CompareExchange(ref global::AudioEngine.AddinSerializer.nameToken, 1, 0) == 0)
            {
                // Background thread, so an update in progress does not keep the process alive at
                // exit.
                Thread thread = new Thread(() => External051CardFirmwareUpdater.Update(updateProgress, cardIndex, fullFilePath, currentVersion, requiredVersion)) { IsBackground = true, Name = "External 051 Card Firmware Update" };
                thread.Start();
                ThreadManager.Add(thread);
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Update the external 051 card firmware in a thread of its own. Report progress with delegate (supplied parameter).
        /// </summary>
        /// <param name="updateProgress">Delegate to report update progress.</param>
        /// <param name="cardIndex">The external 051 card to update.</param>
        /// <param name="fullFilePath">Full file path of the new firmware file.</param>
        /// <param name="currentVersion">The current version of the firmware.</param>
        /// <param name="requiredVersion">The required version of the firmware.</param>
        private static void Update(
            UpdateProgress updateProgress,
            int cardIndex,
            string fullFilePath,
            uint currentVersion,
            uint requiredVersion)
        {
            ThreadManager.Add((string)null);
            try
            {
                updateProgress(true, "Starting firmware update of external 051 card", 0);

                // Select the USB cable port to be programmed.
                string requiredCablePort = External051CardFirmwareUpdater.FindUsbCablePortName();

                External051CardFirmwareUpdater.Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Writing new external 051 card firmware to card=" + cardIndex + ": current version=" + currentVersion + ", required version=" + requiredVersion);
                updateProgress(true, "Updating firmware of external 051 card", 50);

                // Write external card firmware programming file to flash memory on external card.
                if (global::AudioEngine.UsbBlasterDriver.SortVector(requiredCablePort, fullFilePath))
                {
                    External051CardFirmwareUpdater.Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Update of external 051 card firmware finished.");
                    updateProgress(false, "Firmware update of external 051 card finished", 100);
                }
                else
                {
                    External051CardFirmwareUpdater.Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Update of external 051 card firmware failed.");
                    updateProgress(false, "Firmware update of external 051 card failed - programming error", 0);
                }
            }
            catch (UsbBlaster.CableException ex)
            {
                External051CardFirmwareUpdater.Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Update of external 051 card firmware failed with: {0}", ex.Message);
                updateProgress(false, "Firmware update of external 051 card failed - cable not found", 0);
            }
            catch (Exception ex)
            {
                External051CardFirmwareUpdater.Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Update of external 051 card firmware failed with: {0}", ex.Message);
                updateProgress(false, "Firmware update of external 051 card failed", 0);
            }
            finally
            {
                // Allow subsequent updates.
                Interlocked.Decrement(ref global::AudioEngine.AddinSerializer.nameToken);
            }
        }

        /// <summary>
        /// Throws CableException unless exactly one cable with no attached device is found. Zero or
        /// several such cables stop the update before programming.
        /// </summary>
        private static string FindUsbCablePortName()
        {
            // Get dictionary of cables names (and devices names attached to them) found by the programming tool.
            Dictionary<string, List<string>> cables;
            if (!global::AudioEngine.UsbBlasterDriver.CleanAspect(out cables))
            {
                throw new UsbBlaster.CableException("Could not read USB Blaster info.");
            }

            // The program tool can take 4 seconds before it finds the ports. So wait 5 seconds.
            Thread.Sleep(5000);

            // For all the cable names located, get only the one with no device attached to it (ie. the blaster cable).
            List<KeyValuePair<string, List<string>>> blasterCables =
                cables.Where(pair => pair.Value.Count == 0).ToList();

            if (blasterCables.Count == 1)
            {
                return blasterCables[0].Key;
            }

            throw new UsbBlaster.CableException(string.Format("Found {0} cables with no devices. Expecting 1.", blasterCables.Count));
        }

        /// <summary>
        /// Delegate type for reporting progress on update.
        /// </summary>
        /// <param name="updateInProgress">True if still updating, false if update completed.</param>
        /// <param name="message">User message string to describe progress.</param>
        /// <param name="percentageProgress">Percentage progress.</param>
        public delegate void UpdateProgress(bool updateInProgress, string message, int percentageProgress);
    }
}
