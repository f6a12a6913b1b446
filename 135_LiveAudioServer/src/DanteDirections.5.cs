/*
 * Runs an action once for each Dante signal flow direction, BulkIO-to-Dante first, then
 * Dante-to-BulkIO.
 */
using System;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
	internal static class DanteDirections
	{
		private static readonly SignalFlows[] Directions = { SignalFlows.BulkIOToDante, SignalFlows.DanteToBulkIO };

		public static void ForEach(Action<SignalFlows> action)
		{
			foreach (SignalFlows value in Directions)
				action(value);
		}
	}
}
