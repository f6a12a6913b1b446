/*
 * Exposes one output pair on an IO card as three device parameters, source-enabled, clock and
 * rate, and maps them to and from RensaviaOutputPairSettings. Create allocates and deploys the
 * card's memory words once and builds one pair per DeviceIO, each bound to the parameters at its
 * index. Each pair forwards parameter updates through SettingChanged as single-field settings. It
 * also creates and holds a RensaviaOutputPairClockRateManager that listens to the same
 * source-enabled parameter, and disposing the pair disposes that manager before the base class.
 * Clock is held on the device as a bool and converted to a clock selection on each read and back
 * on each write.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.IOCard;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
	internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
    {
        private enum Parameter
        {
            outputID,
            firstLog,
            timerHandle,
        }
        /// <summary>
        /// The pair's three parameters by enum key; the typed properties cast from here, so each
        /// key's element type must match what AllocateMemory gives it, bool for outputID and
        /// firstLog, Rate for timerHandle.
        /// </summary>
        private readonly Dictionary<RensaviaOutputPair.Parameter, DeviceParameter> parameters;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IOCard.RensaviaOutputPair");

        private RensaviaOutputPairClockRateManager clockRateManager;

        private RensaviaOutputPair(
            int             indexOnCard,
            DeviceIO     deviceIO,
            Dictionary<RensaviaOutputPair.Parameter, DeviceParameter>   parameters)
            : base(indexOnCard, deviceIO, parameters.Values.ToArray())
        {
            this.parameters = parameters;
            SubscribeToParameters();
            // Created last, after parameters is assigned, because the manager's constructor reads
            // SrcEnabledParameter, ClockParameter and RateParameter from this pair.
            clockRateManager = new RensaviaOutputPairClockRateManager(this);
        }

		internal DeviceParameter<bool> SrcEnabledParameter
		{
			get { return parameters[RensaviaOutputPair.Parameter.outputID] as DeviceParameter<bool>; }
		}

		internal DeviceParameter<bool> ClockParameter
		{
			get { return parameters[RensaviaOutputPair.Parameter.firstLog] as DeviceParameter<bool>; }
		}

		internal DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter
		{
			get { return parameters[RensaviaOutputPair.Parameter.timerHandle] as DeviceParameter<RensaviaOutputPairSettings.Rate>; }
		}

        public override RensaviaOutputPairSettings Settings
        {
            get 
            {
                if (Disposed)
                    return null;

                // Clock is read as a bool and converted with ToClockSelect; source-enabled and
                // rate are taken as they are.
                var result = new RensaviaOutputPairSettings
                {
                    SrcEnabled      = SrcEnabledParameter.FormattedValue,
                    Clock           = ClockParameter.FormattedValue.ToClockSelect(),
                    RateSelection   = RateParameter.FormattedValue
                };

                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, result);

                return result;
            }
        }

        private void SubscribeToParameters()
        {
            SrcEnabledParameter.ValueUpdated              += OnSrcEnabledUpdated;
            ClockParameter.ValueUpdated             += OnClockUpdated;
            RateParameter.ValueUpdated += OnRateUpdated;
        }

        public override bool ApplySettings(RensaviaOutputPairSettings settings)
        {
            // Start and Stop bracket the call; the Stop in finally is written on every exit,
            // including the early false returns and any exception.
            Trace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);
            try
            {
                if (Disposed)
                    return false;

                if (settings == null)
                    return false;

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
                    SrcEnabledParameter.RequestSet(settings.SrcEnabled);

                // The clock selection is converted to the bool the device parameter holds.
                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
                    ClockParameter.RequestSet(settings.Clock.ToBool());

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
                    RateParameter.RequestSet(settings.RateSelection);

                // True means the pair was live and settings non-null; fields left unset were
                // simply skipped.
                return true;
            }
            finally { Trace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings); }
        }

        public override String ToString()
        {
            return String.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]",
                IndexOnCard,
                SrcEnabledParameter.FormattedValue,
                ClockParameter.FormattedValue,
                RateParameter.FormattedValue);
        }

        private static Dictionary<RensaviaOutputPair.Parameter, WordInMemory> AllocateMemory(
            CardDriver driver)
        {
            return new Dictionary<RensaviaOutputPair.Parameter, WordInMemory>()
            {
                { RensaviaOutputPair.Parameter.outputID, driver.AllocateOptionsAndExtractControl(RensaviaOutputPair.Parameter.outputID.ToString(), DirectoryCollectionDatabaseEditor.idLength, true, false) },
				{ RensaviaOutputPair.Parameter.firstLog, driver.AllocateOptionsAndExtractControl(RensaviaOutputPair.Parameter.firstLog.ToString(), DirectoryCollectionDatabaseEditor.previousSyncObject, false, false) },
				{ RensaviaOutputPair.Parameter.timerHandle, driver.DeployAndExtractControl(RensaviaOutputPair.Parameter.timerHandle.ToString(), DirectoryCollectionDatabaseEditor.nextContainer, default(RensaviaOutputPairSettings.Rate)) },
            };
        }

        internal static RensaviaOutputPair[] Create(CardDriver   driver, DeviceIO[] deviceIOs)
        {
            var memory = AllocateMemory(driver);
            driver.DeployMemoryAndExtractControl(memory.Values);
            // As with the input pair, the Select index is both the pair's index on card and the
            // slot taken from each of the three words.
            return deviceIOs.Select((DeviceIO deviceIO, int index) => new RensaviaOutputPair(index, deviceIO, memory.ToParameterDictionary(index))).ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The null check and reset make a second Dispose(true) skip the manager, and
                    // base.Dispose in finally still runs if the manager's Dispose throws.
                    if (clockRateManager != null)
                    {
                        clockRateManager.Dispose();
                        clockRateManager = null;
                    }
                }
            }
            finally { base.Dispose(disposing); }
        }

        private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaOutputPairSettings { SrcEnabled = e.Value });
        }

        private void OnClockUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            // The bool from the device is converted before reporting, so listeners get a clock
            // selection just as Settings returns one.
            SettingChanged(new RensaviaOutputPairSettings { Clock = e.Value.ToClockSelect() });
        }

        private void OnRateUpdated(object sender, ParameterValueUpdatedEventArgs<RensaviaOutputPairSettings.Rate> e)
        {
            SettingChanged(new RensaviaOutputPairSettings { RateSelection = e.Value });
        }
    }
}
