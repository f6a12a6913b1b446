/*
 * Switches a control group between function groups in response to switch presses. Each network
 * function in the constructor's map gets its own event control assigned to that function, and the
 * map value is the function group that the control selects. When a control's LED value turns off,
 * its group becomes current and a background thread assigns it to the control group. If several
 * groups are selected before the thread runs, only the latest is assigned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.GroupAssigners
{
	public class SwitchedGroupAssigner
	{
		private readonly ControlGroup controlGroup;
		private FunctionGroupId functionGroupId;
		private FunctionGroupIdConverter pending;

		// Map of assigner controls and their assigned function group
		private readonly Dictionary<EventAssignerControl, FunctionGroupId> controls = new Dictionary<EventAssignerControl, FunctionGroupId>();

		private readonly object functionGroupLock = new object();
		private readonly object pendingLock = new object();

		private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("SwitchedGroupAssigner");

		/// <summary>
		/// Example: a map {A → G1, B → G2} creates controls named "AControl" and "BControl" that
		/// carry A's and B's regularity, regular and index; an Off from BControl then assigns G2.
		/// Throws ArgumentException if the control group is not found.
		/// </summary>
		public SwitchedGroupAssigner(string controlGroupName,
			AssignerRegularity controlGroupRegularity,
			int controlGroupRegular,
			int controlGroupIndex,
			Dictionary<NetworkFunctionId, FunctionGroupId> switchFunctionsAndGroups)
		{
			var controlGroupId = new ControlGroupId(controlGroupName, controlGroupRegularity, controlGroupRegular,
				controlGroupIndex);
			controlGroup = Singleton<GroupManager>.Instance.FindControlGroup(controlGroupId);

			if (ReferenceEquals(this.controlGroup, null))
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}",
					controlGroupId);
				throw new ArgumentException("SwitchedGroupAssigner: Cannot find control group " +
				                            controlGroupId);
			}

			Thread assignThread = new Thread(AssignThread) { IsBackground = true, Name = string.Format("SwitchedGroupAssigner {0} Assign Thread", controlGroupName) };
			ThreadManager.Add(assignThread);
			assignThread.Start();

			foreach (var pair in switchFunctionsAndGroups)
			{
				var function = pair.Key;

				var control = new EventAssignerControl(function.Name + "Control", function.Regularity, function.Regular,
					function.Index);
				controls.Add(control, pair.Value);

				control.DisplayChanged += SwitchControl_DisplayChanged;
				Assigner.TheAssigner.AssignById(control.Id, function);
			}
		}

		/// <summary>
		/// Only LED values with status Off select a group. Other LED states are ignored without
		/// tracing, while non-LED values and unknown senders are traced as errors.
		/// </summary>
		private void SwitchControl_DisplayChanged(object sender, ValueEventArgs e)
		{
			var ledValue = e as LedValueEventArgs;
			if (!ReferenceEquals(ledValue, null))
			{
				if (ledValue.LedStatus == LedStatus.Off)
				{
					var control = sender as EventAssignerControl;
					if (!ReferenceEquals(control, null))
					{
						FunctionGroupId functionGroupId;
						if (controls.TryGetValue(control, out functionGroupId))
						{
							lock (functionGroupLock)
							{
								this.functionGroupId = functionGroupId;
							}

							TriggerAssign();
						}
						else
						{
							// This should never happen, unless the controls dictionary isn't thread safe like the insert above.
							traceSource.TraceEvent(TraceEventType.Error, 0,
								"Received switch control input from unregistered control {0}", control);
						}
					}
					else
					{
						traceSource.TraceEvent(TraceEventType.Error, 0,
							"Received switch control input from unknown control type: {0}",
							sender.GetType());
					}
				}
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
					"Received unsupported switch control input type: {0}", e.GetType());
			}
		}

		private void TriggerAssign()
		{
			lock (pendingLock)
			{
				this.pending.functionGroupId = functionGroupId;
			}

			assignEvent.Set();
		}

		/// <summary>
		/// Copies pending under pendingLock, then assigns outside the lock, so a slow assignment
		/// does not block TriggerAssign. A null id is skipped, and exceptions are traced while the
		/// loop continues.
		/// </summary>
		private void AssignThread()
		{
			ThreadManager.Add((string) null);

			FunctionGroupIdConverter functionGroupConverter = new FunctionGroupIdConverter();
			while (assignEvent.WaitOne())
			{
				try
				{
					lock (pendingLock)
					{
						functionGroupConverter.CopyFrom(this.pending);
					}

					var functionGroupId = functionGroupConverter.functionGroupId;

					if (functionGroupId != null)
					{
						Singleton<GroupManager>.Instance.Assign(controlGroup, functionGroupId);
					}
				}
				catch (Exception exception)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, exception.Message);
				}
			}
		}

		/// <summary>
		/// Wraps one function group id so that it is copied as a value between pending and the
		/// thread's local copy.
		/// </summary>
		private struct FunctionGroupIdConverter
		{
			public void CopyFrom(FunctionGroupIdConverter rhs)
			{
				functionGroupId = rhs.functionGroupId;
			}

			public FunctionGroupId functionGroupId;
		}
	}
}
