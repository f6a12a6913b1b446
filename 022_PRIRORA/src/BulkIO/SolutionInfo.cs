namespace BulkIO
{
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.BulkIO;
  using PRIRORA.NetworkTypes.IODevice;
  using PRIRORA.Severity;

  /// <summary>
  /// Represents the active solution in the server.
  /// </summary>
  internal class SolutionInfo
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SolutionInfo"/> class.
    /// </summary>
    /// <param name="devicesStatus">
    /// The Blacklight device status monitor.
    /// </param>
    /// <param name="cardsGetter">
    /// The "getter" for the set of Blacklight cards represented by this solution.
    /// </param>
    public SolutionInfo(BlacklightDevicesStatus devicesStatus, SolutionStream cardsGetter)
    {
      this.devicesStatus = devicesStatus;
      this.cardsGetter = cardsGetter;
    }

    /// <summary>
    /// Gets the Blacklight cards in this solution.
    /// </summary>
    /// <returns>
    /// The Blacklight cards in the solution.
    /// </returns>
    public delegate IEnumerable<BlacklightCard> SolutionStream();

    /// <summary>
    /// The instance of the Blacklight solution monitor.
    /// </summary>
    private readonly BlacklightDevicesStatus devicesStatus;

    /// <summary>
    /// The "getter" for the set of Blacklight cards in this solution.
    /// </summary>
    private readonly SolutionStream cardsGetter;

    /// <summary>
    /// Provides a logging target.
    /// The PRIRORA Severity library outputs TraceSource instances.
    /// A TraceSource can have zero, one, or many TraceListener instances associated with it.
    /// If there are no listeners for a particular TraceSource, the Severity output
    /// can be thrown away.
    /// </summary>
    private static readonly SeverityTraceSource log = new SeverityTraceSource("BlacklightStatus", true);

    /// <summary>
    /// Inspects the solution to find a specific Blacklight card.
    /// </summary>
    /// <param name="index">
    /// The index of the card being inspected.
    /// </param>
    /// <returns>
    /// The <see cref="BlacklightCard"/> instance that represents the specified Blacklight card.  If the Blacklight card is not present in the solution, null is returned.
    /// </returns>
    private BlacklightCard InspectCard(int index)
    {
      // The getter is called on every lookup, so a card added to or removed from the solution is
      // seen without rebuilding this object. If several cards share an index, only the first is
      // used.
      return this.cardsGetter().FirstOrDefault(card => card.Index == index);
    }

    /// <summary>
    /// Connects the solution information by pulling all necessary device type information from the configuration registries.
    /// </summary>
    public void ConnectSolutionInformation()
    {
      // Subscribing before the initial sweep means a change raised during the loop is still
      // applied; the loop then overwrites it with the snapshot value for that card.
      this.devicesStatus.DeviceTypeChanged += this.HandleDeviceTypeChanged;

      // Seeds every card from the current configuration, so cards start out in step even if no
      // change event ever fires. An empty dictionary leaves all cards untouched.
      foreach (KeyValuePair<int, BlacklightDeviceType> kvp in this.devicesStatus.DeviceTypes)
      {
        this.UpdateDeviceType(kvp.Key, kvp.Value);
      }
    }

    /// <summary>
    /// Given a Blacklight card index and its device type, specify the device type for that particular card.
    /// </summary>
    /// <param name="cardID">
    /// The Blacklight card to modify.
    /// </param>
    /// <param name="deviceType">
    /// The device type to set.
    /// </param>
    private void UpdateDeviceType(int cardID, BlacklightDeviceType deviceType)
    {
      log.TraceEvent(TraceEventType.Information, 0, "Processing device type {0} on {1}", deviceType, cardID);

      // A configured index with no matching card is logged and skipped rather than thrown, so one
      // stale entry does not stop the sweep over the remaining cards.
      BlacklightCard card = this.InspectCard(cardID);
      if (null == card)
      {
        log.TraceEvent(TraceEventType.Error, 0, "Processing unknown Blacklight port {0}", cardID);
        return;
      }

      card.DeviceType = deviceType;
    }

    /// <summary>
    /// A device type for a card has changed in the registry so update it.
    /// </summary>
    /// <param name="sender">
    /// The object that sends the message, generally the registry.
    /// </param>
    /// <param name="e">
    /// The event information, containing the card index and its device type.
    /// </param>
    private void HandleDeviceTypeChanged(object sender, BlacklightDeviceTypeEventArgs e)
    {
      // The event index is cast to int to match the card index; a value outside the int range
      // would not match any card and ends in the unknown-port log entry.
      this.UpdateDeviceType((int)e.Index, e.DeviceType);
    }
  }
}
