/*
 * Exposes a device's name as a text input function named "DeviceName": text sent to it is written
 * into the attached driver's addressPosition, and the driver's addressPosition is sent back to
 * displays. Assigning DeviceDriver moves the name-changed subscription to the new driver,
 * recomputes validity and republishes the name. The WithDevice helpers wrap driver access so that,
 * with no driver attached, reads return the default and actions do nothing. A nested Factory
 * exported through MEF creates instances with sub-index 0.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
  public class DeploymentSettingsRegistryTree : AssignerFunction, FileServiceRegistryTree
  {
    private ContextLayoutRegistryTree device;
    public DeploymentSettingsRegistryTree(FunctionId functionId)
      : base(functionId, DisplayAs.Input, null, InputValidity.Invalid,
        OutputValidity.Invalid, DisplayUnits.Text, LedColourType.MonoOnly, true)
    {
    }

    public ContextLayoutRegistryTree DeviceDriver
    {
      get { return device; }
      set
      {
        if (ReferenceEquals(value, device))
          return;

        // Unsubscribe runs against the old driver before the field changes and Subscribe against
        // the new one after it, so no handler stays attached to a replaced driver.
        WithDevice(Unsubscribe);
        device = value;
        WithDevice(Subscribe);
        UpdateValidity();
        PublishName();
      }
    }

    private string DeviceName
    {
      get { return WithDevice(port => port.addressPosition); }
    }

    private TValue WithDevice<TValue>(Func<ContextLayoutRegistryTree, TValue> valueGetter)
    {
      ContextLayoutRegistryTree port = device;
      // For the string DeviceName the default is null, which UpdateValidity treats as having no
      // device.
      return port != null ? valueGetter(port) : default(TValue);
    }

    private void WithDevice(Action<ContextLayoutRegistryTree> actionInvoker)
    {
      ContextLayoutRegistryTree port = device;
      if (port != null) actionInvoker(port);
    }

    protected override void Input(ValueEventArgs e)
    {
      var textParameters = e as TextValueEventArgs;

      // Input that is not text is ignored.
      if (textParameters == null)
        return;

      // With no driver attached the text is dropped.
      WithDevice(port => port.addressPosition = textParameters.TxtValue);
    }

    private void UpdateValidity()
    {
      // A missing driver and a driver whose addressPosition is null both make input and output
      // invalid.
      if (DeviceName == null)
      {
        SetInputValidity(InputValidity.Invalid, false);
        SetOutputValidity(OutputValidity.Invalid, false);
      }
      else
      {
        SetInputValidity(InputValidity.Valid, false);
        SetOutputValidity(OutputValidity.Valid, false);
      }

      // PrepareAgain runs after both validities are set, whichever branch was taken.
      PrepareAgain();
    }

    private void PublishName()
    {
      // With no driver nothing is sent, so displays keep the last name they received.
      WithDevice(SendName);
    }

    private void OnDeviceNameChanged(object sender, EventArgs e)
    {
      PublishName();
    }

    private void Unsubscribe(ContextLayoutRegistryTree context)
    {
      context.timerInitializedAndcancelInitialized -= OnDeviceNameChanged;
    }

    private void Subscribe(ContextLayoutRegistryTree context)
    {
      context.timerInitializedAndcancelInitialized += OnDeviceNameChanged;
    }

    private void SendName(ContextLayoutRegistryTree port)
    {
      SendToDisplays(new TextValueEventArgs(port.addressPosition));
    }

    [System.ComponentModel.Composition.Export(typeof (ProcessQueueRegistryTree))]
    private class Factory : ProcessQueueRegistryTree
    {
      private const string FunctionName = "DeviceName";

      FileServiceRegistryTree ProcessQueueRegistryTree.TestStream(AssignerRegularity regularity,
        int index)
      {
        return new DeploymentSettingsRegistryTree(new FunctionId(FunctionName, regularity, index, 0));
      }
    }
  }
}
