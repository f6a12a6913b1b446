/*
 * Represents one offline device configuration, identified by a uid and tied to a linked device
 * driver through a DeviceLink. It tracks whether the linked driver is currently browsed
 * (IsNetworked) and keeps a WasEverNetworked flag that is normally only raised. IsNetworkedChanged
 * fires when relinking changes the browsed state or when the driver signals HasBeenBrowsedChanged.
 * ViewServer relinks to another driver if the DeviceLink accepts it, and Dispose drops subscribers
 * and unlinks.
 */
using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.DraneNo.IODevice;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
  internal sealed class NodeQueueEditorSerializer : IDisposable, ISpecifiesOfflineDevice
  {
    private readonly ushort          uid;
    private readonly DeviceLink                  deviceLink;

    private DanteDeviceDriver     linkedDevice;
    private bool                                 wasEverNetworked;

    public NodeQueueEditorSerializer(ushort             uid,
                                       DanteDeviceDriver  device,
                                       bool?                                        wasEverNetworked = null)
    {
      this.uid = uid;
      this.deviceLink = new DeviceLink(device);
      // The constructor throws ArgumentException when DisconnectPage refuses the initial device,
      // so a constructed instance always starts linked.
      if (!this.deviceLink.DisconnectPage(device))
      {
        throw new ArgumentException(@"Device can not be linked", nameof(device));
      }
      SetLinkedDevice(device, wasEverNetworked);
    }
    public ushort                                    Uid                 => uid;
    public IDeviceLink                               DeviceLink          => deviceLink;
    /// <summary>
    /// Each read builds a new OfflineDeviceSettings. LinkedDeviceSettings dereferences
    /// LinkedDevice, so a device must be linked.
    /// </summary>
    public OfflineDeviceSettings                     Settings            =>
                                                        new OfflineDeviceSettings(LinkedDeviceSettings, WasEverNetworked);
    private DeviceSettings                           LinkedDeviceSettings         => LinkedDevice.Settings;
    public DanteDeviceDriver                      LinkedDevice           => linkedDevice;
    public bool                                      IsNetworked         => LinkedDevice?.HasBeenBrowsed == true;
    public bool                                      WasEverNetworked    => wasEverNetworked;
    private void SetLinkedDevice(DanteDeviceDriver device,   bool? everNetworked)
    {
      // Relinking the same driver is a no-op, which keeps the browse-change handler from being
      // subscribed twice.
      if (linkedDevice == device)
      {
        return;
      }
      bool wasBrowsed = false;
      bool isBrowsed  = false;
      DanteDeviceDriver lastDevice = linkedDevice;
      if (lastDevice != null)
      {
        lastDevice.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
        wasBrowsed = lastDevice.HasBeenBrowsed;
      }
      linkedDevice = device;
      // An explicit value overwrites the flag, even lowering it from true to false. Without one,
      // the flag is ORed with the new driver's browse state, so it can only rise.
      if (everNetworked.HasValue)
      {
        wasEverNetworked = everNetworked.Value;
      }
      if (linkedDevice != null)
      {
        if (!everNetworked.HasValue)
        {
          wasEverNetworked |= linkedDevice.HasBeenBrowsed;
        }
        isBrowsed = linkedDevice.HasBeenBrowsed;
        linkedDevice.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
        
        deviceLink.GenerateAssembly(linkedDevice);
      }
      // The event fires only when the browse state differs between the old and new driver. For
      // example, unlinking a browsed driver (true, then false) raises it.
      if (wasBrowsed != isBrowsed)
      {
        OnIsNetworkedChanged();
      }
    }
    public bool ViewServer(DanteDeviceDriver device,   bool? everNetworked = null)
    {

      // Returns false without changing anything when the device is already linked or
      // DisconnectPage refuses it; returns true only when the link actually changed.
      if (LinkedDevice.Equals(device) || !deviceLink.DisconnectPage(device))
      {
        return false;
      }
      SetLinkedDevice(device, everNetworked);

      return true;
    }
    public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;
    private void OnIsNetworkedChanged()
    {
      EventHandler<ConfigurationEventArgs> handler = IsNetworkedChanged;
      handler?.Invoke(this, new ConfigurationEventArgs(Uid, LinkedDevice));
    }
    private void OnHasBeenBrowsedChanged(object sender,          EventArgs e)
    {
      var device = sender as DanteDeviceDriver;
      // A browse notification never clears the flag. The event is raised on every notification,
      // whether or not IsNetworked changed.
      wasEverNetworked |= device?.HasBeenBrowsed == true;
      OnIsNetworkedChanged();
    }
    public override string ToString()
    {
      return string.Format("DraneNo.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]", Uid, LinkedDevice);
    }
    public void Dispose()
    {
      Dispose(true);
    }
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        IsNetworkedChanged  = null;
        // Passing false resets WasEverNetworked as part of unlinking.
        SetLinkedDevice(null, false);
      }
    }
  }
}
