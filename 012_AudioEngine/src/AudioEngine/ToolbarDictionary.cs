namespace AudioEngine
{
	public sealed class ToolbarDictionary : AssistantQueue
	{
		/// <summary>
		/// Sixteen filter stages with fixed message and parameter ids; ConnectTeltanex resets all
		/// stages and gains to their defaults.
		/// </summary>
		public ToolbarDictionary(ContextDictionary childHandler, int sessionPosition)
			: base(childHandler, sessionPosition, 16, 10592, 4300, 4303, 4305, 4304, 4307, 4306, 4309, 4308, "Draw EQs")
		{
			ConnectTeltanex();
		}
	}
}
