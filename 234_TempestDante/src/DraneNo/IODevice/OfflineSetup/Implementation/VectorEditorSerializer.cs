/*
 * Produces device drivers from settings or from a classification. ReplaceBuilder reuses a driver
 * the lookup already knows, applying the basic settings to it, and builds a new one only when none
 * is found. Both PublishSelection overloads always build, and the classification overload first
 * generates an unused name. Every build runs on DriverOperationQueue while the caller blocks.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

using PRIRORA.DraneNo.IODevice;
using PRIRORA.DraneNo.IODevice.Construction;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  internal sealed class VectorEditorSerializer
  {
    private readonly OfflineDeviceDriversBuilder driversBuilder;

    [ImportingConstructor]
    private VectorEditorSerializer(OfflineDeviceDriversBuilder driversBuilder)
    {
      this.driversBuilder = driversBuilder;
    }
    public DanteDeviceDriver ReplaceBuilder(DeviceSettings deviceSettings)
    {
      PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");
      DanteDeviceDriver danteDevice = DeviceDriverLookup.Instance.GetDeviceDriver(deviceSettings);

      if (danteDevice != null)
      {
        // The result of ApplySettings is ignored; the existing driver is returned either way.
        danteDevice.ApplySettings(DeviceApplyMode.BasicOnly,  deviceSettings);

        return danteDevice;
      }
      return BuildDevice(deviceSettings);
    }
    public DanteDeviceDriver PublishSelection(DeviceSettings deviceSettings)
    {
      PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");
      return BuildDevice(deviceSettings);
    }
    public DanteDeviceDriver PublishSelection(Classification classification)
    {
      string name = CreateUniqueName(classification);
      var deviceSettings = new DeviceSettings
      {
        Classification = classification,
        Name           = name,
      };
      return BuildDevice(deviceSettings);
    }
    private DanteDeviceDriver BuildDevice(DeviceSettings deviceSettings)
    {
      DanteDeviceDriver device = null;
      Exception         buildError      = null;
      var               stagingEvent    = new AutoResetEvent(false);
      // The build runs on the driver operation queue, and the caller waits on the event, which the
      // finally block signals on success or failure.
      DriverOperationQueue.Instance.EnqueueAction(() =>
      {
        try
        {
          device = driversBuilder.BuildDeviceDriverFromSettings(deviceSettings);
        }
        catch (Exception ex)
        {
          buildError = ex;
        }
        finally
        {
          stagingEvent.Set();
        }
      });
      // The wait is 10000 ms, or 10 seconds. If it runs out, a TimeoutException naming the
      // settings is thrown.
      if (!stagingEvent.WaitOne(10000))
      {
        throw new TimeoutException("Timed out building a DanteDeviceDriver from " + deviceSettings);
      }
      stagingEvent.Dispose();
      if (buildError != null)
      {
        // Rethrowing through ExceptionDispatchInfo keeps the build exception's original stack
        // trace.
        ExceptionDispatchInfo.Capture(buildError).Throw();
      }
      return device;
    }
    private string CreateUniqueName(Classification danteDeviceClassification)
    {
      PriroraAssert.Assert(danteDeviceClassification != null, "danteDeviceClassification != null");
      string[] existingNames = DeviceDriverLookup.Instance.AllDevices.Select(device => device.Name).ToArray();
      string   name          = danteDeviceClassification.DefaultName + "-";
      // Appends the first unused number, starting at 1. With DefaultName "Amp" and existing names
      // "Amp-1" and "Amp-3", the result is "Amp-2".
      return Enumerable.Range(1, int.MaxValue).Select(number => name + number).First(danteName => !existingNames.Contains(danteName));
    }
  }
}
