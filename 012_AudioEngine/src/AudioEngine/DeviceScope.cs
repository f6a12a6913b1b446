/*
 * Tracks firmware version state for one card slot on a Blacklight port and keeps its version
 * display and update function in step with the attached device type. IncreaseSolution picks the
 * firmware file, required version and shown version from the device status, then ChangeCommand
 * chooses the status text and whether the update button is enabled. The ComponentDesigner created
 * in the constructor reads FullFilePath, CurrentVersion and RequiredVersion back when an update is
 * requested.
 */
using System;
using System.IO;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal class DeviceScope
    {
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("External051Card");

		private readonly CommandDictionary versionFunction;  // set the invalid/needupdate messages

		private string fullFilePath;

		private uint currentVersion;

		private uint requiredVersion;

		private readonly int blacklightPortIndex;

		private readonly AddinContext.ControlInfo cardIndex;

		public DeviceScope(int blacklightPortIndex, AddinContext.ControlInfo cardIndex)
		{
			this.blacklightPortIndex = blacklightPortIndex;

			this.cardIndex = cardIndex;

			// Port and card index must already be set here because the ComponentDesigner
			// constructor reads both from this scope.
			new ComponentDesigner( this );

			this.versionFunction = new CommandDictionary( this );

			// versionFunction must be assigned before this call, since UncheckAssembly uses it.
			UncheckAssembly();   // set invalid version texta
		}

		public String FullFilePath
		{
			get{ return fullFilePath; }
			private set{ fullFilePath = value; }
		}

		public uint CurrentVersion
		{
			get{ return currentVersion; }
			private set{ currentVersion = value; }
		}

		public uint RequiredVersion
		{
			get{ return requiredVersion; }
			private set{ requiredVersion = value; }
		}

		public Int32 BlacklightPortIndex
		{
			get { return this.blacklightPortIndex; }
		}

		public AddinContext.ControlInfo CardIndex
		{
			get {return this.cardIndex;}
		}

		public void ChangeCommand(String deviceName, uint current, uint required)
		{
			CurrentVersion = current;

			// Checks run in order: a zero required version wins even when current is also zero,
			// and only a nonzero mismatch enables the update button.
			if ( 0 == required )										// can't update - no file
			{
				this.versionFunction.CopyCommand( deviceName, CurrentVersion, required, "Error: Missing update file", false );
			}
			else if (CurrentVersion == required) 						// firmware is up to date
			{																// no need to show warning text as button won't update					
				this.versionFunction.CopyCommand( deviceName, CurrentVersion, required, "Up to date", false );
			}
			else 															// update card firmware
			{
				this.versionFunction.CopyCommand( deviceName, CurrentVersion, required, "Press and hold button to start update (refer to install notes)", true );
			}
		}

		internal void UncheckAssembly()
		{
			versionFunction.AddIcon();
		}

		public void IncreaseSolution(BlacklightDeviceStatus deviceStatus)
		{
			switch (deviceStatus.DeviceType)  
			{
				case BlacklightDeviceType.ConcentratorNone:    // wipe out recorded version
				{
					UncheckAssembly();
					break;
				}
				case BlacklightDeviceType.Concentrator051:
				{
					// Path and required version are stored before ChangeCommand so a later update
					// request uses the file matching this device type.
					FullFilePath = Path.Combine( ProcessUtil.ExecutableDirectory, "Firmware051", "Firmware051.cdf" );
					RequiredVersion = PageToken.RequiredVersion051;

					switch (CardIndex)
					{
						case AddinContext.ControlInfo.activeSession:
							ChangeCommand( String.Format("BLII/MADI Concentrator 051 Card {0}", 
								BlacklightPortIndex), deviceStatus.LowerVer, RequiredVersion);
							break;
						case AddinContext.ControlInfo.parentLock:
							// For a plain 051 device only the card 1 scope shows a version; card 2
							// is reset.
							UncheckAssembly();                          // invalid for card 2
							break;
                    }
					break;
				}
				case BlacklightDeviceType.Concentrator051Twin:
				{
					FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051Twin", "Firmware051Twin.cdf" );
					RequiredVersion = PageToken.RequiredVersion051Twin;

					switch (CardIndex)
					{
						case AddinContext.ControlInfo.activeSession:
							// Twin devices report both cards: card 1 uses LowerVer with suffix a
							// and card 2 uses UpperVer with suffix b, e.g. port 3 gives "Card 3a"
							// and "Card 3b".
							ChangeCommand( String.Format("BLII/MADI Concentrator 051 Card {0}a", 
								BlacklightPortIndex), deviceStatus.LowerVer, RequiredVersion);
							break;
						case AddinContext.ControlInfo.parentLock:
							ChangeCommand( String.Format("BLII/MADI Concentrator 051 Card {0}b", 
								BlacklightPortIndex), deviceStatus.UpperVer, RequiredVersion);
							break;
					}
					break;
				}
				default: 
				{
					traceSource.TraceEvent(TraceEventType.Information, 0,
						String.Format("SetDeviceType - ResetCurrentVersion as we don't handle {0}", deviceStatus.DeviceType));
					UncheckAssembly();
					break;
				}
			}
		}
	}
} 
