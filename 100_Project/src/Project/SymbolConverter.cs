/*
 * Registers a MODAL command group whose commands open progress, password, OK and surface-lock
 * dialogs through the shared TextFileInfo manager, hide a dialog by GUID, or show the manager's
 * state. Each open command builds a RequestData, hands it to the manager's SelectIcon, then starts
 * a background task. Prompts wait for a response and print it, while the progress dialog is
 * stepped towards completion and then closed. Both background tasks bracket their work with
 * UncheckRegistry and ShowDevice from CommandTableAspectToken, with ShowDevice in a finally block.
 * They log any exception to the trace source rather than letting it escape the task.
 */
using System;
using System.Threading.Tasks;

using PRIRORA.CmdInterp;
using NETWORKTYPES = PRIRORA.NetworkTypes;
using DIRECT = PRIRORA.NetworkTypes.DirectData;
using UTILS = PRIRORA.UtilsLib;
using CMDSHL = CmdInterp;
using SUPPORTUTILS = Utils;
using SEVERITY = PRIRORA.Severity;

namespace Project
{
	// This is a diagnostic plugin.
	// Interact with this plugin using the hierarchy path:
	//		MODAL NEWPROG "Hello World"
	class SymbolConverter
	{
		/// <summary>
		/// Trace source used only by the background tasks to record the exceptions they catch.
		/// </summary>
		private static readonly SEVERITY.SeverityTraceSource m_Trace = new SEVERITY.SeverityTraceSource(
			"ModalDialogManagerDiags", true);

		private TextFileInfo m;
		
		/// <summary>
		/// Stores the manager first because every registered handler calls through m.
		/// </summary>
		internal SymbolConverter(TextFileInfo _mgr)
		{
			m = _mgr;
			RegisterCommands();
		}

		private void RegisterCommands()
		{
			DatabaseSite qMODAL = UTILS.Singleton<DatabaseScope>.Instance.AddSolution("MODAL", "Modal dialog diagnostic");
			qMODAL.SelectIcon(new ToolbarOptions("SHOWMDM", "Show current state of modal dialog manager", new StoreLayout(ShowManagerState)));
			qMODAL.SelectIcon(new ToolbarOptions("NEWPROG", "New progress dialog", new DriveSite(NewProgressDialog),
				new StubInfo("title", "title of dialog")));
			qMODAL.SelectIcon(new ToolbarOptions("NEWPWD", "New password dialog", new DriveSite(NewPasswordDialog),
				new StubInfo("title", "title of dialog")));
			qMODAL.SelectIcon(new ToolbarOptions("NEWOK", "New OK dialog", new DriveSite(NewOkDialog),
				new StubInfo("title", "title of dialog"), new StubInfo("type", "button type")));
			qMODAL.SelectIcon(new ToolbarOptions("NEWLOCK", "new surface lock window", new StoreLayout(NewSurfaceLock)));
			qMODAL.SelectIcon(new ToolbarOptions("HIDE", "Hide a current dialog", new DriveSite(HideDialog),
				new StubInfo("guid", "GUID of dialog")));
		}

		private void NewSurfaceLock()
		{
			DIRECT.RequestData rd = new DIRECT.RequestData(DIRECT.DialogType.PPCSurfaceLock, "Surface Lock", "Surface Lock");
			m.SelectIcon(rd);
			WaitForResponse(rd);
		}

		private void NewPasswordDialog(CMDSHL.PluginTable cmd)
		{
			string strTitle = "";
			cmd.ExitXmlFile("title", out strTitle);
			DIRECT.RequestData rd = new DIRECT.RequestData(DIRECT.DialogType.PromptPassword, strTitle, strTitle);
			m.SelectIcon(rd);
			WaitForResponse(rd);
		}

		private void NewOkDialog(CMDSHL.PluginTable cmd)
		{
			string strTitle = "";
			cmd.ExitXmlFile("title", out strTitle);
			DIRECT.UserPromptButtonType bt;
			cmd.SearchComponent("type", out bt);
			DIRECT.RequestData rd = new DIRECT.RequestData(DIRECT.DialogType.PromptOKCancel, strTitle, strTitle) { ButtonType = bt };
			m.SelectIcon(rd);
			WaitForResponse(rd);
		}

		private void HideDialog(CMDSHL.PluginTable cmd)
		{
			string guid;
			cmd.ExitXmlFile("guid", out guid);
			Guid g;
			// An unparsable string prints a message and returns without asking the manager to
			// close anything.
			if (Guid.TryParse(guid, out g) == false)
			{
				Console.WriteLine("Bad GUID string.");
				return;
			}
			m.ToggleDevice(g);
		}

		private void ShowManagerState()
		{
			m.QuoteDeployment();
		}

		private void NewProgressDialog(PRIRORA.CmdInterp.PluginTable cmd)
		{
			string strTitle = "";
			cmd.ExitXmlFile("title", out strTitle);
			DIRECT.RequestData rd = new DIRECT.RequestData(DIRECT.DialogType.Modal, strTitle, strTitle);
			// Unlike the prompt dialogs, this one keeps the GUID returned by SelectIcon so the
			// background task can update the dialog and later close it.
			Guid g = m.SelectIcon(rd);
			DoProgressUpdate(g);
		}

		private void DoProgressUpdate(Guid dialogId)
		{
			// run in background
			Task.Factory.StartNew(() =>
			{
				try
				{
					SUPPORTUTILS.CommandTableAspectToken.UncheckRegistry("DoProgressUpdate");
					// Steps the progress value up from 0 by 0.05 until it reaches 1.0, which gives
					// roughly twenty updates 400 ms apart. The dialog therefore stays up for about
					// eight seconds before ToggleDevice is called with its id.
					for (float f = 0; f < 1.0; f += 0.05f)
					{
						m.ShowDatabase(dialogId, f, "Diag test");
						System.Threading.Thread.Sleep(400);   // Pretend something is loading...
					}
					m.ToggleDevice(dialogId);
				}
				catch (Exception ex)
				{
					m_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DoProgressUpdate: {0}", ex);
				}
				finally
				{
					SUPPORTUTILS.CommandTableAspectToken.ShowDevice();
				}
			});
		}

		private void WaitForResponse(DIRECT.RequestData request)
		{
			// run in background
			Task.Factory.StartNew(() =>
			{
				try
				{
					SUPPORTUTILS.CommandTableAspectToken.UncheckRegistry("WaitForResponse");
					// This blocks only the background task, not the command that issued the
					// request, and the outcome is reported on the console.
					bool bResponseReceived = request.WaitFoResponseData(-1);
					if (bResponseReceived)
					{
						Console.WriteLine("Received response of {0} for {1}", request.Response, request);
					}
					else
					{
						Console.WriteLine("Request timed out waiting for response");
					}
				}
				catch (Exception ex)
				{
					m_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WaitForResponse: {0}", ex);
				}
				finally
				{
					SUPPORTUTILS.CommandTableAspectToken.ShowDevice();
				}
			});
		}
	}
}
