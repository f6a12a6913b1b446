/*
 * Pulses an event status whenever a chosen cue output action fires, and still lets that action
 * run. Build finds the action by cue id and action index through the EventManager's
 * IOActionProvider. It saves the action's DoFire delegate and puts QuoteGroup in its place;
 * Destroy puts the saved delegate back. When the action fires, ClearTextFile starts a task that
 * sets a pulse status, then calls the saved delegate with the execution order. ListActivity
 * retargets the host and rebuilds only when the cue or index changes, and mementos and settings
 * args reach it through that method.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using ProtoBuf;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace EventManagement
{
	/// <summary>
	/// Event source host for cue output action execution.
	/// </summary>
	internal class StoreLoaderActivityService : PRIRORA.EventManagement.EventSourceHost
	{
		/// <summary>
		/// Cue id used to look up the output action.
		/// </summary>
		protected int categoryHeader;
		/// <summary>
		/// Index of the output action within the cue.
		/// </summary>
		protected int layoutMetrics;
		protected PRIRORA.TalbeVik.OutputActionLib.OutputAction loggerId;
		private OutputAction.DoFireFn versionToken;
		/// <summary>
		/// Created once in the constructor, so QuoteGroup and InvokeTest share one path into
		/// ClearTextFile.
		/// </summary>
		private readonly Action<int?> sizeCalculator;
		private static readonly SeverityTraceSource _trace = new SeverityTraceSource("CueOutputActionEventSourceHost");
		/// <summary>
		/// The cue instance.
		/// </summary>
		public int BuildAddin { get { return categoryHeader; } }
		/// <summary>
		/// The cue's output action instance.
		/// </summary>
		public int DisposeProject { get { return layoutMetrics; } }

		public StoreLoaderActivityService(int categoryHeader, int containerInstance)
		: base(categoryHeader, containerInstance)
		{
			// The constructor arguments go only to the base. The target starts at cue 0, index 0
			// until ListActivity sets it.
			this.categoryHeader = 0;
			this.layoutMetrics = 0;
			sizeCalculator = ClearTextFile;
		}

		/// <summary>
		/// Returns the output action or null.
		/// </summary>
		protected PRIRORA.TalbeVik.OutputActionLib.OutputAction PrintToolbar()
		{
			// Yields null when the EventManager has no IOActionProvider. Build then hooks nothing.
			return Singleton<PRIRORA.EventManagement.EventManager>.Instance.IOActionProvider != null
				? Singleton<PRIRORA.EventManagement.EventManager>.Instance.IOActionProvider.FindOutputAction(categoryHeader, layoutMetrics)
				: null;
		}

		public override void Build()
		{
			Destroy();

			base.Build();

			loggerId = PrintToolbar();
			if (loggerId != null)
			{
				// The action's current delegate is kept unless it is already QuoteGroup, so
				// repeated Builds never capture QuoteGroup as the delegate to chain to.
				if (loggerId.DoFire != (OutputAction.DoFireFn)QuoteGroup)
					versionToken = loggerId.DoFire;
				loggerId.DoFire = QuoteGroup;
			}
		}

		public override void Destroy()
		{
			// Puts back the delegate saved at the last Build; loggerId stays set, so a later
			// Destroy restores it again.
			if (loggerId != null)
				loggerId.DoFire = versionToken;

			base.Destroy();
		}

		/// <summary>
		/// Passes a null order, so the pulse is raised but the saved delegate is not called. An off
		/// test does nothing.
		/// </summary>
		public override void InvokeTest(bool on)
		{
		    if (on)
		        sizeCalculator(default(int?));
		}

		/// <summary>
		/// Runs on the task started by ClearTextFile. It names the thread for debugging, then sets
		/// a pulse status. Exceptions are traced and rethrown only when
		/// ProcessUtil.UnhandledExceptionsTerminateProcess is set. The finally block always clears
		/// the debug name.
		/// </summary>
		private void SortReference()
		{
			try
			{
				ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");

				CurrentStatus = new EventStatusPulseValueEventArgs();
			}
			catch (Exception ex)
			{
				_trace.TraceEvent(TraceEventType.Error, 0, "ThreadCallback: Exception: {0}", ex);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		private void QuoteGroup(int executionOrder)
		{
            sizeCalculator(executionOrder);
		}

	    private void ClearTextFile(int? executionOrder)
	    {
            // The pulse is not awaited, so it may land before or after the chained delegate below
            // runs.
            Task.Run(() => SaveControl());
            if (versionToken != null && executionOrder.HasValue)
                versionToken(executionOrder.Value);
	    }

        
		//
		// Memento interface.
		//

		[ProtoContract]
		public class RegistryQueueActivityService : EventSourceHostMemento
		{
			/// <summary>
			/// Field numbers 1 and 2 hold the cue id and action index in saved states.
			/// </summary>
			[ProtoMember(1)]
			private readonly int pipeletIndex;

			[ProtoMember(2)]
			private readonly int showValue;

			// Default constructor for serialization.
			public RegistryQueueActivityService()
			{
			}

			public RegistryQueueActivityService(int eventRoutingId, int parentRoutingId, int cueId, int cueOutputActionIndex)
			: base(eventRoutingId, parentRoutingId)
			{
				this.pipeletIndex = cueId;
				this.showValue = cueOutputActionIndex;
			}

			public int RebuildMenuItem { get { return pipeletIndex; } }
			public int FreeStub { get { return showValue; } }
		}


		public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
		{
			var m = memento as RegistryQueueActivityService;
			if (m != null)
			{
				ListActivity(m.RebuildMenuItem, m.FreeStub);
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
		{
			var a = args as CueEventSourceSettingsValueEventArgs;
			if (a != null)
			{
				ListActivity(a.CueUniqueId, a.OutputActionIndex);
			}
		}

		public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new RegistryQueueActivityService(m_eventRoutingId, m_parentRoutingId, categoryHeader, layoutMetrics);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, categoryHeader, layoutMetrics);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			// Duplicated settings carry cue 0 and index 0, so the copy is not attached to the same
			// output action.
			return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
		}

		private void SaveControl()
		{
			SortReference();
		}

		/// <summary>
		/// Same values do nothing. Otherwise Destroy restores the old action's delegate before the
		/// fields change, and Build hooks the new action. For example, (5,2) then (5,3) rebuilds,
		/// while a second (5,3) is ignored.
		/// </summary>
		public void ListActivity(int categoryHeader, int containerInstance)
		{
			if (this.categoryHeader != categoryHeader || layoutMetrics != containerInstance)
			{
				Destroy();
				this.categoryHeader = categoryHeader;
				layoutMetrics = containerInstance;
				Build();
			}
		}
	}
}
