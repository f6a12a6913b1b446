namespace PRIRORA.DeviceManagement
{
	/// <summary>
	/// Message code that starts a tile's fader touch calibration (TileFaderCalibrator); it carries
	/// no payload. No file gives the value: it is this project's own.
	/// </summary>
	public enum MessageFilter : byte
	{
		StartFaderTouchCalibration = 85,
	}
}
