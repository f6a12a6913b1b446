/*
 * Base class for connected tile devices. It adds a tile type to the device's console output,
 * string form and value events, and implements firmware handling for a single main module.
 * GetFirmwareVersions reads one required version per module index. TransmitFirmwareDataToDevice
 * streams the image in 128-byte blocks, resending a block whenever the device answers
 * unexpectedly. PrepareTileForFirmwareUpdate sends a save command and then waits one second for
 * the device to write flash.
 */
using System;
using PRIRORA.Diagnostics.Timing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.DeviceManagement;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using TileType = PRIRORA.NetworkTypes.TileType;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Represents a tile that has already been connected.
    /// </summary>
    public abstract class Tile : PriroraDevice
    {
        protected const byte MainModuleIndex = 0;
        private const ushort SyncObject = 0x1234;
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource(nameof(Tile));

        private readonly TileType tileType;

        protected Tile(int tileId, TileType tileType, TileManager tileManager, double defaultRedScalingFactor = 1.0, double defaultGreenScalingFactor = 1.0, double defaultBlueScalingFactor = 1.0) : base(tileId, tileManager, defaultRedScalingFactor, defaultGreenScalingFactor, defaultBlueScalingFactor)
        {
            this.tileType = tileType;
        }

        #region Properties

        /// <summary>
        /// The type of the tile.
        /// </summary>
        public TileType TileType { get { return tileType; } }
        #endregion

        #region Public Methods

        public override void Show(string preamble)
        {
            Console.WriteLine(preamble + "Tile info for serial: " + Serial);
            Console.WriteLine($"{preamble}  Tile Type: {TileType}");
            base.Show(preamble);
        }
        #endregion

        #region Protected Methods
        protected override void FillTileValueEventArgs(NetworkTypes.TileValueEventArgs tvea)
        {
            base.FillTileValueEventArgs(tvea);
            // Base fields are filled first, then the tile type is added on top.
            tvea.TileType = TileType;
        }

        public override string ToString()
        {
            // TileId is formatted as four lowercase hex digits, so a tile with id 26 reads as
            // "0x001a" followed by its type description in brackets.
            return string.Format("0x{0:x4} ({1})", TileId, TileType.ToDescription());
        }

        /// <summary>
        /// Reads the firmware files for this tile and returns the version number as found.
        /// </summary>
        protected override SortedDictionary<byte, uint> GetFirmwareVersions()
        {
            var result = new SortedDictionary<byte, uint>();
            // FirmwareModuleIndexes holds only MainModuleIndex, so the result has a single entry
            // keyed 0.
            foreach (var moduleIndex in FirmwareModuleIndexes)
            {
                string firmwareFile;
                if (!TryGetTileFirmwareFilename(moduleIndex, out firmwareFile))
                {
                    Logger.TraceEvent(TraceEventType.Warning, $"Failed to get tile firmware filename for module {moduleIndex}");
                }

                uint version = ReadRequiredVersion(firmwareFile);
                result[moduleIndex] = version;
            }

            return result;
        }

        protected override sealed string FirmwareVersionSearchKey
        {
            get { return "This is the software version "; }
        }

        protected override sealed List<byte> FirmwareModuleIndexes
        {
            // A new list is built on every read, so callers cannot alter the module set through
            // it.
            get { return new List<byte> {MainModuleIndex}; }
        }

        protected override bool ModuleIndexIsMainModule(byte moduleIndex)
        {
            return moduleIndex == MainModuleIndex;
        }

        protected override byte[] GetFirmwareDataFromFirmwareFile(byte[] firmwareData)
        {
            return firmwareData;
        }

        protected sealed override bool PrepareTileForFirmwareUpdate(PriroraDeviceProtocol priroraDeviceConnection, byte moduleIndex)
        {
            PriroraAssert.Assert(IsValidModuleIndex(moduleIndex), "TransmitFirmwareStartToTile was provided an invalid moduleIndex");
            var deviceId = priroraDeviceConnection.DeviceCommunication.Identifier;
            TxMessage msg = null;
            try
            {
                Logger.TraceEvent(TraceEventType.Information, 0, $"Sending firmware checksum for module {moduleIndex}");
                // The save command carries no payload; the message is taken from a pool and must
                // be handed back.
                msg = TxMessage.Allocate(DeviceManagement.MessageCodes.USB_SAVE_DOWNLOAD_CMD);
                msg.End();
                if (!priroraDeviceConnection.Send(msg))
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Unable to send save firmware command to tile with device ID " + deviceId + ".");
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"FinaliseFirmwareUpdate threw exception trying to send firmware checksum for {deviceId}. Exception {e}");
                return false;
            }
            finally
            {
                // This runs on success, failure and exception alike, so the message is always
                // returned and the one-second flash wait always happens, even when the method
                // returns false.
                if (msg != null)
                {
                    TxMessage.Return(msg);
                }
                Thread.Sleep(1000); // Allow the device to save to flash
            }
            return true;
        }
        /// <summary>
        /// Transmits the supplied firmware data to the given device.
        /// </summary>
        protected override void TransmitFirmwareDataToDevice(PriroraDeviceProtocol priroraDeviceConnection, byte[] firmwareData)
        {
            UsingStopwatch.UsingStopwatchData timing = new UsingStopwatch.UsingStopwatchData(1);
            PriroraAssert.Assert(priroraDeviceConnection != null, $"{nameof(TransmitFirmwareDataToDevice)} was provided null {nameof(priroraDeviceConnection)}");
            PriroraAssert.Assert(priroraDeviceConnection.DeviceCommunication != null, $"{nameof(TransmitFirmwareDataToDevice)} was provided null {nameof(priroraDeviceConnection)}.DeviceCommunication");
            PriroraAssert.Assert(priroraDeviceConnection.DeviceCommunication.Identifier != null, $"{nameof(TransmitFirmwareDataToDevice)} was provided null DeviceCommunication Identifier");
            var deviceId = priroraDeviceConnection.DeviceCommunication.Identifier;

            var index = 0;
            var remaining = firmwareData.Length;

            int numErrorRetries = 0;
            int blockNumber = 0;

            // Ceiling division into 128-byte blocks: for a 300-byte image, (300 + 127) / 128 = 3
            // blocks of 128, 128 and 44 bytes.
            var totalBlocks = (firmwareData.Length + 128 - 1) / 128;

            while (remaining > 0)
            {
                PRIRORA.TempestSerialProtocol.TxMessage msg = TxMessage.Allocate(DeviceManagement.MessageCodes.USB_SEND_BLOCK_CMD);
                var numberToSend = remaining < 128 ? remaining : 128;
                // Each block carries its byte offset in the image, its length and then the data.
                msg.AddInt(index);
                msg.AddInt(numberToSend);
                // numberToSend never exceeds 128, so the byte cast keeps its value.
                msg.AddBuffer(firmwareData, index, (byte)numberToSend);
                msg.End();

                // Offset and remaining count are advanced before sending, so a resend reuses the
                // same built message and does not re-read the image.
                index += numberToSend;
                remaining -= numberToSend;

                bool doRetransmit;
                do
                {
                    doRetransmit = false;
                    Logger.TraceEvent(TraceEventType.Verbose, 0, $"Transmitting block {blockNumber} of {totalBlocks} to device {deviceId}");
                    using (new UsingStopwatch("Firmware Block Transfer", timing))
                    {
                        // A failed send ends the whole transfer with an exception after the pooled
                        // message is returned.
                        if (!priroraDeviceConnection.Send(msg))
                        {
                            TxMessage.Return(msg);
                            throw (new InvalidOperationException($"Unable to send firmware block {blockNumber} of {totalBlocks} to tile with device ID {deviceId}"));
                        }
                    }

                    // Any unread bytes after a send are taken as an error reply: one message is
                    // read with a 1000 timeout, logged, and the same block is sent again.
                    if (priroraDeviceConnection.DeviceCommunication.NumRxBytes > 0)
                    {
                        Logger.TraceEvent(TraceEventType.Warning, 0, "Device " + deviceId + " transmitted unexpected data.");
                        var response = priroraDeviceConnection.Receive(1000);
                        if (response != null)
                        {
                            Logger.TraceEvent(TraceEventType.Warning, 0, $"Device {deviceId} unexpected message {response}");
                        }
                        RxMessage.Return(response);
                        // This count is never reset between blocks, so five errors anywhere in the
                        // image, not per block, abort the transfer.
                        numErrorRetries++;

                        doRetransmit = true;
                        if (numErrorRetries >= 5)
                        {
                            TxMessage.Return(msg);
                            throw (new InvalidOperationException("Device " + deviceId + " exceeded maximum number of firmware transmission errors"));
                        }
                        // In a do-while, continue jumps to the loop condition, which is now true,
                        // so the block is resent.
                        continue;
                    }
                    // Only a block sent without an error reply advances the block number used in
                    // the log messages.
                    blockNumber++;
                } while (doRetransmit);

                TxMessage.Return(msg);
            }
            // Block transfer timings are logged only after every block has gone out; an exception
            // skips this summary.
            Logger.TraceEvent(TraceEventType.Information, 0, "Firmware block transfer info : " + timing.ToAvgMinMaxAndCountString() + Environment.NewLine + timing.ToDetailedTimingString());
        }
        #endregion
    }
}
