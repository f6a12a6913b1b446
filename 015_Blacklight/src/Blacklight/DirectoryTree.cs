/*
 * Gathers the DSP sources and destinations for one primary Blacklight port driver from the MADI
 * connectors of its MadiOnBlacklight driver. Both properties flatten the connectors' channels in
 * order and cap the total at the port's Blacklight connection channel count for its own sample
 * rate. In the live family each connector's list is first cut to the MADI connection channel count
 * of the environment's current sample rate, so the two caps come from different sample-rate
 * sources.
 */
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;

namespace Blacklight
{
    internal sealed class DirectoryTree : DisposableObject
    {
        private readonly IBlacklightEnvironment environment;

        private readonly PrimaryBlacklightPortDriver portDriver;

        public DirectoryTree(PrimaryBlacklightPortDriver portDriver, IBlacklightEnvironment environment) {
            PriroraAssert.Assert(portDriver != null);
            this.portDriver = portDriver;
            this.environment = environment;
        }

        /// <summary>
        /// ToArray snapshots every selected channel when called, and the returned Take stays lazy
        /// over that fixed array; with three connectors of 64 channels and a cap of 128, the result
        /// is all of the first two connectors and none of the third.
        /// </summary>
        private static IEnumerable<T> CollectChannels<T>(PrimaryBlacklightPortDriver portDriver, Func<MadiConnector, IEnumerable<T>> selector) {
            return Enumerable.Take<T>(Enumerable.ToArray<T>(Enumerable.SelectMany<PrimaryMadiPortDriver, T>(portDriver.MadiOnBlacklight.PrimaryMadiPortDrivers, driver => selector.Invoke(driver.MadiConnector))), (int)portDriver.SampleRate.BlacklightConnectionChannelCount());
        }

        public IEnumerable<IDspSource> ResolveMemoryAndClonePane {
            get {
                Func<MadiConnector, IEnumerable<IDspSource>> chosen;
                // Outside the live family every routable input of each connector is kept, and only
                // the overall cap applies.
                if (!Options.Options.IsLiveFamily) {
                    chosen = connector => connector.AllRoutableInputs;
                } else {
                    chosen = new Func<MadiConnector, IEnumerable<IDspSource>>(TakeMadiInputs);
                }
                Func<MadiConnector, IEnumerable<IDspSource>> selector = chosen;
                IEnumerable<IDspSource> sources = DirectoryTree.CollectChannels<IDspSource>(portDriver, selector);
                PriroraAssert.Assert(sources != null);
                return sources;
            }
        }

        public IEnumerable<IDspDest> DisconnectProcessAndClonePane {
            get {
                Func<MadiConnector, IEnumerable<IDspDest>> chosen;
                if (!Options.Options.IsLiveFamily) {
                    chosen = connector => connector.AllRoutableOutputs;
                } else {
                    chosen = new Func<MadiConnector, IEnumerable<IDspDest>>(TakeMadiOutputs);
                }
                Func<MadiConnector, IEnumerable<IDspDest>> selector = chosen;
                IEnumerable<IDspDest> dests = DirectoryTree.CollectChannels<IDspDest>(portDriver, selector);
                PriroraAssert.Assert(dests != null);
                return dests;
            }
        }

        /// <summary>
        /// An unknown sample rate falls back to default(SampleRate).
        /// </summary>
        private SampleRate CurrentSampleRate() {
            return environment.SampleRateStatus.SampleRate.GetValueOrDefault();
        }

        private IEnumerable<IDspSource> TakeMadiInputs(MadiConnector connector) {
            return Enumerable.Take<RoutableDspCardInput>(connector.AllRoutableInputs, (int)this.CurrentSampleRate().MadiConnectionChannelCount());
        }

        private IEnumerable<IDspDest> TakeMadiOutputs(MadiConnector connector) {
            return Enumerable.Take<RoutableDspCardOutput>(connector.AllRoutableOutputs, (int)this.CurrentSampleRate().MadiConnectionChannelCount());
        }
    }
}
