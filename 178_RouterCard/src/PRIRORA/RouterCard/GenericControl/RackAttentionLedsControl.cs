using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.RouterCard.GenericControl
{
  /// <summary>
  /// Links a control that clears the rack attention LEDs to the router card of the managed device
  /// </summary>
  class RackAttentionLedsControl
  {
    #region Private Members

    /// <summary>
    /// Holds the device collection
    /// </summary>
    private readonly DeviceCollection deviceCollection;

    /// <summary>
    /// Holds the device index that this control is for
    /// </summary>
    private readonly int deviceIndex;

    /// <summary>
    /// Controller for the clear attention LEDs parameter
    /// </summary>
    private readonly ParameterController<bool> clearAttentionLedsController;

    /// <summary>
    /// Whether the host has master rights
    /// </summary>
    private bool hostIsMasterOfManagedDevice;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="portDriver">Port driver managing the device</param>
    /// <param name="deviceCollection">Devices managed by the port driver</param>
    /// <param name="deviceIndex">Index of the device within the collection</param>
    public RackAttentionLedsControl(MadiPortDriver portDriver, DeviceCollection deviceCollection, int deviceIndex)
    {
      AssignerRegularity regularity;
      int inputs;
      int outputs;

      portDriver.GetAssignerFunctionArguments(out regularity, out inputs, out outputs);

      this.deviceCollection = deviceCollection;
      this.deviceIndex = deviceIndex;

      // The control name is 1-based. For example, device index 0 gives "ClearRackAttentionLeds1".
      clearAttentionLedsController = new ClearAttentionLedsParameterController("ClearRackAttentionLeds" + (deviceIndex + 1).ToString(), regularity, inputs, outputs);

      // The handlers are never removed, so the collection keeps this instance alive. The Host
      // discards its reference.
      this.deviceCollection.CollectionChanged += OnCollectionChanged;

      this.deviceCollection.SettingsChanged += OnSettingsChanged;

      // An attempt to attach is made immediately, in case the router card already exists at
      // construction time.
      AttachToRouterCard();

      // Registering here lets a global clear-all action also reach this device's clear control.
      GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(clearAttentionLedsController.GenericFunction as BoolGenericFunction);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the clear attention LEDs control
    /// </summary>
    public IControlsParameter<bool> ClearAttentionLeds
    {
      get { return clearAttentionLedsController; }
    }

    /// <summary>
    /// Gets the device
    /// </summary>
    private DeviceDriverBase Device
    {
      get { return deviceCollection.GetDevice(deviceIndex); }
    }

    /// <summary>
    /// Is the host the master of the managed device
    /// </summary>
    private bool HostIsMasterOfManagedDevice
    {
      get { return hostIsMasterOfManagedDevice; }
      set { hostIsMasterOfManagedDevice = value; }
    }

    #endregion

    #region Initialisation

    /// <summary>
    /// Handler for updated device collection changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCollectionChanged(object sender, EventArgs e)
    {
      AttachToRouterCard();
    }

    /// <summary>
    /// Handler for device collection settings changes
    /// </summary>
    /// <param name="sender">Device Collection that raised the event</param>
    /// <param name="e">Description of the change made to the collection</param>
    private void OnSettingsChanged(object sender, SettingsEventArgs e)
    {
      // Settings events are raised for every device in the collection, so only this device's
      // events are handled.
      if (e.DeviceIndex != deviceIndex)
        return;

      if (e.Settings is DeviceSettings)
        AttachToRouterCard();
    }

    /// <summary>
    /// Attach the control to the router card of the device, or detach it when there is none
    /// </summary>
    private void AttachToRouterCard()
    {
      DeviceDriverBase device = Device;

      if (device != null)
      {
        var hostsRouterCard = device as IHostsRouterCard;

        if (hostsRouterCard != null)
        {
          Card041 routerCard = hostsRouterCard.RouterCard;

          if (routerCard != null)
          {
            bool? hostHasTx = device.Settings.HostHasTx;

            // An unknown (null) Tx right is treated as no right, which gives monitor-only access.
            HostIsMasterOfManagedDevice = hostHasTx.HasValue && hostHasTx.Value;

            // Control access is granted only when the host may transmit. Otherwise the control
            // mirrors the card's state without sending.
            routerCard.AttentionClearAll.NetParameter.Attach((IMapsToParameter)ClearAttentionLeds, HostIsMasterOfManagedDevice ? ControlLevel.Control : ControlLevel.Monitor);
            return;
          }
        }
      }

      // Any earlier attachment is dropped when the device, its router card or the card itself is
      // absent.
      Parameter parameter = ((IMapsToParameter)ClearAttentionLeds).Parameter;

      if (parameter != null)
        parameter.Detach((IMapsToParameter)ClearAttentionLeds);
    }

    #endregion

    #region Hosting Class

    /// <summary>
    /// MEF discovers this host and creates one control per device index on a port.
    /// </summary>
    [Export(typeof(IControlsIndexedDevice))]
    private class Host : IControlsIndexedDevice
    {
      public void ProcessDeviceIndexOnPort(PrimaryMadiPortDriver portDriver, DeviceCollection managerCollection, int valuesPosition)
      {
        // The instance is kept alive only by its event subscriptions to the collection.
        new RackAttentionLedsControl(portDriver, managerCollection, valuesPosition);
      }
    }

    #endregion
  }
}
