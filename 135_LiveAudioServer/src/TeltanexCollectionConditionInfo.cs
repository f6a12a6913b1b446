/*
 * Runs a given action once for each signal direction, receive first and then transmit.
 */
using PRIRORA.SolraLor;

using System;

namespace LiveAudioServer
{
	static class TeltanexCollectionConditionInfo
	{
		static readonly SignalFlows[] directions = new[] {SignalFlows.Receive, SignalFlows.Transmit};

		public static void DisconnectNetwork(Action<SignalFlows> action)
		{
			foreach (var direction in directions)
				action(direction);
		}
	}
}
