/*
 * Runs an action once per Dante direction, Tx first and then Rx, from a fixed two-entry array.
 */
using System;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
	internal static class DanteDirections
	{
		private static readonly SignalFlows[] Directions = new SignalFlows[2]
		{
			SignalFlows.Tx,
			SignalFlows.Rx
		};

		public static void ForEach(Action<SignalFlows> action)
		{
			foreach (SignalFlows direction in Directions)
			{
				action(direction);
			}
		}
	}
}
