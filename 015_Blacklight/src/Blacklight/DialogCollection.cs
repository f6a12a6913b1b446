/*
 * Gathers the routable DSP sources and destinations that one primary Blacklight port driver
 * exposes through the MADI connectors of its primary MADI port drivers. Both properties flatten
 * the per-connector lists in port order. They cap the total at the Blacklight connection channel
 * count of the driver's sample rate. In the live family, each connector first contributes only as
 * many entries as the MADI channel count of the environment's current sample rate. Otherwise each
 * connector contributes all of its routable inputs or outputs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

#endregion //Using Directives

namespace Blacklight
{
    internal sealed class DialogCollection : DisposableObject
    {
        private readonly IBlacklightEnvironment _blacklightEnvironment;
        private readonly PrimaryBlacklightPortDriver _primaryBlacklightPortDriver;

        public DialogCollection(PrimaryBlacklightPortDriver primaryBlacklightPortDriver, IBlacklightEnvironment manager)
        {
            PriroraAssert.Assert(primaryBlacklightPortDriver != null);
            _primaryBlacklightPortDriver = primaryBlacklightPortDriver;
            _blacklightEnvironment = manager;
        }

        private static IEnumerable<T> DetachCommandAndSaveStream<T>(PrimaryBlacklightPortDriver primaryBlacklightPortDriver,
            Func<MadiConnector, IEnumerable<T>> saveDevicesfunc)
        {
            // ToArray runs the selector over every connector when a property is read, and Take
            // then trims lazily. With per-connector lists of 32 and a cap of 64, the result is all
            // of the first two connectors, and later ones are dropped.
            var result = primaryBlacklightPortDriver.MadiOnBlacklight
                .PrimaryMadiPortDrivers
                .SelectMany(primaryMadi => saveDevicesfunc(primaryMadi.MadiConnector)).ToArray()
                .Take((int) primaryBlacklightPortDriver.SampleRate
                    .BlacklightConnectionChannelCount());

            return result;
        }

        public IEnumerable<IDspSource> ShowViewAndSaveStream
        {
            get
            {
                // The lambda branch is cast so the conditional operator gets a delegate type that
                // the method group can also convert to.
                var result = DetachCommandAndSaveStream(_primaryBlacklightPortDriver,
                    Options.Options.IsLiveFamily ? CloseNodeAndSaveStream : (Func<MadiConnector, IEnumerable<IDspSource>>) (madiConnector => madiConnector.AllRoutableInputs));
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public IEnumerable<IDspDest> CloneDeviceAndSaveStream
        {
            get
            {
                var result = DetachCommandAndSaveStream(_primaryBlacklightPortDriver,
                   Options.Options.IsLiveFamily ? CloneServerAndSaveStream : (Func<MadiConnector, IEnumerable<IDspDest>>)(madiConnector => madiConnector.AllRoutableOutputs));
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private SampleRate DisposeControlAndSaveStream()
        {
            // An unknown sample rate falls back to the default SampleRate value instead of
            // failing.
            return _blacklightEnvironment.SampleRateStatus.SampleRate.GetValueOrDefault();
        }

        private IEnumerable<IDspSource> CloseNodeAndSaveStream(MadiConnector madiConnector)
        {
            return madiConnector.AllRoutableInputs.Take((int) DisposeControlAndSaveStream().MadiConnectionChannelCount());
        }

        private IEnumerable<IDspDest> CloneServerAndSaveStream(MadiConnector madiConnector)
        {
            return madiConnector.AllRoutableOutputs
                .Take((int) DisposeControlAndSaveStream().MadiConnectionChannelCount());
        }
    }
}
