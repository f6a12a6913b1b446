/*
 * Bit flags; the code uses categoryHeader as the trace event ID.
 */
using System;

namespace LiveAudioServer
{
	[Flags]
	public enum VectorTableActivityService
	{
		categoryHeader = 0,
		containerInstance = 1,
		logCount = 2,
		versionAvailable = 4,
	}
}
