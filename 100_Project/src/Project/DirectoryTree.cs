/*
 * Holds two work elements. DirectoryTree runs as a child element: it fetches the server callbacks
 * registered for its callback type and invokes each one for its client. TemplateConverter prepares
 * one CopyToClient data step for a single client when it is built, then runs that step and calls
 * ReplaceDevice.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
	internal class DirectoryTree : IconStream
	{
		private readonly CallbackOpType firstHandler;
		private readonly ProxyClientDetails currentCaption;
		/// <summary>
		/// The base constructor adds this element to the parent's children and subscribes the
		/// parent to its events. A null priority inherits the parent's priority.
		/// </summary>
		public DirectoryTree(IconStream parent, CallbackOpType type, PRIRORA.ProjectLib.ProxyClientDetails cdn, System.Threading.ThreadPriority? priority = null)
			: base(parent, type + " Callbacks for " + cdn.TagName, priority) { firstHandler = type; currentCaption = cdn; }

		static readonly SeverityTraceSource queryID = new SeverityTraceSource("CommandCallbackWorkElement", true);

		protected override void UpdatePath()
		{
			List<NetworkToken> taskList = Singleton<TreeNodeManager>.Instance.Server.Callbacks.PublishClient(firstHandler);
			queryID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", currentCaption.TagName, firstHandler);
			// Tokens are handled in list order, and an exception from one skips the rest and goes
			// to IncreaseStore's error handling.
			taskList.ForEach(Resolve);
		}
		private void Resolve(NetworkToken task)
		{
			task.ConnectDomain(currentCaption, firstHandler);
		}
	}
	internal class TemplateConverter : LineTable
	{
		private ControlManager windowAvailable;
		public TemplateConverter(int jobId, string filename, ControlManager client, List<ControlManager> clients)
			: base(jobId, filename, clients)
		{
			windowAvailable = client;
			DataLoadWork = new ServerInfo(this, "Copy proxy client " + windowAvailable.Details, windowAvailable, PRIRORA.NetworkTypes.DirectData.SaveRequestDataMode.CopyToClient);
		}
		protected override void UpdatePath()
		{
			// The copy to the client must finish before ReplaceDevice runs.
			DataLoadWork.IncreaseStore();
			ReplaceDevice();
		}
	}
}
