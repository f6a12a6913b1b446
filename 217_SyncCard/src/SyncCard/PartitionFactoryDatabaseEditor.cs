using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.SerialFramework;
using PRIRORA.SyncCardInterface;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;

namespace SyncCard
{
	// class containing:
	// 1) hardware interface functions
	// 2) processing of the receipt of messages from hardware and generation of appropriate events.

	#region Sync card
	///<summary>
	///<para class="sslclass">PartitionFactoryDatabaseEditor</para>
	///</summary>
	///<remarks>
	/// <para>Used to administer the sync card: status, reset, firmware update and received messages.</para>
	///</remarks>
	///
	internal class PartitionFactoryDatabaseEditor : DatabaseInfoDatabaseEditor, IProvidesPortComms
	{
		#region Protected declarations

		protected static readonly SeverityTraceSource outputID = new SeverityTraceSource("SyncCard");
		protected static readonly SeverityTraceSource firstLog = new SeverityTraceSource("SyncCard(info)", SourceLevels.Information);
		#endregion

		private GpioPort gpioPort;
		private MidiPort midiPort;
		private TimecodePort timecodePort;

		/// <summary>
		/// All three ports are created here with this object as their owner, so the property
		/// getters below never see null after construction.
		/// </summary>
		public PartitionFactoryDatabaseEditor(string name)
			: base(name)
		{
			AddEmulator = new GpioPort(this);
			UpdateMenuItem = new MidiPort(this);
			ReducePlugin = new TimecodePort(this);
		}
		#region Properties
		
		internal GpioPort AddEmulator
		{
			get
			{
				// Asserts that the port was not replaced with null through the setter.
				PriroraAssert.Assert(gpioPort != null);
				return gpioPort;
			}
			set
			{
				gpioPort = value;
			}
		}
		
		public MidiPort UpdateMenuItem
		{
			get
			{
				PriroraAssert.Assert(midiPort != null);

				return midiPort;
			}
			set
			{
				midiPort = value;
			}
		}
		
		public TimecodePort ReducePlugin
		{
			get
			{
				PriroraAssert.Assert(timecodePort != null);

				return timecodePort;
			}
			set
			{
				timecodePort = value;
			}
		}
		#endregion

		public override void SaveTreeNode(string indent)
		{
			base.SaveTreeNode(indent);

			Console.WriteLine($"{indent}Timecode port:");
			ReducePlugin.Show(indent + "  ");

			Console.WriteLine($"{indent}Midi port:");
			UpdateMenuItem.Show(indent + "  ");

			Console.WriteLine($"{indent}GPIO port:");
			AddEmulator.Show(indent + "  ");
		}


		public void SortPartition()
		{
			nextContainer.SortStore();
		}

		#region IProvidesPortComms Members

		/// <summary>
		/// Returns false without sending while firmware is being updated or the card is offline. A
		/// null message is rejected before the lock is taken.
		/// </summary>
		public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
		{
			if (messageToSend == null)
			{
				throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
			}

			lock (captionEnabled)
			{
				if (uriAvailable)
				{
					return false;
				}
				return BuildDialog && nextContainer.Send(messageToSend);
			}
		}

		/// <summary>
		/// Same gate as SendMessageToHardware, but the send waits for the card's acknowledgement.
		/// </summary>
		bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
		{
			if (messageToSend == null)
			{
				throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
			}

			lock (captionEnabled)
			{
				if (uriAvailable)
				{
					return false;
				}
				return BuildDialog && nextContainer.JoinTreeNode(messageToSend);
			}
		}

		/// <summary>
		/// Returns null both when blocked by a firmware update and when the card is offline, so
		/// callers cannot tell these apart from a missing reply.
		/// </summary>
		SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte expectedResponse)
		{
			if (messageToSend == null)
			{
				throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
			}

			lock (captionEnabled)
			{
				if (uriAvailable)
				{
					return null;
				}
				if (BuildDialog == false)
				{
					return null;
				}
				return nextContainer.SearchStream(messageToSend, expectedResponse);
			}
		}
		#endregion

		#region Start up procedures

		/// <summary>
		/// Runs entirely under captionEnabled. nextContainer must be set first, because every query
		/// below goes through it. The handlers are registered only after the synchronous version
		/// queries. WarnOnUnhandledMessage is switched on only once all codes have handlers.
		/// </summary>
		internal void GeneratePage(AddinEventArgsDatabaseEditor connection, string cardName)
		{
			lock (captionEnabled)
			{
				this.nextContainer = connection;
				activeManager = cardName;

				firstLog.TraceEvent(TraceEventType.Information, 0, "Connecting to sync card " + DetachProcess);

				AddEmulator.RequestGpiData(false);

				// Both firmware updaters get the versions read at connect time. A value of 0 means
				// the card was not online or gave no reply.
				SyncCardManager.Instance.SyncCardFirmwareUpdater.SortStream = EnableDeployment();
				SyncCardManager.Instance.SyncCardCoreFirmwareUpdater.EnableQueue = RequestCoreStatusVersion();

				ReducePlugin.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);

				// Maps each reply code from the card to its handler. Codes 0x8C, 0x8E, 0x8F and
				// 0x92 get no handler here.
				connection.CleanLine(0x80, ProcessCurrentMainStatus);
				connection.CleanLine(0x81, ProcessConfigData);
				connection.CleanLine(0x82, AddEmulator.ProcessGpioData);
				connection.CleanLine(0x83, ReducePlugin.CopyWindow);
				connection.CleanLine(0x84, ReducePlugin.AddEmulator);
				connection.CleanLine(0x85, ReducePlugin.UpdateMenuItem);
				connection.CleanLine(0x86, ReducePlugin.ReducePlugin);
				connection.CleanLine(0x87, ProcessLastErrorMessage);
				connection.CleanLine(0x88, ReducePlugin.SortPartition);
				connection.CleanLine(0x89, ReducePlugin.GeneratePage);
				connection.CleanLine(0x8A, UpdateMenuItem.TestEmulator);
				connection.CleanLine(0x8B, ProcessGeneralStatusData);
				connection.CleanLine(0x8D, UpdateMenuItem.DisconnectStub);
				connection.CleanLine(0x90, ReducePlugin.ReplaceResource);
				connection.CleanLine(0x91, ProcessHardwareResetRx);
				connection.CleanLine(0x93, ReducePlugin.ExitProcess);
				connection.CleanLine(0xF0, ProcessCurrentCoreStatus);
				connection.CleanLine(0xFF, ProcessTptkMessage);
				connection.WarnOnUnhandledMessage = true;
				// The default timecode source is sent last, after all reply handlers are in place.
				ReducePlugin.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Brings the card into main program mode, where main and core status are 0x02. It may
		/// reset the card up to twice. It returns false when the card still does not report 0x02. A
		/// status of 0xff means there was no reply at all.
		/// </summary>
		internal static bool ExitProcess(AddinEventArgsDatabaseEditor connection)
		{
			// See if the card is in download mode
			outputID.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
			byte status = RequestCoreStatusStatus(connection);

			// If in download mode - reset to get to main program
			if (status == 0x02)
			{
				outputID.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at startup.");
				if (ResetCard(connection) == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
					return false;
				}
				Thread.Sleep(1000);
			}

			// Enable main program if not in download mode
			status = RequestCoreStatusStatus(connection);
			// 0x00 is taken as download mode. Any other value besides 0x02 is logged as an error,
			// and enabling main program mode is still tried.
			if (status != 0x02)
			{
				outputID.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Card in mode {status} not main program. Trying to enter main program mode.");

				if (status != 0x00)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card in mode {status} when discovered.");
				}
				// A failure here is not final. The status stays at its old value, so the reset
				// path below runs.
				if (!EnableMainProgram(connection))
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
				}
				else
				{

					status = RequestCoreStatusStatus(connection);
					outputID.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Status is {status} after enabling main program mode.");
				}

			}
			// If didn't manage to get back to main program mode - try resetting card
			if (status != 0x02)
			{
				outputID.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Resetting card as not in main program mode (in mode {status}).");
				if (ResetCard(connection) == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
					return false;
				}
				Thread.Sleep(1000);

				outputID.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
				if (EnableMainProgram(connection) == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");
					return false;
				}

				status = RequestCoreStatusStatus(connection);
				if (status != 0x02)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card not in Main Program mode after reset. Mode is {status}");
					return false;
				}
			}

			// Get the main status so the hardware is ready for tTPTK messages
			outputID.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");

			// The main status request also readies the card for TPTK (0xFF) messages. It returns
			// 0xff when the firmware is updating or the card gives no reply.
			if (RequestMainStatusStatus(connection) != 0x02)
			{
				outputID.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
				return false;
			}
			outputID.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
			return true;
		}




		#endregion
		#region Firmware Updates

		///<summary>
		///<para class="sslmethod">EnterFirmwareUpdateMode ()</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">bool</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">Puts the card into firmware update mode as a precursor to reprogramming it</para>
		///
		///</remarks>
		///
		private bool EnterFirmwareUpdateMode()
		{
			// Entering update mode resets the card and sets uriAvailable. After that,
			// SendMessageToHardware returns false and the two explicit interface methods return
			// false or null, until FinishProgramDownload clears the flag or the download mode
			// request fails.
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Card not online.");
					return false;
				}

				//Stop incoming emulator messages getting picked up
				EditTeltanex();
				// The flag is set after the reset request and before the 2 second wait, so no
				// other sender can get in while packets already on the wire are discarded.
				uriAvailable = true;
				nextContainer.RegisterEmulator();
				//Allow some time for any emulator messages carried in the same packet to be discarded
				Thread.Sleep(2000);

				var query = SyncCardTxMessage.Allocate(0x72);
				query.End();
				// If on XP a lot of these sends take 2 attempts to work successfully,
				// so need to use default retry so that the next attempt does not fail.
				var response = nextContainer.SearchStream(query, 0xff);
				SyncCardTxMessage.Return(query);

				if (response != null)
				{
					bool accepted = response.PayloadBuffer != null && response.PayloadLength != 0 && response.PayloadBuffer[0] == 0x01;
					SyncCardRxMessage.Return(response);
					if (accepted)
					{
						return true;
					}
					outputID.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
				}
				else
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
				}
				nextContainer.PrintPane();
				uriAvailable = false;
				ReplaceDeployment();
				return false;
			}
		}

		///<summary>
		///<para class="sslmethod">FinishProgramDownload ()</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">bool</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">Informs the hardware that the programming file is complete and automatically resets
		/// the hard to put it back into daily operation</para>
		///</remarks>
		///
		private bool FinishProgramDownload()
		{
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Card not online.");
					return false;
				}

				// A missing 0xf0 reply makes the result false, but the steps after it still run,
				// so the card is never left in update mode.
				bool success = false;
				var query = SyncCardTxMessage.Allocate(0x74);
				query.End();
				var response = nextContainer.SearchStream(query, 0xf0);
				SyncCardTxMessage.Return(query);

				if (response != null)
				{
					// The core status payload is a 2-byte big-endian revision, then a 2-byte build
					// date, then a status byte, in that order.
					ushort revision = response.GetUShortBigEndian();
					ushort builddate = response.GetUShortBigEndian();
					byte status = response.GetByte();
					SyncCardRxMessage.Return(response);
					outputID.TraceEvent(TraceEventType.Information, 0, "FinishProgramDownload: Core status after download for "
						+ $"{nextContainer.Serial}: Revision:{revision:x} Build date:{builddate:x}"
						+ $" Status:{status:x}");
					success = true;
				}

				// uriAvailable is cleared before main program mode is enabled, so ordinary traffic
				// can resume afterwards.
				nextContainer.PrintPane();
				uriAvailable = false;
				ReplaceDeployment();
				return success;
			}
		}

		///<summary>
		///<para class="sslmethod">GenerateProject (string fileName, EventHandler progressHandler)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">bool</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">Allows the hardware to be reprogrammed.
		/// <para>Programming requires a wait of between 10ms and 15ms per packet sent so this method can take 1 minute or more to program (hence this feature should be used adn the background programming queue and not as part of the daily operation the software performs)</para>
		///</para></remarks>
		///
		internal bool GenerateProject(string fileName, EventHandler<DirectoryInfoDatabaseEditor> progressHandler)
		{
			// The lock is held for the whole transfer, so all other card commands on this object
			// wait until programming finishes.
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Card not online.");
					return false;
				}

				PartitionFactoryDatabaseEditor.firstLog.TraceEvent(TraceEventType.Information, 0, $"SyncCard: FirmwareUpdate: Starting update firmware from file \"{fileName}\"");

				byte[] fileData;
				try
				{
					fileData = File.ReadAllBytes(fileName);
				}
				catch (Exception e)
				{
					PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Reading firmware file failed with {e}");
					return false;
				}
				bool success = false;
				PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Information, 0,
					$"FirmwareUpdate: Read in {fileData.Length} bytes");

				// 0x20000 is 131072 bytes (128 KiB). Files larger than this are rejected before
				// the card is touched. A zero-length file sends no data packets and goes straight
				// to FinishProgramDownload.
				if (fileData.Length <= 0x20000)
				{
					PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Information, 0,
						"FirmwareUpdate: The firmware looks OK");

					if (EnterFirmwareUpdateMode())
					{
						PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Information, 0,
							"FirmwareUpdate: Entered download mode OK... Sending data...");

						int bytesSent = 0;
						bool acksOk = true;

						while (bytesSent < fileData.Length)
						{
							// The file is sent in packets of at most 16 bytes. For example, a
							// 40-byte file goes as 16, 16 and 8, and the last packet is the
							// remainder.
							int thisPacketSize = fileData.Length - bytesSent;
							if (thisPacketSize > 16)
							{
								thisPacketSize = 16;
							}
							var command = SyncCardTxMessage.Allocate(0x73);
							// The cast to byte holds, because thisPacketSize never exceeds 16.
							command.AddBuffer(fileData, bytesSent, (byte)thisPacketSize);
							command.End();
							PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Verbose, 0, $"FirmwareUpdate: Send data position:{bytesSent} length:{thisPacketSize}" + $" data:{command}");
							int stopTime = Environment.TickCount;
							// Each 0x73 data packet waits for a 0xff acknowledgement. An ack that
							// is missing, empty or not 0x01 is logged, stops the loop and fails
							// the update.
							var response = nextContainer.SearchStream(command, 0xff);
							SyncCardTxMessage.Return(command);

							if (response == null)
							{
								PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Failed to get data ack at position:{bytesSent}" + $" length:{thisPacketSize}");
								acksOk = false;
							}
							else if (response.PayloadLength == 0)
							{
								PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Got empty data ack at position:{bytesSent} " + $"length:{thisPacketSize}");
								acksOk = false;
							}
							else if (response.PayloadBuffer[0] != 0x01)
							{
								PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Error, 0,
									"FirmwareUpdate: Unexpected data ack value:"
									+ $"{response.PayloadBuffer[0]:x} at position:{bytesSent} "
									+ $"length:{thisPacketSize}");
								acksOk = false;
							}
							else if (response.PayloadBuffer[0] == 0x01)
							{
								PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Verbose, 0,
									$"FirmwareUpdate: Got ack for position:{bytesSent}" +
									$" length:{thisPacketSize} after {Environment.TickCount - stopTime}");
							}
							if (response != null)
							{
								SyncCardRxMessage.Return(response);
							}

							if (!acksOk)
							{
								break;
							}

							bytesSent += thisPacketSize;
							if (progressHandler != null)
							{
								// The float division avoids integer truncation. For example, 40
								// bytes gives 40, 80 and then 100 percent. The handler runs on
								// this thread with the lock still held.
								progressHandler(this, new DirectoryInfoDatabaseEditor { ProgressPercent = (int)(((float)bytesSent / fileData.Length) * 100) });
							}

							// Each packet waits at least 10 ms. For a full 131072-byte file that
							// is 8192 packets, so at least about 82 s of sleeping alone.
							Thread.Sleep(10);
						}
						PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");

						// Only reached after EnterFirmwareUpdateMode succeeded. The result
						// needs every data ack and the final 0x74 exchange to succeed.
						success = FinishProgramDownload() && acksOk;
						if (success)
						{
							PartitionFactoryDatabaseEditor.firstLog.TraceEvent(TraceEventType.Information, 0,
								"FirmwareUpdate: Programming finished OK.");
						}
						else
						{
							PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Error, 0,
								"FirmwareUpdate: Programming failed to finish...");
						}
					}
					else
					{
						PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Error, 0,
							"FirmwareUpdate: Failed to put card into download mode.");
					}
				}
				else
				{
					PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Error, 0,
						"FirmwareUpdate: Firmware longer than 128k so not programming...");
				}
				return success;
			}
		}



		#endregion
		#region Hardware control methods

		///<summary>
		///<para class="sslmethod">RequestMainStatus (AddinEventArgsDatabaseEditor connection,</para>
		///	<para class="sslmethodparameters">out ushort revision,</para>
		///	<para class="sslmethodparameters">out ushort buildDate,</para>
		///<para class="sslmethodparameters">out byte mainStatus)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">bool</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">Gets the main program status from the hardware.
		/// <para>Which includes the main program revision, build date and main program status - which is 0x02 if in main program mode.</para>
		///</para></remarks>
		///
		#region Current main status methods
		private static bool RequestMainStatus(AddinEventArgsDatabaseEditor connection, out ushort revision, out ushort buildDate, out byte mainStatus)
		{
			// No query is sent while the connection reports InsertView. In that case the outputs
			// get the failure values below.
			if (connection.InsertView == false)
			{
				var query = SyncCardTxMessage.Allocate(0x20);
				query.End();
				SyncCardRxMessage result = connection.SearchStream(query, 0x80);
				SyncCardTxMessage.Return(query);

				if (result != null)
				{
					revision = result.GetUShortBigEndian();
					buildDate = result.GetUShortBigEndian();
					mainStatus = result.GetByte();
					SyncCardRxMessage.Return(result);
					return true;
				}
			}
			// A main status of 0xff marks "no answer". Callers compare against 0x02, so 0xff never
			// passes as main program mode.
			revision = 0;
			buildDate = 0;
			mainStatus = 0xff;
			return false;
		}

		///<summary>
		/// <para class="sslmethod">RequestMainStatusStatus()</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">byte</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">Gets the main program status from the hardware - a simple method that just returns the main status.</para>
		///</remarks>
		///
		private static byte RequestMainStatusStatus(AddinEventArgsDatabaseEditor connection)
		{
			ushort version, buildDate;
			byte status;
			if (RequestMainStatus(connection, out version, out buildDate, out status))
			{
				return status;
			}
			// 0xff is returned on failure, the same value RequestMainStatus writes into
			// mainStatus.
			return 0xff;
		}

		/// <summary>
		/// Returns the main program revision, or 0 when the card is offline or gives no reply.
		/// </summary>
		public ushort EnableDeployment()
		{
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Card not online.");
					return 0;
				}

				ushort version, revision;
				byte status;
				if (RequestMainStatus(nextContainer, out version, out revision, out status))
				{
					return version;
				}
				return 0;
			}
		}

		///<summary>
		/// <para class="sslmethod">SortXmlFile()</para>
		///</summary>
		///<returns>
		/// <para class="sslmethod">n/a</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">Gets main status details and prints them to the console.
		///<para>Includes firmware version and status - i.e. whether in download mode (0) or main program mode (2)</para></para>
		///</remarks>
		///
		public void SortXmlFile()
		{
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Card not online.");
					return;
				}

				ushort version, revision;
				byte status;
				if (RequestMainStatus(nextContainer, out version, out revision, out status))
				{
					Console.WriteLine($"GetMainStatus for {nextContainer.Serial}: Rev 0x{version:x4} Build 0x{revision:x4} Status 0x{status:x2}");
				}
			}
		}
		#endregion

		#region Current core status

		///<summary>
		///<para class="sslmethod">RequestCoreStatus (AddinEventArgsDatabaseEditor connection,</para>
		///	<para class="sslmethodparameters">out ushort revision,</para>
		///	<para class="sslmethodparameters">out ushort buildDate,</para>
		///<para class="sslmethodparameters">out byte coreStatus)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">bool</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">Gets the core program status from the hardware.
		/// <para>Which includes the main program revision, build date and main program status - which is 0x02 if in main program mode.</para>
		///</para></remarks>
		///
		private static bool RequestCoreStatus(AddinEventArgsDatabaseEditor connection, out ushort revision, out ushort buildDate, out byte coreStatus)
		{
			// The outputs start at zero, so a failed request leaves coreStatus at 0.
			// RequestCoreStatusStatus therefore reports failure as 0xff, not 0.
			revision = 0;
			buildDate = 0;
			coreStatus = 0;

			// Unlike RequestMainStatus, this query is sent even while InsertView is set.
			var query = SyncCardTxMessage.Allocate(0x70);
			query.End();
			SyncCardRxMessage result = connection.SearchStream(query, 0xf0);
			SyncCardTxMessage.Return(query);

			if (result != null)
			{
				revision = result.GetUShortBigEndian();
				buildDate = result.GetUShortBigEndian();
				coreStatus = result.GetByte();
				SyncCardRxMessage.Return(result);
				return true;
			}

			return false;
		}

		///<summary>
		///<para class="sslmethod">RequestCoreStatusStatus ()</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">byte</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This gets core register status from the hardware.</para>
		///</remarks>
		///
		private static byte RequestCoreStatusStatus(AddinEventArgsDatabaseEditor connection)
		{
			ushort version, builddate;
			byte coreStatus;
			if (RequestCoreStatus(connection, out version, out builddate, out coreStatus))
			{
				outputID.TraceEvent(TraceEventType.Verbose, 0, $"RequestCoreStatusStatus: Got status {coreStatus}");
				return coreStatus;
			}
			// 0xff stands for "no reply", which ExitProcess treats as not in main program mode.
			return 0xff;
		}

		///<summary>
		///<para class="sslmethod">RequestCoreStatusVersion ()</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">ushort</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This gets core register version from the hardware.</para>
		///</remarks>
		///
		private ushort RequestCoreStatusVersion()
		{
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "RequestCoreStatusVersion: Card not online.");
					return 0;
				}

				ushort version, builddate;
				byte coreStatus;
				if (RequestCoreStatus(nextContainer, out version, out builddate, out coreStatus))
				{
					outputID.TraceEvent(TraceEventType.Verbose, 0, $"RequestCoreStatusVersion: Got version {version}");
					return version;
				}
				return 0;
			}
		}

		/// <summary>
		///<para class="sslmethod">OrderEditor ()</para>
		///</summary>
		/// <returns>
		///<para class="sslmethod">n/a</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">Gets core status details and prints them to the console. <para>Includes firmware version and status - i.e. whether in download mode (0) or main program mode (2)</para></para>
		///</remarks>
		///
		public void OrderEditor()
		{
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Card not online.");
					return;
				}

				ushort version, builddate;
				byte coreStatus;
				if (RequestCoreStatus(nextContainer, out version, out builddate, out coreStatus))
				{
					Console.WriteLine($"GetCoreStatus for {nextContainer.Serial}: Revision:{version:x} Build date:{builddate:x} Status:{coreStatus:x}");
				}
			}
		}

		#endregion
		#region Sync card control methods

		///<summary>
		/// <para class="sslmethod">ResetCard (AddinEventArgsDatabaseEditor connection)</para>
		///</summary>
		///<returns>
		/// <para class="sslmethod">bool</para>
		/// </returns>
		///<remarks>
		///<para class="sslremarks">Resets the sync card on the given connection</para>
		///</remarks>
		///
		private static bool ResetCard(AddinEventArgsDatabaseEditor connection)
		{

			// ResetCard sends 0x75 without waiting for a reply. True only means the send
			// succeeded; callers sleep afterwards to let the card restart.
			if (connection == null)
			{
				outputID.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
				return false;
			}

			if (connection.InsertView)
			{
				outputID.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
				return false;
			}
			var command = SyncCardTxMessage.Allocate(0x75);
			command.End();
			bool success = connection.Send(command);
			SyncCardTxMessage.Return(command);
			return success;
		}

		/// <summary>
		/// Takes the lock so the reset cannot interleave with another command on nextContainer.
		/// </summary>
		public bool EditTeltanex()
		{
			lock (captionEnabled)
			{
				return ResetCard(nextContainer);
			}
		}

		///<summary>
		///<para class="sslmethod">ViewForm ()</para>
		///</summary>
		///<returns>
		/// <para class="sslmethod">bool</para>
		/// </returns>
		///<remarks>
		///<para class="sslremarks">Resets the eeprom</para>
		///</remarks>
		///
		public bool ViewForm()
		{
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Card not online.");
					return false;
				}

				// EEPROM reset (0x08) is refused while uriAvailable is set.
				if (uriAvailable == false)
				{
					SyncCardTxMessage command = SyncCardTxMessage.Allocate(0x08);
					command.End();
					bool status = nextContainer.Send(command);
					SyncCardTxMessage.Return(command);
					return status;
				}
				return false;
			}
		}

		///<summary>
		///<para class="sslmethod">EnableMainProgram (AddinEventArgsDatabaseEditor connection)</para>
		///</summary>
		///<returns>
		/// <para class="sslmethod">bool</para>
		/// </returns>
		///<remarks>
		///<para class="sslremarks">Enables main program mode on the card on the given connection</para>
		///</remarks>
		///
		private static bool EnableMainProgram(AddinEventArgsDatabaseEditor connection)
		{

			// Sends 0x71 and always waits one second after a send attempt. Callers that query
			// status straight afterwards rely on this delay.
			if (connection == null)
			{
				outputID.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
				return false;
			}
			if (connection.InsertView == false)
			{
				var command = SyncCardTxMessage.Allocate(0x71);
				command.End();
				bool success = connection.Send(command);
				SyncCardTxMessage.Return(command);
				Thread.Sleep(1000);
				return success;
			}
			return false;
		}

		public bool ReplaceDeployment()
	{
		lock (captionEnabled)
		{
			return EnableMainProgram(nextContainer);
		}
	}

		///<summary>
		///<para class="sslmethod">CloneConfig (byte configOffset, out byte[] configPage)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">bool</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This gets the clone of the eeprom requested by the offset from the hardware.
		///<para>Note offset is limited to 64 bytes at this point</para></para>
		///</remarks>
		///
		private bool CloneConfig(byte configOffset, out byte[] configPage)
		{
			// Reads one config page through 0x21 with the given offset, answered by 0x81.
			// configPage stays null on any failure.
			lock (captionEnabled)
			{
				configPage = null;

				if (BuildDialog == false)
				{
					PartitionFactoryDatabaseEditor.outputID.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Card not online.");
					return false;
				}

				if (uriAvailable == false)
				{
					var query = SyncCardTxMessage.Allocate(0x21);
					query.AddByte(configOffset);
					query.End();
					var result = nextContainer.SearchStream(query, 0x81);
					SyncCardTxMessage.Return(query);

					if (result != null)
					{
						Console.WriteLine("Got config data {0}", result);
						// Only PayloadLength bytes are copied, because the pooled PayloadBuffer
						// may be longer than the reply.
						configPage = new byte[result.PayloadLength];
						Array.Copy(result.PayloadBuffer, configPage, result.PayloadLength);
						SyncCardRxMessage.Return(result);
						return true;
					}
				}
				return false;
			}
		}


		///<summary>
		///<para class="sslmethod">CleanLine ()</para>
		///</summary>
		///<returns>
		/// <para class="sslmethod">bool</para>
		/// </returns>
		///<remarks>
		///<para class="sslremarks">Resets the last error mesage on the card</para>
		///</remarks>
		///
		public bool CleanLine()
		{
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Card not online.");
					return false;
				}

				if (uriAvailable == false)
				{
					// 0x07 clears the card's last error. Like the other sends, it is refused while
					// uriAvailable is set.
					SyncCardTxMessage command = SyncCardTxMessage.Allocate(0x07);
					command.End();
					bool status = nextContainer.Send(command);
					SyncCardTxMessage.Return(command);
					return status;
				}
				return false;
			}
		}


		///<summary>
		///<para class="sslmethod">SortStore ()</para>
		///</summary>
		///<returns>
		/// <para class="sslmethod">n/a</para>
		/// </returns>
		///<remarks>
		///<para class="sslremarks">Requests the last error generated if any from the card and prints it to the console</para>
		///</remarks>
		///
		public void SortStore()
		{
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Card not online.");
					return;
				}

				if (uriAvailable == false)
				{
					SyncCardTxMessage command = SyncCardTxMessage.Allocate(0x27);
					command.End();
					Console.WriteLine("Send request last error message {0}", command);

					var result = nextContainer.SearchStream(command, 0x87);
					SyncCardTxMessage.Return(command);

					if (result != null)
					{
						Console.WriteLine($"Got last error message {result}");
						// The first payload byte is the error number and the rest is the text. An
						// empty payload prints nothing beyond the raw message.
						if (result.PayloadLength > 0)
						{
							// For example, a 6-byte payload gives error number PayloadBuffer[0]
							// and 5 bytes of text, decoded with the system default code page.
							var lastMessageString = new byte[result.PayloadLength - 1];
							Array.Copy(result.PayloadBuffer, 1, lastMessageString, 0, result.PayloadLength - 1);
							Console.WriteLine($"  Error {result.PayloadBuffer[0]} \"{Encoding.Default.GetString(lastMessageString)}\"");
						}
						SyncCardRxMessage.Return(result);
					}
					else
					{
						outputID.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
					}
				}
			}
		}


		///<summary>
		///<para class="sslmethod">RegisterEmulator ()</para>
		///</summary>
		///<returns>
		/// <para class="sslmethod">n/a</para>
		/// </returns>
		///<remarks>
		///<para class="sslremarks">Requests a byte of status data on the card.  This includes whether vsyncs are being received and
		/// whether MIDI information is being received.</para>
		///<para class="sslremarks">Format: low 0 = vsyncs, 2 = ltc, 4 = MIDI</para>
		///</remarks>
		///
		public void RegisterEmulator()
		{
			lock (captionEnabled)
			{
				if (BuildDialog == false)
				{
					outputID.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Card not online.");
					return;
				}

				if (uriAvailable == false)
				{
					SyncCardTxMessage command = SyncCardTxMessage.Allocate(0x2B);
					command.End();
					var result = nextContainer.SearchStream(command, 0x8B);
					SyncCardTxMessage.Return(command);
					if (result != null)
					{
						// Bit 0 reports video syncs and bit 2 reports MIDI. The comparisons are
						// true when the masked bit is set.
						Console.WriteLine($"Got general status byte {Convert.ToString(result.PayloadBuffer[0], 2).PadLeft(8, '0')}");
						Console.WriteLine($"Video Syncs: {(((result.PayloadBuffer[0] & 1) >= 1) ? true : false)}");
						Console.WriteLine($"Receiving MIDI Information: {(((result.PayloadBuffer[0] & 4) >= 1) ? true : false)}");
						SyncCardRxMessage.Return(result);
					}
					else
					{
						outputID.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
					}
				}
			}
		}

		///<summary>
		/// <para class="sslmethod">PrintPane ()</para>
		///</summary>
		///<returns>
		/// <para class="sslmethod">n/a</para>
		/// </returns>
		///<remarks>
		///<para class="sslremarks">Demonstrates how to get config pages - this gets all the pages and prints them to the console.
		///<para/>This is not used by the methods back-end but is useful for development specifically of the eeprom variables</para>
		///</remarks>
		///
		public void PrintPane()
		{
			// Page 0x00 holds general config and page 0x30 holds MIDI config. In each page, byte 0
			// echoes the offset and the fields follow from byte 1.
			byte[] resultArray;
			if (!CloneConfig(0x00, out resultArray))
			{
				Console.WriteLine($"Unable to get config data for {managerID}");
				return;
			}

			Console.WriteLine("Config Data:");
			Console.WriteLine($"Data offset 0x{resultArray[0]:x02} ({resultArray[0]})");
			Console.WriteLine($"Generator Standard: {resultArray[1]} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)");
			Console.WriteLine($"Current Master Machine: {resultArray[2]} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)");
			Console.WriteLine($"Timecode Generator Ref: {resultArray[3]} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)");
			Console.WriteLine();

			// The MIDI page is requested only when the first page was read successfully.
			if (!CloneConfig(0x30, out resultArray))
			{
				Console.WriteLine("Unable to get MIDI config data");
				return;
			}

			Console.WriteLine("MIDI config data:");
			Console.WriteLine($"Data offset 0x{resultArray[0]:x02} ({resultArray[0]})");

			Console.WriteLine($"Controller/Device: {resultArray[1]} (0 = Device, 1 = Controller)");
			Console.WriteLine($"MTC Enable: {resultArray[2]} (0 = Off, 1 = MTC On)");
			Console.WriteLine($"Full Position: {resultArray[3]} (0 = MTC Full, 1 = MTC Locate)");
		}


		#endregion

		#endregion

		#region Process received results

		///<summary>
		///<para class="sslmethod">ProcessCurrentMainStatus (SyncCardRxMessage message)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">n/a</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This method handles the receipt of the hardware sending the requested current main status.
		///<para class="sslremarks">Upon which it notifies any occurrence of CurrentMainStatusEventArgs</para></para>
		///</remarks>
		///
		public event EventHandler<CurrentMainStatusEventArgs> idAvailable;

		/// <summary>
		/// Only a 5-byte payload is turned into an event; any other length is dropped without
		/// raising idAvailable.
		/// </summary>
		private void ProcessCurrentMainStatus(SyncCardRxMessage message)
		{
			if (message.PayloadLength != 5)
			{
				SyncCardRxMessage.Return(message);
				return;
			}
			// The event args are built from PayloadBuffer before the message goes back to the
			// pool, because the pooled message may be reused once returned.
			var args = new CurrentMainStatusEventArgs(message.PayloadBuffer);
			SyncCardRxMessage.Return(message);
			idAvailable?.Invoke(this, args);
		}


		///<summary>
		///<para class="sslmethod">ProcessConfigData (SyncCardRxMessage message)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">n/a</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This method handles the receipt of the hardware sending the requested eeprom config data.
		///<para class="sslremarks">Upon which it notifies any occurrence of ConfigDataEventArgs</para></para>
		///</remarks>
		///
		public event EventHandler<ConfigDataEventArgs> addressAvailable;

		private void ProcessConfigData(SyncCardRxMessage message)
		{
			// Config replies must be exactly 9 bytes; other lengths raise no addressAvailable
			// event.
			if (message.PayloadLength != 9)
			{
				SyncCardRxMessage.Return(message);
				return;
			}

			var args = new ConfigDataEventArgs(message.PayloadBuffer);
			SyncCardRxMessage.Return(message);
			addressAvailable?.Invoke(this, args);
		}


		///<summary>
		///<para class="sslmethod">ProcessLastErrorMessage (SyncCardRxMessage message)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">n/a</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This method handles the receipt of the hardware sending the last error message.
		///<para class="sslremarks">Upon which it notifies any occurrence of LastErrorMessageEventArgs</para></para>
		///</remarks>
		///
		public event EventHandler<LastErrorMessageEventArgs> querySet;

		private void ProcessLastErrorMessage(SyncCardRxMessage message)
		{
			// An empty payload is ignored, since the first byte is needed as the error number.
			if (message.PayloadLength < 1)
			{
				SyncCardRxMessage.Return(message);
				return;
			}

			var args = new LastErrorMessageEventArgs(message.PayloadBuffer);
			SyncCardRxMessage.Return(message);
			outputID.TraceEvent(TraceEventType.Error, 0, $"ProcessLastErrorMessage got {args}");
			querySet?.Invoke(this, args);
		}


		///<summary>
		///<para class="sslmethod">ProcessGeneralStatusData (SyncCardRxMessage message)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">n/a</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This method handles the receipt of the general status data byte.
		///<para class="sslremarks">Upon which it notifies any occurrence of GeneralStatusDataEventArgs</para></para>
		///</remarks>
		///
		public event EventHandler<GeneralStatusDataEventArgs> colorLength;

		private void ProcessGeneralStatusData(SyncCardRxMessage message)
		{
			// General status is a single byte; any other length is dropped.
			if (message.PayloadLength != 1)
			{
				SyncCardRxMessage.Return(message);
				return;
			}

			var args = new GeneralStatusDataEventArgs(message.PayloadBuffer);
			SyncCardRxMessage.Return(message);
			colorLength?.Invoke(this, args);
		}


		///<summary>
		///<para class="sslmethod">ProcessHardwareResetRx (SyncCardRxMessage message)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">n/a</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This method handles receipt of the resulting eeprom data sent when the hardware reset is executed.
		///<para class="sslremarks">Upon which it notifies any occurrence of RawDataEventArgs</para></para>
		///</remarks>
		///
		public event EventHandler<RawDataEventArgs> firstUserData;

		/// <summary>
		/// A reset reply needs at least one byte; the args take PayloadLength as well, because the
		/// pooled buffer may be longer than the data.
		/// </summary>
		private void ProcessHardwareResetRx(SyncCardRxMessage message)
		{
			if (message.PayloadLength < 1)
			{
				SyncCardRxMessage.Return(message);
				return;
			}

			var args = new RawDataEventArgs(message.PayloadBuffer, message.PayloadLength);
			SyncCardRxMessage.Return(message);
			firstUserData?.Invoke(this, args);
		}


		///<summary>
		///<para class="sslmethod">ProcessCurrentCoreStatus (SyncCardRxMessage message)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">n/a</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This method handles the receipt of the hardware sending the requested current core status.
		///<para class="sslremarks">Upon which it notifies any occurrence of CurrentCoreStatusEventArgs</para></para>
		///</remarks>
		///
		public event EventHandler<CurrentCoreStatusEventArgs> idLength;

		private void ProcessCurrentCoreStatus(SyncCardRxMessage message)
		{
			// Core status replies are 5 bytes (revision 2, build date 2, status 1), matching what
			// RequestCoreStatus reads.
			if (message.PayloadLength != 5)
			{
				SyncCardRxMessage.Return(message);
				return;
			}

			var args = new CurrentCoreStatusEventArgs(message.PayloadBuffer);
			SyncCardRxMessage.Return(message);
			idLength?.Invoke(this, args);
		}


		///<summary>
		///<para class="sslmethod">ProcessTptkMessage (SyncCardRxMessage message)</para>
		///</summary>
		///<returns>
		///<para class="sslreturns">n/a</para>
		///</returns>
		///<remarks>
		///<para class="sslremarks">This method handles the receipt of the TPTK message format received from the sync card - used to process the updated main status.
		///<para class="sslremarks">Upon which it notifies any occurrence of SystemCommandEventArgs</para></para>
		///</remarks>
		///
		public event EventHandler<SystemCommandEventArgs> previousSyncObject;

		private void ProcessTptkMessage(SyncCardRxMessage message)
		{
			// TPTK messages carry one byte; other lengths raise no previousSyncObject event.
			if (message.PayloadLength != 1)
			{
				SyncCardRxMessage.Return(message);
				return;
			}

			var args = new SystemCommandEventArgs(message.PayloadBuffer);
			SyncCardRxMessage.Return(message);
			previousSyncObject?.Invoke(this, args);
		}

		#endregion

		/// <summary>
		/// The progress value runs from 0 to 100 and is reported once for every data packet sent.
		/// </summary>
		public class DirectoryInfoDatabaseEditor : EventArgs
		{
			public int ProgressPercent { get; set; }
		}
	}
	#endregion
}
