/*
 * Connects an event source to one output action of a cue and turns each firing of that action into
 * a status pulse. The action is found by cue id and action index through the EventManager's
 * IOActionProvider. Settings, a memento or the test hook bind the pair through CloseTemplate,
 * which detaches any hooked action and rebuilds through UpdateIfAllowed. Update re-finds the
 * action and installs OnExternalActionFire as its ExternalActionFire handler. Every firing, real
 * or test, goes through fireCallback to FireAsync, which queues PulseStatus on the thread pool so
 * the caller does not wait.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using ProtoBuf;

using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;

/*
 * Event Source extension for Cue Output Action
 */

namespace EventManagement
{
	class DiskScopeDriveConverter : EventSourceHost
	{
		protected int cueUniqueId;
		protected int outputActionIndex;

		protected OutputAction outputAction;

		private static readonly SeverityTraceSource Logs = new SeverityTraceSource("CueOutputActionEventSourceHost");

		protected override string DebugTracableTypeName => "CueOutputActionEventSourceHost";

		public int ShowForm => cueUniqueId;
		public int UpdateXmlFile => outputActionIndex;

		public DiskScopeDriveConverter(int eventId, int moduleId, SeverityTraceSource syncObject)
			: base(eventId, moduleId, syncObject)
		{
			// Both ids start at 0, the same value Destroy and the duplication settings use for an
			// unbound source.
			cueUniqueId = 0;
			outputActionIndex = 0;
			// fireCallback is readonly, so it can only be set here; both the test hook and the
			// output action's firing go through it.
			fireCallback = FireAsync;
		}

		protected OutputAction FindOutputAction()
		{
			if (Singleton<EventManager>.Instance.IOActionProvider == null)
				return null;
			return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(cueUniqueId, outputActionIndex);
		}

		/// <summary>
		/// Destroy resets both ids to 0 when an action was hooked, so they are saved first and put
		/// back before the lookup below uses them.
		/// </summary>
		protected override void Update()
		{
			int savedCueUniqueId = cueUniqueId;
			int savedOutputActionIndex = outputActionIndex;
			Destroy();
			cueUniqueId = savedCueUniqueId;
			outputActionIndex = savedOutputActionIndex;

			base.Update();

			// The handler is installed only when the provider exists and knows the pair; otherwise
			// outputAction stays null and nothing fires.
			outputAction = FindOutputAction();
			if (outputAction != null)
			{
				outputAction.ExternalActionFire = OnExternalActionFire;
			}
		}

		public override void Destroy()
		{
			// The ids are cleared only when an action was actually hooked; an unresolved pair
			// keeps its ids.
			if (outputAction != null)
			{
				outputAction.ExternalActionFire = null;
				outputAction = null;

				outputActionIndex = 0;
				cueUniqueId = 0;
			}

			base.Destroy();
		}

		private readonly Action<int?> fireCallback;

		public override void InvokeTest(bool on)
		{
			// Only the "on" test pulses, because a pulse has no off state; the null index is
			// ignored by FireAsync.
			if (!on) return;
			fireCallback(null);
		}

		private void PulseStatus()
		{
			try
			{
				ThreadManager.AddAndSetDebugName(DebugTracableTypeName);

				SetCurrentStatus(new EventStatusPulseValueEventArgs());
			}
			catch (Exception e)
			{
				Logs.TraceEvent(TraceEventType.Error, 0,
					"ThreadCallback: Exception: {0}", e);

				// The exception is logged in every case but rethrown only when the process is set
				// to terminate on unhandled exceptions; otherwise the pulse is lost and the worker
				// thread survives.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
			finally
			{
				// Runs on both paths, so a thread-pool thread never keeps this type's debug name.
				ThreadManager.ClearDebugName();
			}
		}

		private void OnExternalActionFire(int index)
		{
			fireCallback(index);
		}

		private void FireAsync(int? index)
		{
			// The index is not used; every firing produces the same pulse.
			Task.Run(ThreadCallback);
		}

		public void CloseTemplate(int cueUniqueId, int outputActionIndex)
		{
			// Rebinding to the same pair returns early, so the hooked handler is not torn down and
			// rebuilt for nothing.
			if (this.cueUniqueId == cueUniqueId && this.outputActionIndex == outputActionIndex) return;
			Destroy();
			this.cueUniqueId = cueUniqueId;
			this.outputActionIndex = outputActionIndex;
			UpdateIfAllowed();
		}

		public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner,
			bool isFromFileImport)
		{
			base.ConfigureFromMemento(memento, owner, isFromFileImport);

			if (memento is IconInvokerDriveConverter cue)
			{
				// On file import the stored ids are not applied, so the source stays on whatever
				// pair it already had.
				if (!isFromFileImport)
				{
					CloseTemplate(cue.ListAssistant, cue.UnregisterClient);
				}
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);

			if (args is CueEventSourceSettingsValueEventArgs cueArgs)
			{
				CloseTemplate(cueArgs.CueUniqueId, cueArgs.OutputActionIndex);
			}
		}

		public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new IconInvokerDriveConverter(m_eventRoutingId, m_parentRoutingId, cueUniqueId, outputActionIndex,
				SourceStatusIsIgnored);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
				CurrentStatusBool, cueUniqueId, outputActionIndex, SourceStatusIsIgnored);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			// Passes 0 for both ids instead of the current values, so the copy carries no cue
			// binding.
			return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
				CurrentStatusBool, 0, 0, SourceStatusIsIgnored);
		}

		private void ThreadCallback()
		{
			PulseStatus();
		}

		[ProtoBuf.ProtoContract]
		public class IconInvokerDriveConverter : EventSourceHostMemento
		{
			/// <summary>
			/// The protobuf tags 1 and 2 identify these fields in stored data and must stay the
			/// same for saved mementos to load.
			/// </summary>
			[ProtoMember(1)] private readonly int cueUniqueId;

			[ProtoMember(2)] private readonly int outputActionIndex;

			public IconInvokerDriveConverter() { }

			public IconInvokerDriveConverter(int eventId, int moduleId, int cueUniqueId, int outputActionIndex,
				bool sourceStatusIsIgnored)
				: base(eventId, moduleId, sourceStatusIsIgnored, false, false)
			{
				this.cueUniqueId = cueUniqueId;
				this.outputActionIndex = outputActionIndex;
			}

			public int ListAssistant => cueUniqueId;

			public int UnregisterClient => outputActionIndex;
		}
	}
}
