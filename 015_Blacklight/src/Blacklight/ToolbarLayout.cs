namespace Blacklight {
   using PRIRORA.BulkIO;
   using PRIRORA.Blacklight;
   using System.Collections.Generic;
   using PRIRORA.NetworkTypes;
   using System.Linq;
   using System;
   using PRIRORA.DspIO;
   using PRIRORA.UtilsLib;

   /// <summary> Represents a set of Blacklight slot-assigner providers for Blacklight sources and destinations. </summary>
   internal sealed class ToolbarLayout : DisposableObject {
      /// <summary> The Blacklight environment. </summary>
      private readonly IBlacklightEnvironment blacklightEnvironment;

      /// <summary> The primary Blacklight port driver. </summary>
      private readonly PrimaryBlacklightPortDriver primaryPort;

      /// <summary> Initializes a new instance of the Blacklight.ToolbarLayout class. </summary>
      /// <param name="portDriver"> The Blacklight port driver. </param>
      /// <param name="blacklightEnvironment">Blacklight environment.</param>
      public ToolbarLayout(PrimaryBlacklightPortDriver portDriver, IBlacklightEnvironment blacklightEnvironment) {
         PriroraAssert.Assert(portDriver != null);
         primaryPort     = portDriver;
         this.blacklightEnvironment = blacklightEnvironment;
      }

      /// <summary> Gets slot assigners for audio sources. </summary>
      public IEnumerable<IDspSource> SearchAspectAndReplaceDomain {
         get {
            // Live-family builds cap each connector at the MADI channel count; other builds take
            // all routable inputs.
            var sources = GetSlots<IDspSource>(primaryPort, Options.Options.IsLiveFamily ? (Func<MadiConnector, IEnumerable<IDspSource>>)GetLiveInputs : m => m.AllRoutableInputs);
            PriroraAssert.Assert(sources != null);
            return sources;
         }
      }

      /// <summary> Gets slot assigners for audio destinations. </summary>
      public IEnumerable<IDspDest> UncheckActivatorAndReplaceDomain {
         get {
            var dests = GetSlots<IDspDest>(primaryPort, Options.Options.IsLiveFamily ? (Func<MadiConnector, IEnumerable<IDspDest>>)GetLiveOutputs : m => m.AllRoutableOutputs);
            PriroraAssert.Assert(dests != null);
            return dests;
         }
      }

      /// <summary> Gets the slots of all primary MADI connectors, limited to the Blacklight channel count. </summary>
      /// <param name="primaryPort"> The primary Blacklight port. </param>
      /// <param name="selector"> Selects the slots of a connector. </param>
      /// <returns> The slots. </returns>
      private static IEnumerable<TSlot> GetSlots<TSlot>(PrimaryBlacklightPortDriver primaryPort, Func<MadiConnector, IEnumerable<TSlot>> selector) {
         // The flattened slots are capped at the Blacklight channel count, so connectors later in
         // the list lose slots first.
         return (primaryPort).MadiOnBlacklight.PrimaryMadiPortDrivers.SelectMany(p => selector(p.MadiConnector)).ToArray().Take((int)primaryPort.SampleRate.BlacklightConnectionChannelCount());
      }

      /// <summary> Gets the sample rate. </summary>
      /// <returns> The sample rate. </returns>
      private SampleRate GetSampleRate() {
         // A missing sample rate falls back to the default value rather than throwing.
         return blacklightEnvironment.SampleRateStatus.SampleRate ?? default(SampleRate);
      }

      /// <summary> Gets the routable inputs of a connector, limited to the MADI channel count. </summary>
      /// <param name="madiConnector"> The connector. </param>
      /// <returns> The routable inputs. </returns>
      private IEnumerable<IDspSource> GetLiveInputs(MadiConnector madiConnector) {
         // The cap uses the current environment sample rate, read at enumeration time rather than
         // at construction.
         return madiConnector.AllRoutableInputs.Take((int)GetSampleRate().MadiConnectionChannelCount());
      }

      /// <summary> Gets the routable outputs of a connector, limited to the MADI channel count. </summary>
      /// <param name="madiConnector"> The connector. </param>
      /// <returns> The routable outputs. </returns>
      private IEnumerable<IDspDest> GetLiveOutputs(MadiConnector madiConnector) {
         return madiConnector.AllRoutableOutputs.Take((int)GetSampleRate().MadiConnectionChannelCount());
      }
   }
}
