/*
 * Bootstrap and provider parts for port and network setup. BlacklightPortModeController waits for
 * the port drivers collection, then subscribes to each primary port's DetectedDeviceTypeChanged.
 * It writes its SaveProcess flag into every primary port's IsInLiveToBroadcastCompatibilityMode
 * when the collection is built and after each HideQueue. ConsoleNicsSpecificationProvider picks
 * configuration modes and adapter names based on whether the process runs on a console, or
 * pretends to with embedded network hardware. It raises SpecificationBecameReady when its detector
 * reports the adapters ready. IoCmdLevelProvider serves one command level through two interfaces,
 * and MadiPortRangeRegistrationCloser closes MADI port range registration when it is constructed.
 */
namespace LiveAudioServer
{
   using System;
   using PRIRORA.AudioServer.IO;
   using PRIRORA.Blacklight;
   using PRIRORA.Blacklight.GenericControl;
   using PRIRORA.Blacklight.GenericControl.Diagnostics;
   using PRIRORA.BulkIO;
   using PRIRORA.BulkIO.Diagnostics;
   using System.Collections.Generic;
   using System.ComponentModel.Composition;
   using System.Linq;
   using PRIRORA.UtilsLib;
   using PRIRORA.UtilsLib.Platform.Composition;
   using PRIRORA.TempestDante.NetworkConfig;

   // ReSharper disable once ClassNeverInstantiated.Global
   [Export(typeof(IServerBootstrapComponent))]
   [PartCreationPolicy(CreationPolicy.Shared)]
   class BlacklightPortModeController : DomainTreeMethodTree, IServerBootstrapComponent
   {
      [ImportingConstructor]
      BlacklightPortModeController(BlacklightPortDriversManager portDriversManager, GlobalMadiOnBlacklightController madiController) : base(madiController)
      {
         TraceConstruction();

         this.portDriversManager = portDriversManager;

         // Port subscriptions and the first mode update are deferred to OnCollectionBuilt, so they
         // wait on the drivers manager.
         this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnCollectionBuilt);
      }

      public void TraceConstruction()
      {
         this.TraceConstructionExtension();
      }

      void OnCollectionBuilt(object sender, EventArgs e)
      {
         // OfType keeps only PrimaryBlacklightPortDriver instances and drops nulls, so the assert
         // below holds for every item.
         foreach (PrimaryBlacklightPortDriver primaryBlacklightPort in AllPrimaryBlacklightPorts)
         {
            PriroraAssert.Assert(primaryBlacklightPort != null, "primaryBlacklightPort != null");
            primaryBlacklightPort.DetectedDeviceTypeChanged += OnDeviceTypePossbilyChanged;
         }

         UpdatePortMode();
      }

      /// <summary>
      /// Re-evaluated on each enumeration, so it reflects the manager's current collection.
      /// </summary>
      IEnumerable<PrimaryBlacklightPortDriver> AllPrimaryBlacklightPorts => portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>();

      void OnDeviceTypePossbilyChanged(object sender, EventArgs e)
      {
         // The mode is not written here. In this class UpdatePortMode runs only from
         // OnCollectionBuilt and HideQueue.
         EditEditor();
      }

      public override void HideQueue()
      {
         base.HideQueue();
         // Runs after base.HideQueue, so the ports receive SaveProcess as it stands once the base
         // has finished.
         UpdatePortMode();
      }

      void UpdatePortMode()
      {
         // Guards against HideQueue arriving before the collection exists, because OfType throws
         // on a null source.
         if (portDriversManager.AllBlacklightPortDrivers != null)
            foreach (PrimaryBlacklightPortDriver primaryPort in AllPrimaryBlacklightPorts)
               primaryPort.IsInLiveToBroadcastCompatibilityMode = SaveProcess;
      }

      readonly BlacklightPortDriversManager portDriversManager;
   }

   sealed class ConsoleNicsSpecificationProvider : IProvidesNicsSpecification
   {
      public ConsoleNicsSpecificationProvider()
      {
         // The detector exists only in the console case. Otherwise adapterNamesProvider stays
         // null, and GetSpecification returns before it is used.
         if (PrimaryAndSecondaryAdapterNameProvider)
         {
            adapterNamesProvider = new ConsoleDanteNicsReadinessDetector();
            adapterNamesProvider.AdaptersBecameReady += (sender, e) => RaiseSpecificationBecameReady();
         }
      }

      /// <summary>
      /// &amp;&amp; binds tighter than ||, so this is true on a console, or when pretending to be
      /// one with embedded network hardware.
      /// </summary>
      static bool PrimaryAndSecondaryAdapterNameProvider => PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole || PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole && PRIRORA.TempestUtils.ProcessUtil.HasEmbeddedNetworkHardware;

      static bool AdapterNamesUnsupported => !PrimaryAndSecondaryAdapterNameProvider;

      public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder
      {
         get
         {
            // Off console, development mode yields Automatic then Manual; otherwise the sequence
            // is empty. On a console the sequence is ConsoleNetworkAdapter, plus Automatic in
            // development mode.
            if (AdapterNamesUnsupported)
            {
               if (ProcessUtil.IsInDevelopmentMode)
               {
                  yield return ConfigurationMode.Automatic;
                  yield return ConfigurationMode.Manual;
               }
               yield break;
            }

            yield return ConfigurationMode.ConsoleNetworkAdapter;

            if (ProcessUtil.IsInDevelopmentMode)
               yield return ConfigurationMode.Automatic;
         }
      }

      NicsSpecification IProvidesNicsSpecification.GetSpecification(out bool ready)
      {
         if (AdapterNamesUnsupported)
         {
            // Reports ready with no specification, since there are no adapter names to wait for.
            ready = true;
            return null;
         }

         if (!adapterNamesProvider.GetNetworkAdapterNames(out string primaryNetworkAdapterName, out string secondaryNetworkAdapterName))
         {
            // Names are not available yet. SpecificationBecameReady is raised once the detector
            // fires AdaptersBecameReady.
            ready = false;
            return null;
         }

         ready = true;
         return new NicsSpecification { PrimaryInterfaceName = primaryNetworkAdapterName, SecondaryInterfaceName = secondaryNetworkAdapterName };
      }

      public event EventHandler SpecificationBecameReady;

      void RaiseSpecificationBecameReady()
      {
         // Null-conditional call, so raising with no subscribers does nothing.
         SpecificationBecameReady?.Invoke(this, EventArgs.Empty);
      }

      readonly ConsoleDanteNicsReadinessDetector adapterNamesProvider;
   }

   // ReSharper disable once ClassNeverInstantiated.Global
   [Export(typeof(IProvidesBlacklightCmdLevel))]
   [Export(typeof(IProvidesBulkIoCmdLevel))]
   [PartCreationPolicy(CreationPolicy.Shared)]
   sealed class IoCmdLevelProvider : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel
   {
      public IoCmdLevelProvider()
      {
      }

      /// <summary>
      /// Both interfaces return the same singleton's CmdLevel.
      /// </summary>
      PRIRORA.CmdInterp.CmdLevel IProvidesBulkIoCmdLevel.CmdLevel => Singleton<PRIRORA.ConsoleIO.Diagnostics.IoCommandLevel>.Instance.CmdLevel;
      PRIRORA.CmdInterp.CmdLevel IProvidesBlacklightCmdLevel.CmdLevel => Singleton<PRIRORA.ConsoleIO.Diagnostics.IoCommandLevel>.Instance.CmdLevel;
   }

   // ReSharper disable once ClassNeverInstantiated.Global
   [Export(typeof(IServerBootstrapComponent))]
   sealed class MadiPortRangeRegistrationCloser : ServerBootstrapComponent
   {
      [ImportingConstructor]
      MadiPortRangeRegistrationCloser(DeviceManager deviceManager)
      {
         // Registration closes as soon as composition constructs this part.
         deviceManager.MadiPortRangeDrivers.CloseRegistration();
      }
   }
}
