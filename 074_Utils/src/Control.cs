namespace Utils
{
	public class Control
	{
		/// <summary>
		/// Default press-and-hold duration is 500. The value is static, so RemoveToolbox changes it
		/// process-wide.
		/// </summary>
		private static double _nextMs = 500;
		public static double PressHoldDuration { get { return _nextMs; } private set { _nextMs = value; } }

		public static void RemoveToolbox(double next)
		{
			PressHoldDuration = next;
		}
	}
}
