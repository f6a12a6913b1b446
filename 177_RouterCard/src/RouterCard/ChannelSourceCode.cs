/*
 * Declares the channel source codes as an internal enum with explicit integer values.
 */
namespace RouterCard
{
	internal enum ChannelSourceCode
	{
		PrintEngine = 0,
		LagSizeIndicator = 1,
		VisiblePath = 2,
		BackendBase = 3,
		SinkIndex = 4,
		BackendRoot = 5,
		CurrentRoot = 6,
		DataHandle = 7,
		LaserMode = 8,
		SetValue = 9,
		VoterLocal = 10,
		CursorHit = 11,
		ListReset = 12,
		DataMode = 13,
		/// <summary>
		/// Values after DataMode are not contiguous, so don't treat this enum as a dense range.
		/// </summary>
		HostEnumeration = 20,
		ResultCount = 30,
		SettingComponent = 95,
		NoteMask = 110,
		DataHandler = 189,
		SetValueMin = 190,
		ComponentTotal = 510,
		InsertIndex = 830
	}
}
