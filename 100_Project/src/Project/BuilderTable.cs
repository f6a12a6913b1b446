/*
 * The constructor registers a MODAL command group on the ControlToken singleton and binds each
 * command to a handler that reads its named arguments and builds a RequestData for the
 * EmulatorStack it was given. Surface lock, password and OK requests go to DisableNode, which
 * waits in a separate task and prints the response. Progress requests instead start a task that
 * pushes progress updates and then hides the dialog by the returned Guid. Each task brackets its
 * work with ControlProviderPaneSite.CloseConfig and DisableNode and logs exceptions to one shared
 * trace source.
 */
using System;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace Project
{
	/// <summary>
	/// Support for modal dialog manager testing.
	/// It adds console commands for showing the state of the modal dialog manager,
	/// raising progress, password, prompt and surface lock dialogs, and hiding a dialog by its GUID.
	/// </summary>
	internal class BuilderTable
	{
		/// <summary>
		/// Shared by all instances and used by both kinds of background task for error tracing.
		/// </summary>
		private static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ModalDialogManagerDiags", true);

		private readonly EmulatorStack childHandler;

		internal BuilderTable(EmulatorStack childHandler)
		{    
			this.childHandler = childHandler;
			// The commands exist only after construction; each Symbol pairs a name, help text,
			// handler and its argument descriptors.
			DetachMenu();
		}

		private void DetachMenu()
		{
			AddinType mainController = Singleton<ControlToken>.Instance.DisposePlugin("MODAL", "Modal dialog diagnostic");

            mainController.ToggleConnection(new Symbol("SHOWMDM", "Show current state of modal dialog manager", DisconnectServer));
			mainController.ToggleConnection(new Symbol("NEWPROG", "New progress dialog", AttachContext, new MenuItemResolver("title", "title of dialog")));
			mainController.ToggleConnection(new Symbol("NEWPWD", "New password dialog", OrderDisk, new MenuItemResolver("title", "title of dialog")));
			mainController.ToggleConnection(new Symbol("NEWOK", "New OK dialog", RebuildStore, new MenuItemResolver("title", "title of dialog"), new MenuItemResolver("type", "button type")));
			mainController.ToggleConnection(new Symbol("NEWLOCK", "new surface lock window", SearchServer));
			mainController.ToggleConnection(new Symbol("HIDE", "Hide a current dialog", AttachAssistant, new MenuItemResolver("guid", "GUID of dialog")));
		}

		private void SearchServer()
		{
			RequestData diagInfo = new RequestData(DialogType.SurfaceLockDialog, "Surface Lock", "Surface Lock");
			// The Guid returned here is not kept; the response is read later from the request
			// object itself.
			childHandler.ToggleConnection(diagInfo);
			DisableNode(diagInfo);
		}

		private void OrderDisk(StreamStream childHandler)
		{
			String OrderRoot = "";

			childHandler.DisconnectServer("title", out OrderRoot);

			// The title argument is used as both of RequestData's text arguments.
			RequestData progressDialogData = new RequestData(DialogType.PasswordDialog, OrderRoot, OrderRoot);

			this.childHandler.ToggleConnection(progressDialogData);

			DisableNode(progressDialogData);
		}

		private void RebuildStore(StreamStream childHandler)
		{
			String OrderRoot = "";

			childHandler.DisconnectServer("title", out OrderRoot);

			UserPromptButtonType buttonType;

			childHandler.AttachContext("type", out buttonType);

			RequestData promptData = new RequestData(DialogType.PromptDialog, OrderRoot, OrderRoot){ButtonType = buttonType};

			this.childHandler.ToggleConnection(promptData);

			DisableNode(promptData);
		}

		private void AttachAssistant(StreamStream childHandler)
		{
			string OrderRoot = "";

			childHandler.DisconnectServer("guid", out OrderRoot);

            Guid guid;

			// A malformed GUID only prints a message; no dialog is touched.
			if (!Guid.TryParse(OrderRoot, out guid))
			{
				Console.WriteLine("Bad GUID string.");

				return;
			}

			// This is the same call the progress loop uses to close its dialog once it finishes.
			this.childHandler.IncreasePane(guid);
		}

		private void DisconnectServer()
		{
            childHandler.DisconnectBookmark();
		}

        private void AttachContext(StreamStream childHandler)
		{
            string OrderRoot = "";

            childHandler.DisconnectServer("title", out OrderRoot);

			RequestData progressDialogData = new RequestData(DialogType.ProgressDialog, OrderRoot, OrderRoot);

            // Unlike the other requests, this Guid is kept because the update loop must address
            // the dialog by it.
            Guid guid = this.childHandler.ToggleConnection(progressDialogData);

			CloseConfig(guid);
		}

		private void CloseConfig(Guid sessionPosition)
		{
			// Runs as a separate task so the console command returns at once while updates
			// continue.
			Task.Factory.StartNew(() =>
				{
					try
					{
						ControlProviderPaneSite.CloseConfig("DoProgressUpdate");

						float progress = 0.0f;

						// Progress goes 0, 0.05, 0.10 and so on every 400 ms, about 20 updates
						// over roughly 8 seconds; float rounding decides whether the last value
						// sent is near 0.95 or near 1.0.
						while (progress < 1.0)
						{
							childHandler.UncheckAddin(sessionPosition, progress, "Diag test");
							progress += 0.05f;
							System.Threading.Thread.Sleep(400);
						}

						// Reached only when every update succeeded.
						childHandler.IncreasePane(sessionPosition);
					}
					catch (Exception x)
					{
					    BuilderTable.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DoProgressUpdate: {0}", x);
					}
					finally
					{
						// Runs on success and on failure, so every CloseConfig is matched by this
						// call.
						ControlProviderPaneSite.DisableNode();
					}
				});
		}

		private void DisableNode(RequestData childHandler)
		{
			Task.Factory.StartNew(() =>
				{
					try
					{
						ControlProviderPaneSite.CloseConfig("WaitForResponse");
						bool response = childHandler.WaitFoResponseData(-1);
						// A false return is reported as a timeout.
						if (response)
						{
							Console.WriteLine("Received response of {0} for {1}", childHandler.Response, childHandler);
						}
						else
						{
							Console.WriteLine("Request timed out waiting for response");
						}
					}
					catch (Exception x)
					{
						sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WaitForResponse: {0}", x);
					}
					finally
					{
						ControlProviderPaneSite.DisableNode();
					}
				});
		}
	}
}
