using System;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// Interface to tell about the Currently Configured Surround Monitor Format
	/// </summary>
	interface CommandInfo
	{
		StoreList AttachResource();
		int NumLegs { get; }
		/// <summary>
		/// Raised with the kind of format change.
		/// </summary>
		event Action<FormatChangeType> windowID;
	}
}
