using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace

namespace Project
{
	/// <summary>
	/// Sends back save and restore message from the host.
	/// </summary>
	class SymbolResolverConditionInfo : WorkElement
	{
		/// <summary>
		/// The callback type.
		/// </summary>
		private readonly CallbackOpType m_ClientActionType;

		/// <summary>
		/// The client to receive the callback.
		/// </summary>
		private readonly ProxyClientDetails m_Client;

		/// <summary>
		/// Ctor, sets the operation type.
		/// </summary>
		/// <param name="parent">Owning WE</param>
		/// <param name="opType">The callback type</param>
		/// <param name="client">The client to receive the callback</param>
		/// <param name="priority">Optional thread priority</param>
		public SymbolResolverConditionInfo(WorkElement parent, CallbackOpType opType, ProxyClientDetails client, ThreadPriority? priority = null)
			: base(parent, opType + " Callbacks for " + client.TagName, priority)
		{
			m_ClientActionType = opType;
			m_Client = client;
		}

		/// <summary>
		/// Logger for this type.
		/// </summary>
		private static readonly SeverityTraceSource log = new SeverityTraceSource("CommandCallbackWorkElement");

		/// <summary>
		/// Main work function.
		/// </summary>
		protected override void DoTheWork()
		{
			// Callbacks are selected by operation type; each one is passed this client.
			List<IProjectCallback> list = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.ReplaceControl(m_ClientActionType);

			log.TraceEvent(TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", m_Client.TagName, m_ClientActionType);
			
			// Callbacks run in list order on this thread, and an exception from one stops the rest
			// from running.
			list.ForEach(x => this.PassCallback(x));
		}

		/// <summary>
		/// Invokes the callback for the client.
		/// </summary>
		/// <param name="element">The callback</param>
		private void PassCallback(IProjectCallback element)
		{
			element.DoCallback(m_Client, m_ClientActionType);
		}
	}
}
