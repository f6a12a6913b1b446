/*
 * Wraps one sync card connection together with its timecode, MIDI and GPIO ports. It sends
 * requests to the card under the shared nextValues lock, and it receives card-initiated messages
 * through handlers registered per response command byte. JoinXmlFile must run first: it stores the
 * connection that every instance method later uses, reads firmware revisions, configures the card
 * and wires up the handlers. FindPane is a static startup routine that keeps resetting and
 * enabling the card until it reports core and main status 2. AttachComponent performs a firmware
 * update, and while it runs previousSession is set so that the ordinary send paths refuse.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Threading;
using PRIRORA.SyncCard;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// Port objects reach the card through this class's IProvidesPortComms methods. Incoming
    /// messages return here via the handlers registered in JoinXmlFile.
    /// </summary>
    class DeviceTreeOutlineAttribute : ContextOutlineAttribute, IProvidesPortComms
	{
		#region private
		/// <summary>
		/// lockCache is the general trace source, used for errors and verbose startup and update
		/// steps.
		/// </summary>
		protected static readonly SeverityTraceSource  lockCache = new SeverityTraceSource("SyncCard") ;
        /// <summary>
        /// lastLog is filtered to Information and above. Only a few milestones go to it: connecting
        /// and the start and success of a firmware update.
        /// </summary>
        protected static readonly SeverityTraceSource lastLog = new SeverityTraceSource("SyncCard(info)", SourceLevels.Information);

		private GpioPort                 gpioPort ;
		private MidiPort                 midiPort ;
		private TimecodePort             timecodePort ;

		/// <summary>
		/// The assert can only fail after a setter has stored null, because the constructor always
		/// creates the port.
		/// </summary>
		internal GpioPort ChangeVector
		{
			get
			{
				PriroraAssert.Assert(gpioPort != null);
				return gpioPort;
			}
			set { gpioPort = value; }
		}
		public MidiPort FormatOutline
		{
			get
			{
				PriroraAssert.Assert( midiPort != null ) ;
				return midiPort ;
			}
			set { midiPort = value ; }
		}
		public TimecodePort UncheckProject
		{
			get
			{
				PriroraAssert.Assert(timecodePort != null);
				return timecodePort;
			}
			set { timecodePort = value; }
		}
		#endregion

		#region public

        /// <summary>
        /// Each port receives this instance, so all three exist before any connection is attached
        /// by JoinXmlFile.
        /// </summary>
        public DeviceTreeOutlineAttribute(string name) : base(name)
		{
			gpioPort = new GpioPort( this ) ;
			midiPort = new MidiPort( this ) ;
			timecodePort = new TimecodePort( this ) ;
		}

		//-------------------------//
		// IDisplay implementations
		public override void RemovePlugin(string indent)
		{
            base.RemovePlugin(indent);

            Console.WriteLine(indent + "Timecode port:");
			UncheckProject.Show( indent + "  ") ;

			Console.WriteLine( indent + "Midi port:" ) ;
			FormatOutline.Show( indent + "  " ) ;

			Console.WriteLine( indent + "GPIO port:" ) ;
			ChangeVector.Show( indent + "  " ) ;
		}

		//-------------------------//
		// Other Public Methods

		public void NavigateMemory()
		{
			// Delegates directly to the connection stored by JoinXmlFile.
			nextSyncObject.IncreaseDeployment();
		}

		/// <summary>
		/// Fire-and-forget send. It throws on a null message. Under the lock, it returns false
		/// during a firmware update (previousSession) or when PublishDialog is false, because
		/// &amp;&amp; stops before Send is reached. Otherwise it returns the connection's Send
		/// result.
		/// </summary>
		public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
		{
			if ( messageToSend == null )
			{
				throw new ArgumentNullException( "messageToSend", "Message to send cannot be null" ) ;
			}

			lock ( nextValues ) 
			{
				if ( previousSession )
				{
					return false;
				}

				return PublishDialog && nextSyncObject.Send(messageToSend);
			}
		}

		/// <summary>
		/// Same guards as SendMessageToHardware, but the message goes through the connection's
		/// ChangeTemplate, which is the path this interface uses for acknowledged sends.
		/// </summary>
		bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
		{
			if ( messageToSend == null )
			{
				throw new ArgumentNullException( "messageToSend", "Message to send cannot be null" ) ;
			}

			lock ( nextValues ) 
			{
				if ( previousSession )
				{
					return false;
				}

				return PublishDialog && nextSyncObject.ChangeTemplate(messageToSend);
			}
		}

		/// <summary>
		/// Returns null both while a firmware update is active and when PublishDialog is false.
		/// Otherwise it returns whatever FindLine yields for the given response command. Elsewhere
		/// in this class FindLine results are handed back with SyncCardRxMessage.Return, so the
		/// caller that receives this message takes over that step.
		/// </summary>
		SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte responseCommand)
		{
			if ( messageToSend == null )
			{
				throw new ArgumentNullException( "messageToSend", "Message to send cannot be null" ) ;
			}

			lock ( nextValues ) 
			{
				if ( previousSession )
				{
					return null;
				}

				if ( PublishDialog ) 
				{
					return nextSyncObject.FindLine(messageToSend, responseCommand);
				}
				else
				{
					return null;
				}
			}
		}


		/// <summary>
		/// Attaches a connection and brings the card into its working configuration. Everything
		/// runs under the lock, so no other send can interleave with the setup sequence.
		/// </summary>
		internal void JoinXmlFile(
            ProcessStreamOutlineAttribute connection, 
            string name)
		{
			lock ( nextValues )
			{
				// These two assignments must come first, because SelectAssistant,
				// RequestCoreStatusVersion and the port calls below all talk to the card through
				// nextSyncObject.
				nextSyncObject        = connection;
				messageInstance       = name;

				DeviceTreeOutlineAttribute.lastLog.TraceEvent(
				    TraceEventType.Information,
                    0, 
                    "Connecting to sync card " + BuildRegistry); 

				// The GPIO port's request, the two revision reads, the EEPROM write and the
				// timecode source are all sent while the lock is already held. Because C# locks
				// are re-entrant on the same thread, the nested lock calls in those methods do not
				// block.
				ChangeVector.RequestGpiData( false ); 

                // Reads the main and core firmware revisions and stores them on the two firmware
                // updaters. Each value is 0 if the card did not answer or PublishDialog was false.
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.OpenCondition = SelectAssistant();

                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.ShowNetwork = RequestCoreStatusVersion();

                UncheckProject.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);

				// Routes card-initiated messages by command byte. Several of these bytes are also
				// the response codes FindLine waits on elsewhere in this class: 128 for main
				// status, 129 for config data, 135 for the last error, 139 for general status, 240
				// for core status and 255 for acknowledgements.
				connection.UpdateVector( 128, ProcessMainStatus  ) ;
				connection.UpdateVector( 129, ProcessConfigData ) ;
				connection.UpdateVector( 130, ChangeVector.ProcessGpioData ) ;
				connection.UpdateVector( 131, UncheckProject.UpdateToolbar ) ;
                connection.UpdateVector(132, UncheckProject.ChangeVector);
                connection.UpdateVector(133, UncheckProject.FormatOutline);
				connection.UpdateVector( 134, UncheckProject.UncheckProject ) ;
				connection.UpdateVector( 135, ProcessLastErrorMessage ) ;
				connection.UpdateVector( 136, UncheckProject.NavigateMemory ) ;
				connection.UpdateVector( 137, UncheckProject.JoinXmlFile ) ;
				connection.UpdateVector( 138, FormatOutline.BuildMethod ) ;
                connection.UpdateVector(139, ProcessGeneralStatusData);
                connection.UpdateVector(141, FormatOutline.ResolveOutline);
				connection.UpdateVector( 144, UncheckProject.BuildSelection ) ;
				connection.UpdateVector( 145, ProcessRawData ) ;
				connection.UpdateVector( 147, UncheckProject.FindPane ) ;
				connection.UpdateVector( 240, ProcessCoreStatus ) ;
                connection.UpdateVector(255, ProcessSystemCommand);

				// After this point any incoming command byte without a registered handler is
				// reported by the connection rather than passed over silently.
				connection.WarnOnUnhandledMessage = true ;

				UncheckProject.SendTimecodeSource( PRIRORA.SyncCardInterface.SyncCardConstants.DefaultTimecodeSource ) ;
			}
		}

        /// <summary>
        /// Brings a newly found card into core status 2, which the log text calls main program
        /// mode, and returns whether it got there. For example, a card reporting 0 skips the first
        /// reset, receives the enable command and is re-read as 2. It then skips the reset block
        /// and passes only if main status also reads 2. A card that never answers yields 255 at
        /// every read and ends in the reset path.
        /// </summary>
        internal static bool FindPane(ProcessStreamOutlineAttribute connection)
		{
            lockCache.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");

			byte    coreStatus;

			coreStatus = RequestCoreStatusStatus( connection ) ;

			// A card that is already in status 2 at startup is reset first and then re-read, so
			// startup always continues from a fresh boot in that case.
			if ( coreStatus == 2 )
			{
                lockCache.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at startup.");

				if ( !SearchPath( connection ) )
				{
                    lockCache.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
					return false ;
				}

				// Gives the card a second to restart after the reset command, which is sent
				// without waiting for a reply.
				Thread.Sleep( 1000 ) ;
			}

            coreStatus = RequestCoreStatusStatus(connection);
			if ( coreStatus != 2 )
			{
				lockCache.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Card in mode {coreStatus} not main program. Trying to enter main program mode.");

				if ( coreStatus != 0 )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card in mode {coreStatus} when discovered.");
				}

				// A failed enable is only logged. coreStatus then stays non-2, so control drops
				// into the reset block below.
				if ( !HideTemplate(connection) )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
				}
				else
				{
					coreStatus = RequestCoreStatusStatus(connection);

					lockCache.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Status is {coreStatus} after enabling main program mode.");
				}
			}

			// This is the last attempt: reset, wait, enable, re-read. Any failure here returns
			// false.
			if ( coreStatus != 2 )
			{
				lockCache.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Resetting card as not in main program mode (in mode {coreStatus}).");

				if ( !SearchPath( connection ) )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
					return false ;
				}
			
				Thread.Sleep( 1000 ) ;

                lockCache.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");

				// Enable main program mode on the card
				if ( !HideTemplate(connection) )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");

					return false;
				}

                // Make sure the card is in main program mode. We should automatically go into main program mode shortly after a reset.			
				coreStatus = RequestCoreStatusStatus(connection);
				if ( coreStatus != 2 )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card not in Main Program mode after reset. Mode is {coreStatus}" );

					return false;
				}
			}

            lockCache.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");

			// Main status is read separately from core status, and its status byte must also be 2.
			// A missing reply gives 255 and fails this check.
			if ( RequestMainStatusStatus(connection) != 2 ) // update our main status data
			{
                lockCache.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");

				return false ;
			}

			// At this point we believe the card is started
            lockCache.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");

			return true ;
		}

		/// <summary>
		/// Switches the card into firmware download mode. The steps must run in order: the card is
		/// reset, previousSession blocks the normal send paths, the connection is told to stop
		/// fetching, and a two-second pause follows. Only then is request 114 sent, and it needs a
		/// 255 reply whose first payload byte is 1. This method calls FindLine directly, so it is
		/// not blocked by the previousSession flag it has just set.
		/// </summary>
		private bool EnterFirmwareUpdateMode()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Card not online.");
					return false ;
				}

				// We don't want anybody sending to the card while in firmware update mode
				this.SearchPath() ;

				// Make sure all other reading and sending stops when in firmware update mode.
				previousSession = true ;

				// This goes to the fetch thread to ask it to stop fetching.
				nextSyncObject.UnregisterAspect() ;

				// Wait long enough for the fetch thread to stop listening
				Thread.Sleep( 2000 ) ;

				SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 114 ) ;
				request.End() ;

				SyncCardRxMessage response = nextSyncObject.FindLine( request, 255 );
				SyncCardTxMessage.Return( request ) ;

				// accepted needs a payload buffer, at least one byte and a first byte of 1. The
				// response is returned to the pool before the result is acted on.
				if ( response != null )
				{
					bool accepted = response.PayloadBuffer != null && response.PayloadLength > 0 && response.PayloadBuffer[ 0 ] == 1 ;
					SyncCardRxMessage.Return( response ) ;

					if ( accepted )
					{
						// We've entered update mode
						return true;
					}
					else
					{
						lockCache.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
					}
				}
				else
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
				}

				// Put the device back into normal mode and restart all communications
				nextSyncObject.DisableAssistant() ;
				previousSession = false ;

				// If we don't do this it will boot into firmware update mode.
				this.HideTemplate() ;

				return false;
			}
		}

		/// <summary>
		/// Sends request 116 and waits for a 240 reply, the same layout as core status: two
		/// big-endian ushorts followed by a status byte. Success means only that a reply arrived;
		/// the status value is logged but not checked. Normal operation is restored whether or not
		/// a reply came.
		/// </summary>
		private bool FinishProgramDownload()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Card not online.");
					return false ;
				}

				bool			    success = false ;

				SyncCardTxMessage  request = SyncCardTxMessage.Allocate( 116 ) ;
				request.End() ;

				SyncCardRxMessage response = nextSyncObject.FindLine( request, 240 );
				SyncCardTxMessage.Return( request ) ;

				if ( response != null )
				{
					int revision     = response.GetUShortBigEndian() ;	
					int buildDate    = response.GetUShortBigEndian() ;	
					byte status      = response.GetByte() ;	

					SyncCardRxMessage.Return( response ) ;

					lockCache.TraceEvent(TraceEventType.Information, 0, "FinishProgramDownload: Core status after download for " + string.Format("{0}: Revision:{1:x} Build date:{2:x}", nextSyncObject.DeviceCommunication.Identifier, revision, buildDate) + string.Format(" Status:{0:x}", status));

					success = true ;
				}

				// Put the device back into normal mode
				nextSyncObject.DisableAssistant() ;

				// Restart all communications
				previousSession = false ;

				// For Chestnut3.  If we don't do this it will boot into firmware update mode.
				this.HideTemplate() ;

				return success;
			}
		}

		/// <summary>
		/// Writes a firmware image to the card. The file is read whole and must be at most 131072
		/// bytes. It is sent in chunks of at most 16 bytes, and progressHandler is called after
		/// every chunk. Returns false if the card is offline, the file can't be read, it is too
		/// large, the mode switch fails, a chunk is not acknowledged or the finish fails.
		/// </summary>
		internal bool AttachComponent(string fileName, EventHandler<DiskStreamOutlineAttribute> progressHandler)
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
                    DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Card not online.");
					return false ;
				}

                DeviceTreeOutlineAttribute.lastLog.TraceEvent(TraceEventType.Information, 0, "SyncCard: FirmwareUpdate: Starting update firmware from file \"" + fileName + "\"");

				byte[]   programSection ;
				try
				{
					programSection = File.ReadAllBytes( fileName ) ;
				}
				catch ( Exception e )
				{
                    DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Reading firmware file failed with {e}");
					return false ;
				}

				bool    success = false ;

                DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Information, 0, $"FirmwareUpdate: Read in {programSection.Length} bytes" );

				// 128kB code size max
				if ( programSection.Length <= 131072 )
				{
                    DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");

					if ( EnterFirmwareUpdateMode() )
					{
                        DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Entered download mode OK... Sending data...");

						// progressPosition is the offset of the next byte to send. It only
						// advances after a chunk has been acknowledged.
						int      progressPosition = 0 ;
						bool     ackFailed = false ;
						while ( progressPosition < programSection.Length )
						{
							SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 115 ) ;

							// The chunk size is the remaining length capped at 16, so it always
							// fits the byte cast. For a 40-byte file the chunks are 16, 16 and 8,
							// and the progress reported is 40, 80 and 100.
							int    count = programSection.Length - progressPosition ;
							if ( count > 16 )
							{
								count = 16 ;
							}

							request.AddBuffer( programSection, progressPosition, ( byte )count ) ;
							request.End() ;

                            DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Verbose, 0, $"FirmwareUpdate: Send data position:{progressPosition} length:{count}" + string.Format(" data:{0}", request));

							// Time of transmission
							int      ts = Environment.TickCount ;

							SyncCardRxMessage  response = nextSyncObject.FindLine( request, 255 );
							SyncCardTxMessage.Return( request ) ;

							// Each chunk's ack is logged. A chunk not acknowledged with 1 stops the
							// loop, and the update is then reported as failed.
							if ( response == null )
							{
                                DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Failed to get data ack at position:{progressPosition}" + string.Format(" length:{0}", count));
							}
							else if ( response.PayloadLength == 0 )
							{
                                DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Got empty data ack at position:{progressPosition} " + string.Format("length:{0}", count));
							}
							else if ( response.PayloadBuffer[ 0 ] != 1 )
							{
                                DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Unexpected data ack value:{response.PayloadBuffer[0]:x} at position:{progressPosition} " + string.Format("length:{0}", count));
							}
							else if ( response.PayloadBuffer[ 0 ] == 1 )
							{
                                DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Verbose, 0, $"FirmwareUpdate: Got ack for position:{progressPosition}" + string.Format(" length:{0} after {1}", count, Environment.TickCount - ts));
							}

							// Recomputed after the logging chain. The || order keeps PayloadBuffer
							// from being read when the response is null or empty.
							ackFailed = response == null || response.PayloadLength == 0 || response.PayloadBuffer[ 0 ] != 1 ;
							if ( response != null )
							{
								SyncCardRxMessage.Return( response ) ;
							}

							if ( ackFailed )
							{
								break ;
							}

							progressPosition += count ;

							if ( progressHandler != null )
							{
								// Notify of progress
								progressHandler( this, new DiskStreamOutlineAttribute() { ProgressPercent = ( int )( ( float )progressPosition / ( float )programSection.Length * 100.0f ) } ) ; 
							}

							// A 10 ms pause follows every acknowledged chunk before the next one
							// is sent.
							Thread.Sleep( 10 ) ;
						}

                        // This message is logged even when the loop stopped early on a failed
                        // acknowledgement.
                        DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");
						
						// FinishProgramDownload is the first operand, so it always runs once
						// update mode was entered, and the card is put back into normal mode even
						// after a failed chunk. Success also requires that no acknowledgement
						// failed.
						success = FinishProgramDownload() && !ackFailed;
						if (success)
						{
                            DeviceTreeOutlineAttribute.lastLog.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Programming finished OK."); 
						}
						else
						{
                            DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
						}
					}
					else
					{
                        DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to put card into download mode."); 
					}
				}
				else
				{
					// File too long
                    DeviceTreeOutlineAttribute.lockCache.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
				}

				return success ;
			}
		}

		/// <summary>
		/// Sends request 32 and waits for reply 128, which holds revision, build date and status:
		/// two big-endian ushorts and then one byte. When JoinRegistry is true no request is sent.
		/// In that case, or when no reply arrives, the outputs are 0, 0 and 255 and the result is
		/// false.
		/// </summary>
		private static bool RequestMainStatus( 
            ProcessStreamOutlineAttribute connection, 
            out ushort                    revision,
            out ushort                    buildDate, 
            out byte                      status )
		{
			if ( !connection.JoinRegistry )
			{
				SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 32 ) ;
				request.End() ;

				SyncCardRxMessage response = connection.FindLine( request, 128 );
				SyncCardTxMessage.Return( request ) ;

				if ( response != null )
				{
					revision   = response.GetUShortBigEndian() ;	
					buildDate  = response.GetUShortBigEndian() ;	
					status     = response.GetByte() ;	

					SyncCardRxMessage.Return( response ) ;

					return true ;
				}
			}

			revision  = 0 ;
			buildDate = 0 ;
			status    = 255 ;

			return false ;
		}

		/// <summary>
		/// Returns 255 when the request fails, so a failure cannot be told apart from a card that
		/// itself reports 255.
		/// </summary>
		private static byte RequestMainStatusStatus(ProcessStreamOutlineAttribute connection)
		{
			ushort    revision ;
			ushort    buildDate ;
			byte      status ;

			if ( RequestMainStatus( connection, out revision, out buildDate, out status ) )
			{
				return status ;
			}
		   
			return 255 ;
		}

		/// <summary>
		/// Returns the main firmware revision, or 0 when PublishDialog is false or the card gives
		/// no reply. JoinXmlFile stores this value on the firmware updater.
		/// </summary>
		public ushort SelectAssistant()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Card not online.");
					return 0 ;
				}

				// Status no longer used
				ushort    revision ;
				ushort    buildDate ;
				byte      status ;

				if ( RequestMainStatus( nextSyncObject, out revision, out buildDate, out status ) )
				{
					return revision ;
				}

				return 0 ;
			}
		}

		/// <summary>
		/// Prints main status with revision and build date as four hex digits and status as two.
		/// Nothing is printed if the card does not answer.
		/// </summary>
		public void OpenAction()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Card not online.");
					return ;
				}

				// Status no longer used
				ushort    revision ;
				ushort    buildDate ;
				byte      status ;

				if ( RequestMainStatus( nextSyncObject, out revision, out buildDate, out status ) )
				{
					Console.WriteLine( string.Format( "GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}", nextSyncObject.DeviceCommunication.Identifier, revision, buildDate, status ) ) ;
				}
			}
		}

        /// <summary>
        /// Sends request 112 and waits for reply 240, which has the same five-byte layout as main
        /// status. Unlike RequestMainStatus, it is sent whatever JoinRegistry says. Its failure
        /// defaults are 0, 0, 0, but the wrapper below maps a failure to 255.
        /// </summary>
        private static bool RequestCoreStatus(
            ProcessStreamOutlineAttribute connection, 
			out ushort                    revision, 
			out ushort                    buildDate, 
			out byte                      status )
		{
			revision  = 0 ;
			buildDate = 0 ;
			status    = 0 ;

			SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 112 ) ;
			request.End() ;

			SyncCardRxMessage response = connection.FindLine( request, 240 );
			SyncCardTxMessage.Return( request ) ;

			if ( response != null )
			{
				revision  = response.GetUShortBigEndian() ;	
				buildDate = response.GetUShortBigEndian() ;	
				status    = response.GetByte() ;	

				SyncCardRxMessage.Return( response ) ;

				return true ;
			}

			return false ;
		}

		/// <summary>
		/// Returns 255 when no reply arrives, the value FindPane treats as not being in status 2.
		/// </summary>
		private static byte RequestCoreStatusStatus(ProcessStreamOutlineAttribute connection)
		{
			ushort    revision ;
			ushort    buildDate ;
			byte      status ;

			if ( RequestCoreStatus( connection, out revision, out buildDate, out status ) )
			{
                lockCache.TraceEvent(TraceEventType.Verbose, 0, $"RequestCoreStatusStatus: Got status {status}");
				return status ;
			}

			return 255 ;
		}

		/// <summary>
		/// Returns the core firmware revision, or 0 when PublishDialog is false or no reply comes.
		/// JoinXmlFile uses it for the core firmware updater.
		/// </summary>
		private ushort RequestCoreStatusVersion()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "RequestCoreStatusVersion: Card not online.");
					return 0 ;
				}

				// Status not used
				ushort    revision ;
				ushort    buildDate ;
				byte      status ;

				if ( RequestCoreStatus( nextSyncObject, out revision, out buildDate, out status ) )
				{
					lockCache.TraceEvent(TraceEventType.Verbose, 0, $"RequestCoreStatusVersion: Got version {revision}");
					return revision ;
				}

				return 0 ;
			}
		}

		/// <summary>
		/// Prints core status in unpadded hex, unlike the padded format OpenAction uses for main
		/// status.
		/// </summary>
		public void InsertGroup()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Card not online.");
					return ;
				}

				ushort    revision;
				ushort    buildDate;
				byte      status;

				if ( RequestCoreStatus( nextSyncObject, out revision, out buildDate, out status ) )
				{
					Console.WriteLine( $"GetCoreStatus for {nextSyncObject.DeviceCommunication.Identifier}: Revision:{revision:x} Build date:{buildDate:x} Status:{status:x}") ;
				}
			}
		}

		/// <summary>
		/// Sends request 117, which the log names ResetCard, as a plain Send without waiting for a
		/// reply. That is why callers sleep afterwards before reading status again. It refuses a
		/// null connection and a connection whose JoinRegistry is true.
		/// </summary>
		private static bool SearchPath(ProcessStreamOutlineAttribute connection)
		{
			// Meaningless if connection not valid
			if ( connection == null )
			{
				lockCache.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
				return false ;
			}

			// Meaningless if connection being refreshed
			if ( connection.JoinRegistry )
			{
				lockCache.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
				return false ;
			}

			SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 117 ) ;
			request.End() ;

			bool    success = connection.Send( request ) ;
			SyncCardTxMessage.Return( request ) ;

			return success ;
		}

		/// <summary>
		/// Instance form of the reset. It only takes the lock and passes the stored connection;
		/// unlike most instance methods, it does not check PublishDialog.
		/// </summary>
		public bool SearchPath()
		{
			lock ( nextValues )
			{
				return SearchPath( nextSyncObject ) ;
			}
		}

		/// <summary>
		/// Fire-and-forget request 8, which the log names ResetEeprom. It returns false when
		/// PublishDialog is false or a firmware update is active, and otherwise returns the Send
		/// result.
		/// </summary>
		public bool DetachCondition()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog  )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Card not online.");
					return false  ;
				}

				if ( !previousSession )
				{
					SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 8 ) ;
					request.End() ;

					bool    success = nextSyncObject.Send( request ) ;
					SyncCardTxMessage.Return( request ) ;
				
					return success ;
				}

				return false ;
			}
		}

		/// <summary>
		/// Sends request 113, which the log names EnableMainProgram, and then always sleeps for one
		/// second, even if the send failed. It returns false without sending when the connection is
		/// null or JoinRegistry is true.
		/// </summary>
		private static bool HideTemplate(ProcessStreamOutlineAttribute connection)
		{
			// Meaningless if connection not valid
			if ( connection == null )
			{
				lockCache.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
				return false ;
			}

			// Meaningless if connection being refreshed
			if ( !connection.JoinRegistry )
			{
				SyncCardTxMessage	request = SyncCardTxMessage.Allocate( 113 ) ;
				request.End() ;

				bool    success = connection.Send( request ) ;
				SyncCardTxMessage.Return( request ) ;

				Thread.Sleep( 1000 ) ;

				return success ;
			}

			return false ;
		}

		/// <summary>
		/// Because the lock is held, the one-second sleep in the static version also holds off
		/// every other sender on this instance.
		/// </summary>
		public bool HideTemplate()
		{
			lock ( nextValues )
			{
				return HideTemplate( nextSyncObject ) ;
			}
		}

		/// <summary>
		/// Sends request 33 carrying the offset byte and waits for reply 129. configData starts out
		/// null and stays null on every failure path. On success the whole payload is copied into a
		/// new array before the message goes back to the pool, so configData no longer depends on
		/// that message.
		/// </summary>
		private bool GetConfigData(byte offset, out byte[] configData)
		{
			lock ( nextValues )
			{
				configData = null;

				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Card not online.");
					return false ;
				}

				if ( !previousSession )
				{
					SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 33 ) ;
					request.AddByte( offset ) ;
					request.End() ;

					SyncCardRxMessage response = nextSyncObject.FindLine( request, 129 );
					SyncCardTxMessage.Return( request ) ;

					if ( response != null )
					{
						Console.WriteLine("Got config data {0}", response);
						configData = new byte[response.PayloadLength];
						Array.Copy(response.PayloadBuffer, configData, response.PayloadLength);
						SyncCardRxMessage.Return( response ) ;
						return true ;
					}
				}

				return false ;
			}
		}

		/// <summary>
		/// Fire-and-forget request 7, which the log names ResetErrorFlag, with the same
		/// PublishDialog and firmware-update guards as DetachCondition.
		/// </summary>
		public bool OpenDatabase()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Card not online.");
					return false ;
				}

				if ( !previousSession )
				{
					SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 7 ) ;
					request.End() ;

					bool    success = nextSyncObject.Send( request ) ;
					SyncCardTxMessage.Return( request ) ;
				
					return success ;
				}

				return false ;
			}
		}

		/// <summary>
		/// Sends request 39 and waits for reply 135. Payload byte 0 is printed as the error number
		/// and the rest is decoded as text with Encoding.Default. For example, a 4-byte payload
		/// gives the number plus 3 characters, and a 1-byte payload gives an empty string.
		/// </summary>
		public void UncheckView()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Card not online.");
					return ;
				}

				if ( !previousSession )
				{
					SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 39 ) ;
					request.End() ;

					Console.WriteLine("Send request last error message {0}", request);
					SyncCardRxMessage response = nextSyncObject.FindLine( request, 135 );
					SyncCardTxMessage.Return( request ) ;

					if ( response != null )
					{
						Console.WriteLine("Got last error message {0}", response);
						if (response.PayloadLength > 0)
						{
							byte[] chars = new byte[response.PayloadLength - 1];
							Array.Copy(response.PayloadBuffer, 1, chars, 0, response.PayloadLength - 1);
							Console.WriteLine("  Error {0} \"{1}\"", response.PayloadBuffer[0], Encoding.Default.GetString(chars));
						}
					}
					else
					{
						lockCache.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
					}
				}
			}
		}

		/// <summary>
		/// Sends request 43 and waits for reply 139. It prints the first payload byte as 8 binary
		/// digits, then bit 0 as video syncs and bit 2 as MIDI reception. The &gt;= 0x01 test is
		/// true for any nonzero result, so the bit-2 line reads true whenever that bit is set.
		/// </summary>
		public void PublishEditor()
		{
			lock ( nextValues )
			{
				if ( !PublishDialog )
				{
					lockCache.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Card not online.");
					return ;
				}

				if ( !previousSession )
				{
					SyncCardTxMessage    request = SyncCardTxMessage.Allocate( 43 ) ;
					request.End() ;

					SyncCardRxMessage response = nextSyncObject.FindLine( request, 139 );
					SyncCardTxMessage.Return( request ) ;

					if ( response != null )
					{
						Console.WriteLine("Got general status byte {0}", Convert.ToString(response.PayloadBuffer[0], 2).PadLeft(8, '0'));
						Console.WriteLine("Video Syncs: {0}", (response.PayloadBuffer[0] & 0x01) >= 0x01);
						Console.WriteLine("Receiving MIDI Information: {0}", (response.PayloadBuffer[0] & 0x04) >= 0x01);
					}
					else
					{
						lockCache.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
					}
				}
			}
		}

		/// <summary>
		/// Reads and prints two config blocks, at offset 0 and offset 48. The printed labels treat
		/// payload byte 0 as an echo of the offset and bytes 1 to 3 as settings. If the first read
		/// fails it returns before trying the MIDI block.
		/// </summary>
		public void ExtractDomain()
		{
			byte[] configData;
			if (GetConfigData(0, out configData))
			{
				Console.WriteLine("Config Data:");
				Console.WriteLine($"Data offset 0x{configData[0]:x02} ({configData[0]})");
				Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", configData[1]);
				Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", configData[2]);
				Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", configData[3]);

				Console.WriteLine();
			}
			else
			{
				Console.WriteLine("Unable to get config data for {0}", handlerLength);
				return;
			}

			if (GetConfigData(48, out configData))
			{
				Console.WriteLine("MIDI config data:");
				Console.WriteLine($"Data offset 0x{configData[0]:x02} ({configData[0]})");
				Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", configData[1]);
				Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", configData[2]);
				Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", configData[3]);
			}
			else
			{
				Console.WriteLine("Unable to get MIDI config data");
			}
		}

		#region Event Handlers
		public event        EventHandler< CurrentMainStatusEventArgs >		pathAvailable ;
        /// <summary>
        /// Handler for command 128. Like every handler below, it drops a payload of the wrong
        /// length, builds the event args from the buffer before returning the message to the pool,
        /// and raises the event only if it has subscribers. The length 5 matches the revision,
        /// build date and status layout read in RequestMainStatus.
        /// </summary>
        private void ProcessMainStatus(SyncCardRxMessage message)
		{
			if ( message.PayloadLength != 5 )
			{
				SyncCardRxMessage.Return( message );
				return ;
			}

			CurrentMainStatusEventArgs    args = new CurrentMainStatusEventArgs( message.PayloadBuffer ) ;
			SyncCardRxMessage.Return( message ) ;

			pathAvailable?.Invoke( this, args ) ;
		}

		//-------------------------------------------//

		public event        EventHandler< ConfigDataEventArgs >				userDataHeader ;
        /// <summary>
        /// Handler for command 129. It accepts exactly 9 payload bytes and drops any other length.
        /// </summary>
        private void ProcessConfigData(SyncCardRxMessage message)
		{
			if ( message.PayloadLength != 9 )
			{
				SyncCardRxMessage.Return( message );
				return ;
			}

			ConfigDataEventArgs    args = new ConfigDataEventArgs( message.PayloadBuffer ) ;
			SyncCardRxMessage.Return( message ) ;

			userDataHeader?.Invoke( this, args ) ;
		}

		//-------------------------------------------//

		public event        EventHandler< LastErrorMessageEventArgs >		previousName ;
        /// <summary>
        /// Handler for command 135. It accepts any non-empty payload and logs every message at
        /// error level before raising the event.
        /// </summary>
        private void ProcessLastErrorMessage(SyncCardRxMessage message)
		{
			if ( message.PayloadLength < 1 )
			{
				SyncCardRxMessage.Return( message );
				return ;
			}

			LastErrorMessageEventArgs    args = new LastErrorMessageEventArgs( message.PayloadBuffer ) ;
			SyncCardRxMessage.Return( message ) ;

			lockCache.TraceEvent(TraceEventType.Error, 0, $"ProcessLastErrorMessage got {args}");

			previousName?.Invoke( this, args ) ;
		}

		//-------------------------------------------//

		public event        EventHandler< GeneralStatusDataEventArgs >		managerSet ;
        /// <summary>
        /// Handler for command 139. It accepts exactly one status byte, the same byte PublishEditor
        /// decodes.
        /// </summary>
        private void ProcessGeneralStatusData(SyncCardRxMessage message)
		{
			if ( message.PayloadLength != 1 )
			{
				SyncCardRxMessage.Return( message );
				return ;
			}

			GeneralStatusDataEventArgs    args = new GeneralStatusDataEventArgs( message.PayloadBuffer ) ;
			SyncCardRxMessage.Return( message ) ;

			managerSet?.Invoke( this, args ) ;
		}

		//-------------------------------------------//

		public event        EventHandler< RawDataEventArgs >				queryCount ;
        /// <summary>
        /// Handler for command 145. The payload length is passed along with the buffer because the
        /// message is variable-length and needs at least one byte.
        /// </summary>
        private void ProcessRawData(SyncCardRxMessage message)
		{
			if ( message.PayloadLength < 1 )
			{
				SyncCardRxMessage.Return( message );
				return ;
			}

			RawDataEventArgs    args = new RawDataEventArgs( message.PayloadBuffer, message.PayloadLength ) ;
			SyncCardRxMessage.Return( message ) ;

			queryCount?.Invoke( this, args ) ;
		}

		//-------------------------------------------//

		public event        EventHandler< CurrentCoreStatusEventArgs >		rootSession ;
        /// <summary>
        /// Handler for command 240, the same five-byte core status layout parsed by
        /// RequestCoreStatus.
        /// </summary>
        private void ProcessCoreStatus(SyncCardRxMessage message)
		{
			if ( message.PayloadLength != 5 )
			{
				SyncCardRxMessage.Return( message );
				return ;
			}

			CurrentCoreStatusEventArgs    args = new CurrentCoreStatusEventArgs( message.PayloadBuffer ) ;
			SyncCardRxMessage.Return( message ) ;

			rootSession?.Invoke( this, args ) ;
		}

		//-------------------------------------------//

		public event EventHandler<SystemCommandEventArgs> firstVersion;
        /// <summary>
        /// Handler for command 255. It accepts only a one-byte payload and drops any other length.
        /// </summary>
        private void ProcessSystemCommand(SyncCardRxMessage message)
		{
			if ( message.PayloadLength != 1 ) // for the version
			{
				SyncCardRxMessage.Return( message );
				return ;
			}

			SystemCommandEventArgs    args = new SystemCommandEventArgs( message.PayloadBuffer ) ;
			SyncCardRxMessage.Return( message ) ;

			firstVersion?.Invoke( this, args ) ;
		}
		#endregion

		#endregion

		#region InterfaceClasses

		/// <summary>
		/// Event args for AttachComponent's progress callback. ProgressPercent runs from 0 to 100
		/// as computed from the bytes acknowledged so far.
		/// </summary>
		public class DiskStreamOutlineAttribute : EventArgs
		{
			private int    progressPercent ;

			public int ProgressPercent
			{
				get { return progressPercent ; }
				set { progressPercent = value ; }
			}
		}

		#endregion
	}
}
