/*
 * Creates a hidden native window registered as a raw input sink for touch screens, with device
 * notifications. It forwards messages with code 0xff, by their LParam, to the parent's
 * ProcessRawInput, and all other messages go to default handling.
 */
using System.Windows.Forms;
using Linearstar.Windows.RawInput;

namespace PRIRORA.MultiTouchDrivers
{
 internal sealed class RawInputListenerWindow : NativeWindow
 {
  public RawInputListenerWindow(RawInputTouch rawInputTouchParent)
  {
   RawInputTouchParent = rawInputTouchParent;
   CreateHandle(new CreateParams());
   RawInputDevice.RegisterDevice(HidUsageAndPage.TouchScreen, RawInputDeviceFlags.InputSink | RawInputDeviceFlags.DevNotify, Handle);
  }

  RawInputTouch RawInputTouchParent { get; }

  protected override void WndProc(ref Message m)
  {
   if (m.Msg == 0xff)
   {
    RawInputTouchParent.ProcessRawInput(m.LParam);
   }
   else
   {
    base.WndProc(ref m);
   }
  }
 }
}
