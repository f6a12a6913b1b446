using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.ModalDialog;
using PRIRORA.TalbeVik.Networking;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using AssignerClient;


using RemoteDisplayEventArgs = PRIRORA.NetworkTypes.DirectData.DirectDataEventArgs;

namespace Project
{
	/// <summary>
	/// Manages modal dialogs over the local and remote radios.
	/// </summary>
	public class TextFileInfo // UP-185
	{
		private readonly object lockObject;

		/// <summary>
		/// Data traffic for this radio's dialogs, plus the callback for response.
		/// </summary>
		private readonly List<Tuple<DialogData, DialogResponse>> localDialogs;

		/// <summary>
		/// Data traffic for all other dialogs, not including the callback for response.
		/// </summary>
		private readonly List<DialogData> remoteDialogs;

		/// <summary>
		/// Handle passed in on the constructor.
		/// </summary>
		private readonly IModalDialogDisplay dialogDisplay;

		/// <summary>
		/// GUID for this object instance, used as the source address on transmitted commands.
		/// </summary>
		private readonly Guid instanceId;

		/// <summary>
		/// MAC address associated with this radio.
		/// </summary>
		private readonly string macAddress;

		/// <summary>
		/// True if this object belongs to an operator console; false if it belongs to an asset radio.
		/// </summary>
		private readonly bool isOpConsole;

		private readonly ComponentType componentType;

		/// <summary>
		/// Provides access to the data transport module.
		/// </summary>
		private readonly ContextTable commsChannel;

		/// <summary>
		/// Trace source for informational events.
		/// </summary>
		private static readonly SeverityTraceSource
		traceSource =
			new SeverityTraceSource("ModalDialogManager", SourceLevels.Warning, true, false);

		/// <summary>
		/// Registers for data transport callbacks, sets up transmit queue.
		/// </summary>
		/// <param name="display">Object that the modal dialog window uses to communicate results.</param>
		/// <param name="role">Role that this object is created for: operator's or asset.</param>
		/// <param name="channel">Object that provides access to the UDP layer.</param>
		public TextFileInfo(
			IModalDialogDisplay   display,
			ComponentType        role,
			ContextTable channel)
		{
			// UP-186 - Constructor.  Save parameters, initialize state.

			lockObject   = new object();
			instanceId = Guid.NewGuid();
			macAddress  = Singleton<HostNetworkInfo>.Instance.GetMainMacAddress();
			localDialogs    = new List<Tuple<DialogData, DialogResponse>>();
			dialogDisplay  = display;
			remoteDialogs = new List<DialogData>();
			if (display != null)
			{
				display.ResponseCallback += DisplayOnResponseCallback;
			}
			isOpConsole = role == ComponentType.OpConsole;
			componentType = role;
			commsChannel = channel;
			commsChannel.sessionCache += CommsChannelOnDataReceive;
			commsChannel.uriHandle += CommsChannelOnCommsStateChange;


			sendQueue = new RegistryDesignerAspectToken(role + " Modal Dialog Manager Send Requests", traceSource, ThreadPriority.Normal);
		}

		private readonly RegistryDesignerAspectToken sendQueue;

		/// <summary>
		/// Initiate a new dialog.
		/// </summary>
		/// <param name="request">Details of the dialog to be displayed.</param>
		/// <remarks>Called by this radio's entity.</remarks>
		/// <returns>GUID of the newly created dialog.</returns>
		public Guid SelectIcon(RequestData request)
		{
			// UP-188 - Public ShowDialog(RequestData).  Create a DialogData object and send it.

			try
			{
				Guid dialogId = Guid.NewGuid();
				var dialog = new DialogData(instanceId, componentType, dialogId, DateTime.Now, macAddress, request);

				request.DialogId = dialogId;
				bool lockTaken = false;
				var lockObj = lockObject;
				try
				{
					Monitor.Enter(lockObj, ref lockTaken);
					traceSource.TraceEvent(
						TraceEventType.Verbose,
						0,
						"ShowDialog of type {0} with dialog title {1}, ID={2}",
						request.DialogType, request.TitleText, dialogId);

					localDialogs.Add(new Tuple<DialogData, DialogResponse>(dialog, request.OnResponseReceived));
					UpdateDisplay();
					this.QueueSend(SendDataToRelay, new DialogDataEventArgs(GetAllDialogs(), instanceId, txSeqNo++));
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(lockObj);
					}
				}

				return dialogId;
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "ShowDialog: Exception {0}", ex);
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Update an existing dialog's content.
		/// </summary>
		/// <param name="dialogId">GUID of the dialog to update.</param>
		/// <param name="progress">Progress value, 0.0 to 1.0</param>
		/// <param name="bodyText">Text to display in body area of the window.</param>
		/// <remarks>Called by this radio's entity.</remarks>
		public void ShowDatabase(Guid dialogId, float progress, string bodyText)
		{
			// UP-189 - Public UpdateDialog(Guid,float,label).  Update the BodyData and Progress properties in the stored dialog, then send it.

			try
			{
				bool lockTaken = false;
				var lockObj = lockObject;
				try
				{
					Monitor.Enter(lockObj, ref lockTaken);
					traceSource.TraceEvent(
						TraceEventType.Verbose,
						0,
						"UpdateDialog ID={0} progress={1}",
						dialogId, progress);

					Tuple<DialogData, DialogResponse> entry = FindLocalDialog(dialogId);

					if (entry == null)
					{
						traceSource.TraceEvent(
							TraceEventType.Warning,
							0,
							"UpdateDialog couldn't find dialog with ID {0}",
							dialogId);
					}
					else
					{
						if (progress > 1)
						{
							traceSource.TraceEvent(
								TraceEventType.Warning,
								0,
								"UpdateDialog Id {0} progress {1} was over 1.0",
								dialogId, progress);

							progress = 1;
						}
						else if (progress < 0)
						{
							traceSource.TraceEvent(
								TraceEventType.Warning,
								0,
								"UpdateDialog Id {0} progress {1} was under 0.0",
								dialogId, progress);

							progress = 0;
						}

						entry.Item1.Progress = progress;
						entry.Item1.BodyText = bodyText;
						UpdateDisplay();
						this.QueueSend(SendDataToRelay, new DialogDataEventArgs(GetAllDialogs(), this.instanceId, txSeqNo++));
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(lockObj);
					}
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDialog: Exception {0}", ex);
			}
		}

		/// <summary>
		/// Hide the indicated dialog window.
		/// </summary>
		/// <param name="dialogId">GUID of the dialog window to hide</param>
		/// <remarks>Called by this radio's entity (either operator or asset).</remarks>
		public void ToggleDevice(Guid dialogId)
		{
			// UP-191 - Public HideDialog(Guid).  Remove the indicated dialog and send the updated dialog list.

			try
			{
				bool lockTaken = false;
				var lockObj = lockObject;
				try
				{
					Monitor.Enter(lockObj, ref lockTaken);
					traceSource.TraceEvent(
						TraceEventType.Verbose,
						0,
						"HideDialog ID={0}",
						dialogId);

					Tuple<DialogData, DialogResponse> entry = FindLocalDialog(dialogId);

					if (entry != null)
					{
						localDialogs.Remove(entry);
						UpdateDisplay();
						this.QueueSend(SendDataToRelay, new DialogDataEventArgs(GetAllDialogs(), instanceId, txSeqNo++));
					}
					else
					{
						traceSource.TraceEvent(TraceEventType.Warning, 0, "HideDialog: Cannot find dialog for GUID {0}", dialogId);
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(lockObj);
					}
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "HideDialog: Exception {0}", ex);
			}
		}

		/// <summary>
		/// Print to the console all dialogs that are currently outstanding.
		/// </summary>
		/// <remarks>Called by this radio's entity.</remarks>
		public void QuoteDeployment()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(lockObject, ref lockTaken);
				Console.WriteLine("{0} Local dialogs:", localDialogs.Count);
				foreach (var localDialog in localDialogs)
				{
					Console.WriteLine("LOCAL: {0} {1}", localDialog.Item1, localDialog.Item2);
				}

				Console.WriteLine("{0} Remote dialogs:", remoteDialogs.Count);
				foreach (var remoteDialog in remoteDialogs)
				{
					Console.WriteLine("REMOTE: {0}", remoteDialog);
				}

				Console.WriteLine("Last tx sequence number={0}, last rx sequence number={1}", txSeqNo - 1, rxSeqNo);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockObject);
				}
			}
		}


		/// <summary>
		/// Send dialog data over the communications module.
		/// </summary>
		/// <param name="eventArgs">Dialog data to send.</param>
		private void SendDataToRelay(RemoteDisplayEventArgs eventArgs)
		{
			// UP-192 - SendDataToRelay.  If the UDP layer is ready, send dialog data.

			try
			{
				if (commsChannel.ClearPlugin == AspectSerializer.activeFont)
				{
					commsChannel.SortVector(eventArgs);
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "SendDataToRelay: exception with data {0}: {1}", eventArgs.GetType(), ex);
			}
		}

		/// <summary>
		/// Called when data arrives via UDP.
		/// </summary>
		/// <param name="eventArgs">Dialog data that was received.</param>
		private void CommsChannelOnDataReceive(object sender, EventArgs eventArgs)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "CommsChannelOnDataReceive called with datatype {0}", eventArgs.GetType());
			if (eventArgs is DialogDataEventArgs)
			{
				var dialogArgs = eventArgs as DialogDataEventArgs;

				// In theory, this shouldn't be possible
				// because our senders don't send data to themselves.
				// UP-193 - DisplayOnDataReceived.  Ignore data originating from this radio.  Store the reported list of dialogs and update the radio's display.
				if (dialogArgs.SourceId != instanceId)
				{
					HandleRemoteDialogs(dialogArgs);
				}
			}
			if (eventArgs is DialogResponseDataEventArgs)
			{
				// UP-194 - Call HandleDialogResponse.
				HandleDialogResponse((eventArgs as DialogResponseDataEventArgs).Response);
			}
		}

		private void CommsChannelOnCommsStateChange(object sender, EventArgs eventArgs)
		{
			// UP-195 - CommsChannelOnCommsStateChange.  If we've gone offline, clear the remote dialog list; when we come online, publish our dialog list.

			try
			{
				var stateArgs = eventArgs as AssistantSet;
				if (stateArgs != null)
				{
					if (stateArgs.ChannelState == ClientConnectionState.Closed)
					{
						// Drop the remote dialogs when we go offline.

						HandleRemoteDialogs(new DialogDataEventArgs(
								new List<DialogData>(),
								Guid.Empty,
								0));
					}

					// Publish our dialog list when we come online.

					if (stateArgs.ChannelState == AspectSerializer.activeFont)
					{
						bool lockTaken = false;
						try
						{
							Monitor.Enter(lockObject, ref lockTaken);

							// UP-563
							this.QueueSend(SendDataToRelay, new DialogDataEventArgs(GetAllDialogs(), instanceId, txSeqNo++));
						}
						finally
						{
							if (lockTaken)
							{
								Monitor.Exit(lockObject);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "CommsChannelOnCommsStateChange: Exception {0}", ex);
			}
		}

		/// <summary>
		/// Store peers' dialogs, and pick out one to display.
		/// </summary>
		/// <param name="eventArgs">Data received from UDP.</param>
		private void HandleRemoteDialogs(DialogDataEventArgs eventArgs)
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(lockObject, ref lockTaken);
				rxSeqNo = eventArgs.SeqNo;
				traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRemoteDialogs with seq no {0}", eventArgs.SeqNo);
				remoteDialogs.Clear();                                // This is a list of remote dialogs
				foreach (DialogData remoteDialog in eventArgs.Dialogs)
				{
					if (remoteDialog.SourceId != instanceId)
					{
						if (remoteDialog.DialogDisplayScope != NetworkDisplayScope.AllRadios
							|| remoteDialog.CreationMacAddress == macAddress)
						{
							if (remoteDialog.DialogDisplayScope != NetworkDisplayScope.SpecifiedRadios
								|| remoteDialog.MacAddressList.Contains(macAddress))
							{
								if (remoteDialog.DialogDisplayTarget != AppDisplayScope.OpConsole
									|| isOpConsole)
								{
									remoteDialogs.Add(remoteDialog);
								}
							}
						}
					}
				}

				UpdateDisplay();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockObject);
				}
			}
		}

		/// <summary>
		/// Dismiss the modal dialog when a response is received.
		/// </summary>
		/// <param name="response">Response data holding the dialog ID.</param>
		private bool HandleDialogResponse(ResponseData response)
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(lockObject, ref lockTaken);
				traceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					"HandleDialogResponse with response data: {0}",
					response);

				Tuple<DialogData, DialogResponse> entry = FindLocalDialog(response.DialogId);

				// UP-196 - Do we recognize the response?

				if (entry == null)
				{
					// We don't know this dialog.  Probably our dialog manager was restarted.

					return false;
				}

				// UP-197 - DisplayOnDialogResponse.  Invoke the callback for this dialog.

				DialogResponse callback = entry.Item2;
				if (callback != null)
				{
					callback(response);
				}

				// UP-198 - Hide the dialog.

				this.ToggleDevice(response.DialogId);
				return true;
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "HandleDialogResponse: Exception {0}", ex);
				return false;
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockObject);
				}
			}
		}

		/// <summary>
		/// Handle responses from the dialog window on this radio.
		/// </summary>
		/// <param name="eventArgs">Data packet in eventArgs.</param>
		private void DisplayOnResponseCallback(object sender, DialogResponseDataEventArgs eventArgs)
		{
			// UP-199 - DisplayOnResponseCallback (dialog response callback).  If we didn't recognize the response, forward it to our peers.

			traceSource.TraceEvent(
				TraceEventType.Verbose,
				0,
				"DisplayOnResponseCallback with type {0} from {1}",
				eventArgs.Response.Type,
				eventArgs.Response.DialogId);
			bool handled = HandleDialogResponse(eventArgs.Response);
			if (!handled)
			{
				this.QueueSend(SendDataToRelay, eventArgs);
			}
		}

		/// <summary>
		/// Request re-display of the top-level dialog, if any.
		/// </summary>
		private void UpdateDisplay()
		{
			// UP-200 - Display the top-level dialog if any.

			DialogData   dialog = GetDialogToDisplay();

			traceSource.TraceEvent(
				TraceEventType.Verbose,
				0,
				"UpdateDisplay called: current dialog is {0}",
				dialog == null ? "NULL" : dialog.ToString());

			if (dialog != null)
			{
				DisplayDialog(dialog);
			}
			else
			{
				RemoveDialog();
			}
		}

		/// <summary>
		/// Queue data to be sent on the send thread.
		/// </summary>
		/// <param name="callback">Method that sends the data.</param>
		/// <param name="request">Data to send.</param>
		private void QueueSend(Action<RemoteDisplayEventArgs> callback, RemoteDisplayEventArgs request)
		{
			// UP-563
			sendQueue.BatchBuildTemplate(() => callback(request));
		}

		/// <summary>
		/// Get all dialogs created on this radio.
		/// </summary>
		/// <returns>Enumeration of local dialogs</returns>
		private IEnumerable<DialogData> GetAllDialogs()
		{
			return localDialogs.Select(es => es.Item1).ToList();
		}

		/// <summary>
		/// Locate a dialog using its GUID.
		/// </summary>
		/// <param name="dialogId">ID to find</param>
		/// <returns>Dialog with this ID, or null if not found.</returns>
		private Tuple<DialogData, DialogResponse> FindLocalDialog(Guid dialogId)
		{
			// UP-203 - Find the local dialog corresponding to the given ID.

			return localDialogs.Find(es => es.Item1.DialogId.Equals(dialogId));
		}

		/// <summary>
		/// Fish out the "best" dialog for this radio to display.
		/// </summary>
		/// <returns>Dialog to display, or null if none</returns>
		private DialogData GetDialogToDisplay()
		{
			// UP-205 - Find local or remote dialog targeted to this radio with the highest type number and highest creation time.

			DialogData	bestDialog = null;

			bestDialog = (this.ChooseBestDialog(this.GetAllDialogs()));
			if (bestDialog == null)
			{
				// No local dialogs; look for a remote one.

				bestDialog = this.ChooseBestDialog(remoteDialogs);
			}

			traceSource.TraceEvent(
				TraceEventType.Verbose,
				0,
				"GetDialogToDisplay returns dialog {0}",
				bestDialog == null
					? "NULL"
					: bestDialog.ToString());

			return bestDialog;
		}

		/// <summary>
		/// Choose the "best" dialog out of this collection.
		/// </summary>
		/// <param name="collection">Collection of dialogs to choose among</param>
		/// <returns>Best dialog, or null if none</returns>
		private DialogData ChooseBestDialog(IEnumerable<DialogData> collection)
		{
			return SortDialogs(collection).FirstOrDefault();
		}

		/// <summary>
		/// Sort a collection by dialog type and then creation time.
		/// </summary>
		/// <param name="collection">Un-sorted collection of dialogs</param>
		/// <returns>Sorted collection</returns>
		private IEnumerable<DialogData> SortDialogs(IEnumerable<DialogData> collection)
		{
			// UP-206 - Sorting function for dialogs: Higher dialog type has higher priority; same dialog type, higher creation time has higher priority.

			return collection.OrderByDescending(es => es.DialogType).ThenByDescending(ts => ts.CreationTime);
		}

		/// <summary>
		/// Dialog currently displayed.
		/// </summary>
		private DialogData currentDialog;

		/// <summary>
		/// The next transmit sequence number.
		/// </summary>
		private int txSeqNo;
		/// <summary>
		/// Last observed sequence number received
		/// </summary>
		private int rxSeqNo;

		/// <summary>
		/// Display a modal dialog.
		/// </summary>
		/// <param name="dialogToDisplay">Data needed to create and display the correct dialog.</param>
		private void DisplayDialog(DialogData dialogToDisplay)
		{
			if (dialogDisplay != null)
			{
				if (currentDialog != null && currentDialog.DialogId != dialogToDisplay.DialogId)
				{
					dialogDisplay.Hide();
				}

				bool hideButtons = macAddress != dialogToDisplay.CreationMacAddress
								   && dialogToDisplay.ButtonDisplayScope == NetworkDisplayScope.AllRadios;

				currentDialog = dialogToDisplay;
				dialogDisplay.Display(new DisplayData(currentDialog) { HideButtons = hideButtons });
			}
		}

		/// <summary>
		/// Remove the modal dialog.
		/// </summary>
		private void RemoveDialog()
		{
			if (dialogDisplay != null)
			{
				dialogDisplay.Hide();
			}
		}
	}
}
