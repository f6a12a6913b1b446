/*
 * Bridges a DbSoundscape device's delay mode between a network control and the local ProjectStream
 * enum function. Values arriving on the control are converted to int and shown on ProjectStream's
 * displays. Local input leaves ProjectStream through Output and is sent back out through the
 * control. The constructor attaches handlers, assigns the control to an "IntOscFunction" network
 * id at the AudioServer location, then builds one switch for each delay mode plus a cycle switch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner;
using PRIRORA.Severity;

namespace AudioServer
{
	internal class OutlineProvider
	{
		/// <summary>
		/// Tracing goes under the name "DbSoundscapeDelayModeConverter".
		/// </summary>
		private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource("DbSoundscapeDelayModeConverter", SourceLevels.Information);

		/// <summary>
		/// Each delay mode's keyword pair, short form first. A mode missing here gets no switch in
		/// BuildFunctions.
		/// </summary>
		private static readonly Dictionary<DbSoundscapeDelay, string[]> KeywordsLookup = new Dictionary<DbSoundscapeDelay, string[]>
		{
			{DbSoundscapeDelay.Off, new[] {"Off", "Off"}},
			{DbSoundscapeDelay.Tight, new[] {"Tght", "Tight"}},
			{DbSoundscapeDelay.Full, new[] {"Full", "Full"}}
		};

		/// <summary>
		/// Keywords for the switch that cycles through the delay modes.
		/// </summary>
		private static readonly string[] Names = {"DelC", "Delay Cycle"};

		private readonly ProjectStream _delayMode;
		private readonly EventAssignerControl _delayModeControl;

		internal OutlineProvider(string name, DockingPaneDesigner owner)
		{
			// One display id, derived from device type and the delay protocol id, is shared by the
			// control, the stream and the network id, so all three address the same parameter.
			int displayId = PartitionProvider.SortVector(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.Delay);
			_delayModeControl = new EventAssignerControl(new ControlId(name, owner.Regularity, owner.Regular, displayId));
			_delayMode = new ProjectStream(name, owner.Regularity, owner.Regular, displayId);

			_delayModeControl.PrepareChanged += OnDelayModeControlPrepareChanged;
			_delayModeControl.DisplayChanged += OnDelayModeControlValueModified;
			_delayMode.Output += OnDelayMode;

			Assigner.TheAssigner.AssignById(_delayModeControl, new NetworkFunctionId("IntOscFunction", owner.Regularity, owner.Regular, displayId, AssignerFunctionLocation.AudioServer));
			BuildFunctions();
		}

		private void OnDelayMode(object sender, RealValueEventArgs e)
		{
			_delayModeControl.Send(e);
		}

		private void OnDelayModeControlPrepareChanged(object sender, PrepareEventArgs e)
		{
			// Only real-valued prepare data is accepted. Anything else is logged as a warning and
			// dropped.
			var foo = e as RealPrepareEventArgs;
			if (foo == null)
			{
				SeverityTraceSource.TraceEvent(TraceEventType.Warning, 0, "Invalid PrepareEventArgs");
				return;
			}

			_delayMode.UpdatePrepareData(foo);
		}
		
		private void OnDelayModeControlValueModified(object sender, ValueEventArgs e)
		{
			var evt = e as RealValueEventArgs;
			if (evt != null)
			{
				// The real value is cut to an int. SetValue then drops any int that is not a
				// defined DbSoundscapeDelay.
				_delayMode.SetValue(evt.RealValueAsInt);
			}
			else
			{
				SeverityTraceSource.TraceEvent(TraceEventType.Warning, 0, "Invalid ValueEventArgs");
			}
		}

		private void BuildFunctions()
		{
			foreach (DbSoundscapeDelay delayMode in Enum.GetValues(typeof (DbSoundscapeDelay)))
			{
				string[] enumKeywords;
				if (KeywordsLookup.TryGetValue(delayMode, out enumKeywords))
				{
					new EnumToSwitch<DbSoundscapeDelay>(_delayMode.Id,
						                                    "DbSoundscapeSoundObjectDelay" + delayMode,
						                                    enumKeywords,
						                                    delayMode);
				}
			}

			// Cycle switch on the stream's name, regularity and regular, with no per-mode value.
			new EnumToSwitch<DbSoundscapeDelay>(_delayMode.Name, _delayMode.Regularity, _delayMode.Regular, 0,
				                                    "DbSoundscapeDelayModeCycle", Names);
		}
	}
}
