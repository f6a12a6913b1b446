/*
 * Applies dual-domain channel configuration to the MADI side of primary Blacklight port drivers
 * whose configured device type is a bridge. It runs when the coordinator asks with a given config.
 * It also runs on any driver's device-type or sample-rate change, fetching the stored config for
 * that driver's TDM port. Either way, FilterDomains trims the domain list to the console's current
 * sample rate before the driver applies it.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
  [Export, PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class BlacklightBridgeMadiDomainsApplier : IBlacklightBridgeInitComponent
  {
    private readonly BlacklightPortDriversManager portDriversManager;
    private readonly IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider;

    [ImportingConstructor]
    public BlacklightBridgeMadiDomainsApplier(BlacklightPortDriversManager portDriversManager, IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider) {
      this.portDriversManager = portDriversManager;
      this.dualDomainDevicesProvider = dualDomainDevicesProvider;
      // Only drivers listed at construction are subscribed; both events lead to the same reapply
      // path.
      foreach (var driver in portDriversManager.AllPrimaryBlacklightPortDrivers) {
        driver.ConfiguredDeviceTypeChanged += HandleConfiguredDeviceTypeChanged;
        driver.SampleRateChanged += HandleSampleRateChanged;
      }
    }
    internal void ApplyDualDomainConfiguration(ISpecifiesDualDomainDevice config) {
      PriroraAssert.Assert(config != null);
      var driver = portDriversManager.GetMainDspPrimaryBlacklightPortDriver(config.TdmPortNumber);
      if ((driver != null) && driver.IsConfiguredDeviceTypeBridge) {
        ApplyChannelsConfiguration(driver, config);
      }
    }

    private void HandleConfiguredDeviceTypeChanged(object sender, EventArgs e) {
      var driver = sender as PrimaryBlacklightPortDriver;
      if (driver == null) {
        return;
      }
      ApplyConfigurationToPortDriver(driver);
    }
 
    private void HandleSampleRateChanged(object sender, EventArgs e) {
      var driver = sender as PrimaryBlacklightPortDriver;
      if (driver == null) {
        return;
      }
      ApplyConfigurationToPortDriver(driver);
    }

    private void ApplyConfigurationToPortDriver(PrimaryBlacklightPortDriver driver) {
      if (!driver.IsConfiguredDeviceTypeBridge) {
        return;
      }
      // IndexInRange is converted with Standard regularity into the TDM port number that keys the
      // provider's configurations; a null result is dropped in ApplyChannelsConfiguration.
      var config = dualDomainDevicesProvider.GetConfigurationAtTdmPortNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.Standard, ((BlacklightPortDriver)driver).IndexInRange));
      ApplyChannelsConfiguration(driver, config);
    }

    private void ApplyChannelsConfiguration(PrimaryBlacklightPortDriver driver, ISpecifiesDualDomainDevice config) {
      if ((driver == null) || (config == null)) {
        return;
      }
      driver.MadiOnBlacklight.ApplyDualDomainChannelsConfiguration(config, FilterDomains);
    }

    private Domain[] FilterDomains(Domain[] domains) {
      var sampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
      if (sampleRate != null) {
        // Only 48K and 96K are handled; a null rate or any other rate falls through to the
        // exception below.
        switch (sampleRate.Value) {
          case SampleRate.Rate48K:
            // Keeps the first 256 domains, or all of them if there are fewer.
            return domains.Take(256).ToArray();
          case SampleRate.Rate96K:
            var channelCount = SampleRateExtensions.MadiConnectionChannelCount(SampleRate.Rate96K);
            var filtered = new System.Collections.Generic.List<Domain>();
            // With C the 96K channel count, block idx starts at 2C*idx and takes C domains: idx 2
            // takes domains 4C to 5C-1. Eight blocks yield 8C domains, the first half of each
            // block.
            for (var idx = 0; idx < 8; ++idx) {
                var offset = (channelCount * 2 * idx);
                filtered.AddRange(domains.Skip(offset).Take(channelCount));
            }
            return filtered.ToArray();
        }
      }
      throw new InvalidOperationException("FilterIo: Invalid sample rate.");
    }
  }
}
