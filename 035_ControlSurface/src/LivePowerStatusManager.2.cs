/*
 * Tracks power supply status for the live surface and reports each PSU going good or bad. The base
 * manager is told that the Sssl4000 model has one PSU, and each PSU function it exposes gets both
 * handlers, which send a status bar message and a trace event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.StatusBarLib;

namespace ControlSurface
{
	class LivePowerStatusManager:PowerStatusManager
	{
		private static readonly Dictionary<PhysicalModel, int> s_psusPerModel = new Dictionary<PhysicalModel, int>{{PhysicalModel.Sssl4000, 1}};

		public LivePowerStatusManager():base(true, s_psusPerModel)
		{
			foreach (PsuStatusAssignerFunction psuFunction in PsuStatusAssignerFunctions)
			{
				psuFunction.OnPsuGood += OnPsuGood;
				psuFunction.OnPsuBad += OnPsuBad;
			}
		}

		private static void OnPsuGood(object sender, EventArgs e)
		{
			PsuStatusAssignerFunction psu = sender as PsuStatusAssignerFunction;
			if (psu == null) return;

			// The index becomes a letter by offset from 'A': index 0 gives "PSU A", index 1 gives
			// "PSU B".
			string message = $"PSU {(char)('A' + psu.Index)} Good.";

			StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Medium));
			s_trace.TraceEvent(TraceEventType.Information, 0, message);
		}

		private static void OnPsuBad(object sender, EventArgs e)
		{
			PsuStatusAssignerFunction psu = sender as PsuStatusAssignerFunction;
			// Senders of any other type are ignored, so no message is sent.
			if (psu == null) return;

			string message = $"PSU {(char)('A' + psu.Index)} Failure!";

			StatusBar.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Medium));
			s_trace.TraceEvent(TraceEventType.Error, 0, message);
		}
	}

}
