namespace PRIRORA.UtilsLib
{
	public class MouseTouchSettings
	{
		/// <summary>
		/// Default press-and-hold duration is 500. The value is static, so SetPressHoldDuration changes it
		/// process-wide.
		/// </summary>
		private static double _nextMs = 500;
		public static double PressHoldDuration { get { return _nextMs; } private set { _nextMs = value; } }

		public static void SetPressHoldDuration(double next)
		{
			PressHoldDuration = next;
		}
	}
}
