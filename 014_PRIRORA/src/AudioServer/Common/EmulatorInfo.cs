/*
 * Exposes a read-only list of the bus feed points that are valid.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;


namespace AudioServer.Common
{
	internal interface EmulatorInfo
	{
		IReadOnlyList<BusFeedPoint> ValidFeedPoints { get; }
	}
}
