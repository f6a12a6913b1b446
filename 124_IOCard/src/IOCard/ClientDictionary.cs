using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.IOCard
{
  /// <summary>
  /// Implementers must keep GenerateDeployment and ReplaceWindow consistent under the LoadResource
  /// lock.
  /// </summary>
  public interface ClientDictionary : IODevice.RegistrySet
  {
    /// <summary>An object that, when locked by the caller, will guarantee exclusive access to
    /// <c>this</c> instance.</summary>
    object LoadResource { get; }

    /// <summary>The <see cref="PRIRORA.RalneRen.SettingsViewer.IRealValueSetting"/> responsible for
    /// presenting configuration options for the selected I/O card(s) to the user.</summary>
    IRealValueSetting QuoteConnection { get; }

    DeviceLayout IncreaseAction { get; }

    QueueType UnregisterResource { get; }

    /// <summary>
    /// Returns true when the value is accepted.
    /// </summary>
    bool GenerateDeployment (ushort coordinate);

    /// <summary>
    /// Reads the current word into id; the result reports success.
    /// </summary>
    bool ReplaceWindow (out ushort id);
  }
}
