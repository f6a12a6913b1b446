/*
 * Binds an event source to one output action of a cue and turns each firing of that action into a
 * pulse on the event's status. The pair of cue unique id and output action index selects the
 * action. It comes from a memento, from settings event args or from SetCueOutputAction. Update
 * looks the action up through the EventManager's IOActionProvider and hooks its ExternalActionFire
 * callback, and Destroy unhooks it. A firing, whether external or from InvokeTest, goes through
 * the m_fireAction delegate to a thread-pool task that sets a pulse status.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIOInterface;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.GpiIO;
using PRIRORA.GpiIOInterface;
using PRIRORA.MidiIO;
using PRIRORA.MidiIOInterface;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.IP;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.IP;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimeManagement;
using PRIRORA.NetworkTypes.TimeManagement.GPTimer;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.NetworkTypes.Schedule;
using PRIRORA.NetworkTypes.TouchscreenLib;
using PRIRORA.OptionLib;
using PRIRORA.ProjectInterface;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Platform = TempestUtils.Platform;

namespace EventManagement
{
	#region CueOutputActionEventSourceHost
	internal class CueOutputActionEventSourceHost : EventSourceHost
	{
		#region Memento
		/// <summary>
		/// Protobuf member numbers 1 and 2 identify the cue id and the action index in saved data,
		/// so they must stay the same for old data to load.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class CueOutputActionEventSourceHostMemento : EventSourceHostMemento
		{
			[ProtoBuf.ProtoMember(1)] private readonly int m_cueUniqueId;
			[ProtoBuf.ProtoMember(2)] private readonly int m_outputActionIndex;

			#region Constructors

			/// <summary>
			/// Parameterless constructor used when the memento is deserialised.
			/// </summary>
			public CueOutputActionEventSourceHostMemento()
			{
			}

			/// <summary>
			/// The two false arguments are fixed base settings for this source type; only the
			/// routing ids and the ignore flag come from the caller.
			/// </summary>
			public CueOutputActionEventSourceHostMemento(int eventRoutingId,
				int parentRoutingId,
				int cueUniqueId,
				int outputActionIndex,
				bool sourceStatusIsIgnored) : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, false)
			{
				m_cueUniqueId = cueUniqueId;
				m_outputActionIndex = outputActionIndex;
			}

			#endregion Constructors

			public int CueUniqueId => m_cueUniqueId;

			public int OutputActionIndex => m_outputActionIndex;
		}
		#endregion

		#region Instance Members
		/// <summary>
		/// Zero in both ids means no binding; Destroy resets both to zero after it unhooks an
		/// action.
		/// </summary>
		protected int m_cueUniqueId;
		protected int m_outputActionIndex;
		protected OutputAction m_outputAction = null;
		/// <summary>
		/// External fires and InvokeTest both go through this delegate, so both start the same
		/// pulse.
		/// </summary>
		private readonly Action<int?> m_fireAction;

		#endregion Instance Members

		#region Constructor(s)

		public CueOutputActionEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
			: base(eventRoutingId, parentRoutingId, traceSource)
		{
			m_cueUniqueId = 0;
			m_outputActionIndex = 0;
			m_fireAction = StartFire;
		}

		#endregion Constructor(s)

		#region EventSourceHost Implementation

		private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("CueOutputActionEventSourceHost");
		protected override string DebugTracableTypeName => s_traceSource.Name;

		public int CueUniqueId => m_cueUniqueId;

		public int OutputActionIndex => m_outputActionIndex;

		protected OutputAction FindOutputAction()
		{
			// Without a provider no lookup is possible, so Update leaves m_outputAction null and
			// nothing gets hooked.
			if (Singleton<EventManager>.Instance.IOActionProvider != null)
				return Singleton<EventManager>.Instance.IOActionProvider
					.FindOutputAction(m_cueUniqueId, m_outputActionIndex);
			return null;
		}

		protected override void Update()
		{
			// The ids are saved first because Destroy clears them to zero when an action was
			// attached, and they are restored before the new lookup.
			int cueUniqueId = m_cueUniqueId;
			int outputActionIndex = m_outputActionIndex;
			Destroy();
			m_cueUniqueId = cueUniqueId;
			m_outputActionIndex = outputActionIndex;
			base.Update();
			// Looked up after base.Update with the restored ids; a null result leaves the source
			// unhooked until the next Update.
			m_outputAction = FindOutputAction();

			if (m_outputAction != null)
			{
				m_outputAction.ExternalActionFire = OnExternalActionFire;
			}
		}

		public override void Destroy()
		{
			// The ids are cleared only when an action was actually hooked; with no action the ids
			// set by SetCueOutputAction survive until the next Update.
			if (m_outputAction != null)
			{
				m_outputAction.ExternalActionFire = null;
				m_outputAction = null;
				m_outputActionIndex = 0;
				m_cueUniqueId = 0;
			}

			base.Destroy();
		}

		public override void InvokeTest(bool on)
		{
			// Only a test turning on fires; turning it off does nothing.
			if (on)
			{
				m_fireAction(null);
			}
		}

		private void ThreadCallback()
		{
			try
			{
				ThreadManager.AddAndSetDebugName(s_traceSource.Name);
				// Runs on a thread-pool thread; each firing sets a fresh pulse status.
				SetCurrentStatus(new EventStatusPulseValueEventArgs());
			}
			catch (Exception ex)
			{
				s_traceSource.TraceEvent(TraceEventType.Error, 0, "ThreadCallback: Exception: {0}",
					ex);
				// The exception is always logged, but it is rethrown only when the process is set
				// to end on unhandled exceptions; otherwise it is swallowed.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
			finally
			{
				// Runs on success and failure alike, so the pooled thread does not keep this debug
				// name.
				ThreadManager.ClearDebugName();
			}
		}

		private void OnExternalActionFire(int value)
		{
			m_fireAction(value);
		}

		private void StartFire(int? value)
		{
			// Task.Run keeps the status change off the caller's thread, which for external fires
			// is the output action's thread.
			Task.Run(RunThreadCallback);
		}

		public void SetCueOutputAction(int cueUniqueId, int outputActionIndex)
		{
			// Setting the same pair again does nothing, so the action is not unhooked and hooked
			// again.
			if (m_cueUniqueId != cueUniqueId || m_outputActionIndex != outputActionIndex)
			{
				// The old action is unhooked before the ids change, while m_outputAction still
				// refers to it.
				Destroy();

				m_cueUniqueId = cueUniqueId;
				m_outputActionIndex = outputActionIndex;

				UpdateIfAllowed();
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
		{
			base.ConfigureFromMemento(memento, owner, isFromFileImport);

			// On a file import the cue binding is not restored, so the imported source stays at
			// ids 0 and 0 until set again.
			if (memento is CueOutputActionEventSourceHostMemento value && !isFromFileImport)
			{
				SetCueOutputAction(value.CueUniqueId, value.OutputActionIndex);
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);

			if (args is CueEventSourceSettingsValueEventArgs value)
			{
				SetCueOutputAction(value.CueUniqueId, value.OutputActionIndex);
			}
		}


		public override EventModuleHostMemento CreateMemento()
		{
			return new CueOutputActionEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId,
				m_outputActionIndex, SourceStatusIsIgnored);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
				CurrentStatusBool, m_cueUniqueId, m_outputActionIndex, SourceStatusIsIgnored);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			// Zeros for the cue id and index mean a duplicated event starts without this cue
			// binding.
			return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0, SourceStatusIsIgnored);
		}

		private void RunThreadCallback()
		{
			ThreadCallback();
		}
		#endregion EventSourceHost Implementation
	}
	#endregion CueOutputActionEventSourceHost
}
