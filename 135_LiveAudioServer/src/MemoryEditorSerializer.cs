/*
 * Records which Dante device is configured on each primary blacklight port, and lets the base
 * resource-collection serializer handle a device only while its port is in a bridge mode.
 * danteDevices is created once the port drivers are built and holds one slot per port; the same
 * array also serves as the lock object. BatchBuildCommand and EditPackage store the device in the
 * slot at TdmPortNumber minus 1, and ToggleWindow clears every slot holding a device before
 * calling the base. When a port switches to a bridge mode its device goes to TestDevice; on any
 * other switch, and in FindAction, HideSelection runs unless another port holds the device in a
 * different mode. Until the drivers are built, every handler does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class MemoryEditorSerializer : ResourceCollectionEditorSerializer
  {
    #region Instance Fields

    readonly BlacklightPortDriversManager portDriversManager;
    /// <summary>
    /// Indexed by zero-based port index, and null until OnPortDriversBuilt runs, which is why every
    /// handler checks it before taking the lock.
    /// </summary>
    DanteDeviceDriver[] danteDevices;

    #endregion Instance Fields

    #region Construction, Finalization, and Disposal

    [ImportingConstructor]
    MemoryEditorSerializer(BlacklightPortDriversManager portDriversManager,
      ConfiguredBridgeDeviceDetector bridgeDeviceDetector) : base(
      CoreComponentsImporter.DomainsManager,
      new List<ConfiguredDeviceDetector>
      {
        bridgeDeviceDetector
      })
    {
      this.portDriversManager = portDriversManager;
      this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
    }

    #endregion Construction, Finalization, and Disposal

    #region Instance Methods

    #region Helper Methods

    /// <summary>
    /// Returns Undeclared when there is no manager or the index is past the driver array. For
    /// example, with two drivers an index of 2 yields Undeclared; otherwise it returns the driver's
    /// configured mode.
    /// </summary>
    BlacklightPortMode GetPortMode(int portIndex)
    {
      if (portDriversManager == null)
        return BlacklightPortMode.Undeclared;

      if (portDriversManager.AllPrimaryBlacklightPortDrivers.Length <= portIndex)
        return BlacklightPortMode.Undeclared;

      return portDriversManager.AllPrimaryBlacklightPortDrivers[portIndex].ConfiguredBlacklightPortMode
        .BlacklightPortMode;
    }

    #endregion Helper Methods

    #region Event Handlers

    void OnPortDriversBuilt(object sender,
      EventArgs e)
    {
      // The array is sized to the driver count, and each driver's slot is found through its
      // IndexInRange.
      danteDevices = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];

      lock (danteDevices)
      {
        foreach (var driver in portDriversManager.AllPrimaryBlacklightPortDrivers)
        {
          danteDevices[driver.IndexInRange] = null;
          driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
        }
      }
    }

    #endregion Event Handlers

    /// <summary>
    /// Scans every slot except portIndex and reports true if the same device is recorded there
    /// under a port whose mode differs from portMode. For example, with device D in slots 0 and 1,
    /// port 0 leaving a bridge mode while port 1 stays in bridge mode gives true, so D is kept.
    /// Callers already hold the lock, and C# locks are re-entrant on the same thread.
    /// </summary>
    bool IsHeldByPortInOtherMode(int portIndex,
      DanteDeviceDriver device,
      BlacklightPortMode portMode)
    {
      var held = false;

      if (danteDevices != null)
        lock (danteDevices)
          for (var index = 0; index < danteDevices.Length; index++)
            if (index != portIndex && device == danteDevices[index] && GetPortMode(index) != portMode)
              held = true;

      return held;
    }

    void OnBlacklightPortModeChanged(object sender,
      EventArgs e)
    {
      if (danteDevices == null)
        return;

      lock (danteDevices)
      {
        if (!(e is BlacklightPortModeEventArgs args))
          return;

        // The event's port number is converted to an array index by the helper rather than by
        // subtracting 1.
        var index = AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPort, args.PortNumber);
        var device = danteDevices[index];

        if (device == null)
          return;

        var portMode = args.EnumValue;

        // Entering a bridge mode tests the recorded device and skips the release path.
        if (portMode.IsBridgeMode())
        {
          TestDevice(device);
          return;
        }

        // The device is released only if no other port still uses it in a different mode.
        if (!IsHeldByPortInOtherMode(index, device, portMode))
          HideSelection(device);
      }
    }

    /// <summary>
    /// Releases each recorded device whose port is not in a bridge mode, unless the CloneTeltanex
    /// check or another port holds it.
    /// </summary>
    protected override void FindAction()
    {
      if (danteDevices != null)
      {
        lock (danteDevices)
        {
          for (var index = 0; index < danteDevices.Length; index++)
          {
            var portMode = GetPortMode(index);

            // The type pattern also skips empty slots.
            if (danteDevices[index] is DanteDeviceDriver device && !portMode.IsBridgeMode() && !CloneTeltanex(device) &&
              !IsHeldByPortInOtherMode(index, device, portMode))
              HideSelection(device);
          }
        }
      }
    }

    protected override void BatchBuildCommand(object sender,
      ConfiguredDualDomainDeviceEventArgs e)
    {
      if (danteDevices != null)
      {
        lock (danteDevices)
        {
          // TdmPortNumber is one-based, so port 1 uses slot 0; a port number of 0 or above the
          // driver count throws IndexOutOfRangeException.
          var index = e.DeviceConfiguration.TdmPortNumber - 1;

          // The device is recorded even when the port is not in a bridge mode, so that a later
          // switch to a bridge mode can find and test it.
          danteDevices[index] = e.DanteDevice;

          if (GetPortMode(index).IsBridgeMode())
            base.BatchBuildCommand(sender,
              e);
        }
      }
    }

    protected override void EditPackage(object sender,
      ConfiguredDualDomainDeviceEventArgs e)
    {
      if (danteDevices != null)
      {
        lock (danteDevices)
        {
          var index = e.DeviceConfiguration.TdmPortNumber - 1;

          // As in BatchBuildCommand, the device is recorded first, and the base method runs only
          // while the port is in a bridge mode.
          danteDevices[index] = e.DanteDevice;

          if (GetPortMode(index).IsBridgeMode())
            base.EditPackage(sender,
              e);
        }
      }
    }

    protected override void ToggleWindow(object sender,
      DanteDeviceEventArgs e)
    {
      if (danteDevices != null)
      {
        lock (danteDevices)
        {
          // Every slot is checked, because the same device can be recorded under several ports.
          for (var index = 0; index < danteDevices.Length; index++)
            if (danteDevices[index] == e.DanteDevice)
              danteDevices[index] = null;

          base.ToggleWindow(sender,
            e);
        }
      }
    }

    #endregion Instance Methods
  }
}
