/*
 * Per fader index, enables backstop PFL and sets its notch position.
 */
namespace PRIRORA.DeviceManagement.IO.Faders
{
    public interface IControlsFaderBackstopPfl
    {
        void SetFaderBackstopPflEnable(int faderIndex, bool enable);
        void SetFaderBackstopPflNotchPosition(int faderIndex, int position);
    }
}
