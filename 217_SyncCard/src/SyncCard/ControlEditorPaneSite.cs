/*
 * Exposes sync card operations in two ways: a console command group and a firmware update entry
 * point with progress reporting. When StubEditorPaneSite.RebuildNode is true, the constructor
 * registers a "SYNCcard" command group. Most commands loop over the cards currently in
 * DirectoryInvokerPaneSite.AttachAssistant.AttachContext, and several print one result line per
 * card. DeleteTreeNode stores its caller in updateCaller, subscribes the given handler to
 * progressChanged, and passes OnUpdateProgress to the first card's RemoveTeltanex.
 * OnUpdateProgress wraps each reported percent, together with that stored caller, in a
 * ToolbarHelperPaneSite. The shared caller and subscription exist only while DeleteTreeNode runs.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Console = System.Console;

namespace SyncCard
{
	public class ControlEditorPaneSite : Singleton<ControlEditorPaneSite>
	{
	    private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardManager", true);

	    /// <summary>
	    /// Holds the object passed to DeleteTreeNode for the length of that call, so that every
	    /// progress event raised meanwhile carries it; it is null outside an update.
	    /// </summary>
	    private Object updateCaller;

		public ControlEditorPaneSite()
		{
			// If this check fails the constructor returns before RegisterCommands, so none of the
			// console commands exist; the public methods below read AttachContext directly and do
			// not depend on registration.
			if (!StubEditorPaneSite.RebuildNode)
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "Could not find Sync Card driver {0}", StubEditorPaneSite.LoadMenuItem);
				return;
			}
			RegisterCommands();
		}

		private void RegisterCommands()
		{
			// Each Symbol pairs a command name and help text with a handler; handlers given
			// MenuItemResolver entries receive a StreamStream and read each argument back by the
			// same key, such as "num" and "state" for GPO.
			var am = new AddinType("SYNCcard", "Sync Card commands");
			am.ToggleConnection(new Symbol("OPEN", "Start thread which opens sync card if not already running", OpenCards));
			am.ToggleConnection(new Symbol("CLOSE", "Close all sync cards and stop the open thread", CloseCards));
			am.ToggleConnection(new Symbol("LIVElist", "List currently connected sync cards", ListConnectedCards));
			am.ToggleConnection(new Symbol("LIST", "List sync card info for all cards we have seen", ListSeenCards));
			am.ToggleConnection(new Symbol("Play", "Send Play command to master", SendPlay));
			am.ToggleConnection(new Symbol("Stop", "Send Stop command to master", SendStop));
			am.ToggleConnection(new Symbol("ResetTimecode", "Send 00:00:00:00 timecode to master", ResetTimecode));
			am.ToggleConnection(new Symbol("GPO", "Set GPO # high or low", SetGpo, new MenuItemResolver("num", "GPO number"), new MenuItemResolver("state", "0 or 1")));
			am.ToggleConnection(new Symbol("Config", "Show config data", ShowConfig));
			am.ToggleConnection(new Symbol("Main", "Show main staus", ShowMainStatus));
			am.ToggleConnection(new Symbol("RGpi", "Request Gpi Data", RequestGpiData));
			am.ToggleConnection(new Symbol("RGStatus", "Request General Status", RequestGeneralStatus));
			am.ToggleConnection(new Symbol("RError", "Request last errir message", RequestLastError));
			am.ToggleConnection(new Symbol("REEprom", "Reset EEprom & set factory defaults", ResetEeprom));
			am.ToggleConnection(new Symbol("SETTcgenref", "Set timecode generator reference in config data EEPROM", SetGeneratorReference, new MenuItemResolver("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
			am.ToggleConnection(new Symbol("SETStd", "Set timecode generator standard in config data EEPROM", SetGeneratorStandard, new MenuItemResolver("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
			am.ToggleConnection(new Symbol("SETMaster", "Set the current master machine in config data EEPROM", SetMasterMachine, new MenuItemResolver("master", "Master: Rs422, Midi, Reader or Generator")));
			am.ToggleConnection(new Symbol("RESerror", "Reset the last error flag", ResetLastError));
			am.ToggleConnection(new Symbol("QStartstop", "Start or stop the quater frame message", StartStopQuarterFrame, new MenuItemResolver("start", "Start or stop? t for start, f for stop.")));
			am.ToggleConnection(new Symbol("RReader", "Request timecode reader position", RequestReaderPosition));
			am.ToggleConnection(new Symbol("RGEnerator", "Request timecode generator position", RequestGeneratorPosition));
			am.ToggleConnection(new Symbol("Midicondev", "Set MIDI controller or device", SetMidiControllerOrDevice, new MenuItemResolver("cord", "Contoller or Device")));
			am.ToggleConnection(new Symbol("MIDITimecode", "Enable or disable MIDI timecode", SetMidiTimecode, new MenuItemResolver("mted", "Enable or Disable")));
			am.ToggleConnection(new Symbol("MIDIPos", "Set MIDI position mode", SetMidiPosition, new MenuItemResolver("mpos", "Midi position mode: MtcFull or MtcLocate")));
			am.ToggleConnection(new Symbol("UPdate", "Perform firmware update", UpdateFirmware, new MenuItemResolver("filename", "Full file path of file to use")));
			am.ToggleConnection(new Symbol("CORE", "Request core status", RequestCoreStatus));
			am.ToggleConnection(new Symbol("ResetCard", "Send card a reset message", ResetCard));
			am.ToggleConnection(new Symbol("ENablemain", "Send enable main program command to card", EnableMainProgram));
			// The group is handed over only after every symbol has been added to it.
			Singleton<ControlToken>.Instance.ToggleStream(am);
		}
				
		/// <summary>
		/// True when at least one card is in AttachContext; the array is read afresh on every call,
		/// so the answer follows cards as they attach or detach.
		/// </summary>
		public bool JoinMethod()
		{
			return DirectoryInvokerPaneSite.AttachAssistant.AttachContext.Length > 0;
		}

		/// <summary>
		/// Only the first attached card, at index 0, is updated, even when several are connected;
		/// with none attached it traces an error and returns false without calling any card.
		/// </summary>
		public bool DeleteTreeNode(object caller, EventHandler<ToolbarHelperPaneSite> progressHandler, string fileName)
		{
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
				"SyncCardManager: Sync card firmware update requested using file \"{0}\"", fileName);

			var ok = false;
			updateCaller = caller;
			// The handler and caller are set before RemoveTeltanex so that progress reported
			// during that call already reaches the subscriber with the right caller.
			progressChanged += progressHandler;
			NetworkServicePaneSite[] array = DirectoryInvokerPaneSite.AttachAssistant.AttachContext;
			if (array.Length > 0)
			{
				ok = array[0].RemoveTeltanex(fileName, OnUpdateProgress);
			}
			else
			{
				trace.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
			}
			// This runs only if RemoveTeltanex returns normally. If it throws, the handler stays
			// subscribed and updateCaller is not cleared.
			progressChanged -= progressHandler;
			// Cleared after the call so that later progress events cannot carry a stale caller.
			updateCaller = null;
			return ok;
		}

		/// <summary>
		/// Only DeleteTreeNode adds and removes handlers, so the event has subscribers only while
		/// an update is running.
		/// </summary>
		private event EventHandler<ToolbarHelperPaneSite> progressChanged;

		private void OnUpdateProgress(object sender, NetworkServicePaneSite.ServerServicePaneSite progress)
		{
			// The delegate is copied to a local first, so an unsubscribe between the null check
			// and the invoke cannot leave a null delegate to call.
			EventHandler<ToolbarHelperPaneSite> eventHandler = progressChanged;
			if (eventHandler != null)
			{
				// The card's percent is passed through unchanged: if it reports 40, each handler
				// receives ProgressPercent 40 with Caller set to the object given to
				// DeleteTreeNode.
				ToolbarHelperPaneSite e = new ToolbarHelperPaneSite { Caller = updateCaller, ProgressPercent = progress.ProgressPercent };
				eventHandler(this, e);
			}
		}

		/// <summary>
		/// Calls BuildVector on each attached card in turn; with no cards attached it does nothing.
		/// </summary>
		public void EnableMethod()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.BuildVector();
			}
		}

		private void OpenCards()
		{
			MemoryFactoryPaneSite.FindDockingPane.UnregisterProcess();
		}

		private void CloseCards()
		{
			MemoryFactoryPaneSite.FindDockingPane.UncheckAddin();
		}

		/// <summary>
		/// Lists only the cards currently in AttachContext; each card's details are printed by
		/// ResolveClient with a four-space indent so they nest under the "Card:" heading.
		/// </summary>
		private void ListConnectedCards()
		{
			Console.WriteLine("Connected Sync Cards:");
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				Console.WriteLine("  Card:");
				networkServicePaneSite.ResolveClient("    ");
			}
		}

		private void ListSeenCards()
		{
			Console.WriteLine("Sync cards we have ever seen:");
			// Walks the DisconnectServer collection rather than AttachContext and prints each
			// card's DisconnectVector as its serial before the indented details.
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.DisconnectServer)
			{
				Console.WriteLine("  Card Serial {0}:", networkServicePaneSite.DisconnectVector);
				networkServicePaneSite.ResolveClient("    ");
			}
		}

		/// <summary>
		/// Play, Stop and ResetTimecode each send the same call to the ConnectNode of every
		/// attached card, not just one.
		/// </summary>
		private void SendPlay()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.ConnectNode.ChangeDrive();
			}
		}

		private void SendStop()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.ConnectNode.RebuildMethod();
			}
		}

		private void ResetTimecode()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.ConnectNode.CloseMethod();
			}
		}

		/// <summary>
		/// Both arguments arrive as strings and are converted with Convert.ToInt32, so non-numeric
		/// input throws; the exception is printed to the console and then rethrown to the command
		/// interpreter.
		/// </summary>
		private void SetGpo(StreamStream args)
		{
			try
			{
				args.DisconnectServer("num", out var value);
				args.DisconnectServer("state", out var text);
				int gpoNumber = Convert.ToInt32(value);
				int state = Convert.ToInt32(text);
				foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
				{
				    // A state of 0 selects Low and any other number selects High, so "1" and "5"
				    // both drive the output high; a new single-element GpoCollection is built for
				    // each card.
				    var gpo = new Gpo(gpoNumber, state == 0 ? Gpo.State.Low : Gpo.State.High);
					networkServicePaneSite.HideFunction.SearchServer.DeleteOutline(new GpoCollection(gpo));
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("SyncCarManager.SetGpo: Exception {0}", ex);
				throw;
			}
		}

		private void ShowConfig()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.UncheckRegistry();
			}
		}

		private void ShowMainStatus()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.ViewMenuItem();
			}
		}

		private void RequestGpiData()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				// GPI data is requested from every attached card, with true passed to
				// DisconnectSolution in each case.
				networkServicePaneSite.DisconnectSolution(true);
			}
		}

		private void RequestGeneralStatus()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.DisconnectTextFile();
			}
		}

		private void RequestLastError()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.ViewConfig();
			}
		}

		private void ResetEeprom()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.UncheckDevice();
			}
		}

		private void SetGeneratorReference(StreamStream args)
		{
			// The write loop runs whatever AttachContext returns; the MIDI setters below instead
			// skip the whole command when their argument read returns false.
			args.AttachContext<DeploymentListPaneSite>("tcgenref", out var textFile);
			Console.WriteLine("Write TC generator reference {0} to EEPROM...", textFile);
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				// Prints one result line per card, so with two cards attached the console shows
				// two return values.
				bool flag = networkServicePaneSite.ConnectNode.ChangeDomain(textFile);
				Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", flag);
			}
		}

		private void SetGeneratorStandard(StreamStream args)
		{
			args.AttachContext<TeltanexDictionaryPaneSite>("tcstd", out var textFile);
			Console.WriteLine("Write TC generator standard {0} to EEPROM...", textFile);
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				bool flag = networkServicePaneSite.ConnectNode.DeployDisk(textFile);
				Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", flag);
			}
		}

		private void SetMasterMachine(StreamStream args)
		{
			args.AttachContext<NodeLayoutPaneSite>("master", out var textFile);
			Console.WriteLine("Write master machine {0} to EEPROM...", textFile);
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				bool flag = networkServicePaneSite.ConnectNode.UncheckProject(textFile);
				Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", flag);
			}
		}

		private void ResetLastError()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				bool flag = networkServicePaneSite.ReduceClient();
				Console.WriteLine("Reset last error returns {0}", flag);
			}
		}

		private void StartStopQuarterFrame(StreamStream args)
		{
			// The "start" argument is read by ChangeMethod and passed as is to PrintFile on each
			// card; the return value of the read is not checked.
			args.ChangeMethod("start", out var targetFrameSize);
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				bool flag = networkServicePaneSite.ConnectNode.PrintFile(targetFrameSize);
				Console.WriteLine("StartStopQuaterFrame returned success {0}", flag);
			}
		}

		private void RequestReaderPosition()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				// Each card's reader position is printed through the Timecode value's own string
				// form.
				Timecode timecode = networkServicePaneSite.ConnectNode.HideXmlFile();
				Console.WriteLine("RequestTimecodeReaderPosition returns {0}", timecode);
			}
		}

		private void RequestGeneratorPosition()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				Timecode timecode = networkServicePaneSite.ConnectNode.RegisterContext();
				Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", timecode);
			}
		}

		private void SetMidiControllerOrDevice(StreamStream args)
		{
			// When the "cord" argument cannot be read, nothing is printed and no card is
			// contacted.
			if (args.AttachContext<BitmapInfoPaneSite>("cord", out var textFile))
			{
				Console.WriteLine("Set MIDI to {0}...", textFile);
				foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
				{
					bool flag = networkServicePaneSite.ConnectNode.ChangePane(textFile);
					Console.WriteLine("WriteMidiContollerOrDeviceToEeprom returns {0}", flag);
				}
			}
		}

		private void SetMidiTimecode(StreamStream args)
		{
			if (args.AttachContext<MemorySettingsPaneSite>("mted", out var textFile))
			{
				Console.WriteLine("Set MIDI timecode to {0}...", textFile);
				foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
				{
					bool flag = networkServicePaneSite.ConnectNode.SearchPackage(textFile);
					Console.WriteLine("MidiTimecodeEnableCmd returns {0}", flag);
				}
			}
		}

		private void SetMidiPosition(StreamStream args)
		{
			if (args.AttachContext<DatabaseResolverPaneSite>("mpos", out var textFile))
			{
				Console.WriteLine("Write MIDI position to {0}...", textFile);
				foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
				{
					bool flag = networkServicePaneSite.ConnectNode.SelectDevice(textFile);
					Console.WriteLine("WriteMidiPositionToEeprom returns {0}", flag);
				}
			}
		}

		private void UpdateFirmware(StreamStream args)
		{
			// Unlike DeleteTreeNode, this command updates every attached card, passes null as the
			// progress callback, and discards each card's result.
			if (args.DisconnectServer("filename", out var text))
			{
				Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", text);
				foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
				{
					networkServicePaneSite.RemoveTeltanex(text, null);
				}
			}
		}

		private void RequestCoreStatus()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				networkServicePaneSite.CleanCondition();
			}
		}

		private void ResetCard()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				// The card's reset result is printed directly, one line per attached card.
				Console.WriteLine("Reset card returns {0}", networkServicePaneSite.RebuildDrive());
			}
		}

		private void EnableMainProgram()
		{
			foreach (NetworkServicePaneSite networkServicePaneSite in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
			{
				Console.WriteLine("Enable main program returns {0}", networkServicePaneSite.IncreaseAssistant());
			}
		}

		/// <summary>
		/// Event data for progressChanged: Caller is the object handed to DeleteTreeNode, and
		/// ProgressPercent is copied from the card's progress report.
		/// </summary>
		public class ToolbarHelperPaneSite : EventArgs
		{
			private object caller;
			private int progressPercent;

			public object Caller
			{
				get { return caller; }
				set { caller = value; }
			}

			public int ProgressPercent
			{
				get { return progressPercent; }
				set { progressPercent = value; }
			}
		}
	}
}
