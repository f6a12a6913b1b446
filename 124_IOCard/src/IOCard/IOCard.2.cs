/*
 * Links related device parameters and maps memory words to the parameters they hold.
 * RensaviaClockParameterGuard watches an enable parameter taken from an ImageStream. When that
 * parameter turns false, the guard saves the current clock selection and rate, forces both to
 * defaults and locks them. When it turns true again, the guard unlocks them and restores the saved
 * values. WordInMemoryExtensions picks the parameter at a fixed position from each word, and the
 * enums name word indices and those positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard {
    internal class RensaviaClockParameterGuard : IDisposable {
        public const PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection DefaultClockSelection = (global::PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection)0;
        public const PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate DefaultRate = (global::PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate)0;
        /// <summary>
        /// Before the first disable these fields hold the zero enum values, which equal the
        /// defaults, so an enable that comes first requests the defaults.
        /// </summary>
        private PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection savedClockSelection;
        private PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate savedRate;

        /// <summary>
        /// Clock selection is held as a bool parameter and converted to and from the enum through
        /// ClockSelectionExtensions.
        /// </summary>
        private PRIRORA.IODevice.Parameter.DeviceParameter<bool> clockSelectionParameter;
        private PRIRORA.IODevice.Parameter.DeviceParameter<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> rateParameter;
        private PRIRORA.IODevice.Parameter.DeviceParameter<bool> enableParameter;

        private PRIRORA.IODevice.Parameter.DeviceParameter<bool> ClockSelectionParameter {get{ return clockSelectionParameter; } set{ clockSelectionParameter=value;} }
        private PRIRORA.IODevice.Parameter.DeviceParameter<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> RateParameter {get{ return rateParameter; } set{ rateParameter=value;} }

        /// <summary>
        /// All three parameters are assigned before the handler is attached, so an event raised
        /// right after subscribing finds them set.
        /// </summary>
        public RensaviaClockParameterGuard(global::IOCard.ImageStream source) {
            enableParameter=source.ChangeFunctionAndClearCommand;
            ClockSelectionParameter = source.BatchBuildBookmarkAndClearCommand;
            RateParameter = source.ReplaceToolboxAndClearCommand;
            // The handler is removed in Dispose; the null check in ApplyEnabled also stops
            // the effect of a late event.
            enableParameter.ValueUpdated += OnEnableUpdated;
        }
        /// <summary>
        /// The finalizer path does no cleanup, since Dispose(bool) acts only when disposing is
        /// true.
        /// </summary>
        ~RensaviaClockParameterGuard() {
            Dispose(false);
        }

        private void OnEnableUpdated(object sender, global::PRIRORA.SolraLor.ParameterValueEventArgs<bool> e) {
            ApplyEnabled(e.Value);
        }

        /// <summary>
        /// Both parameters are copied to locals and checked, so after Dispose has cleared them a
        /// call returns without doing anything.
        /// </summary>
        private void ApplyEnabled(bool enabled) {
            PRIRORA.IODevice.Parameter.DeviceParameter<bool> clockSelection=ClockSelectionParameter; 
            DeviceParameter<global::PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> rate=RateParameter;
            if(clockSelection==null||rate==null){
                return;
            }
            // Re-enabling restores whatever the last disable captured.
            if (enabled) {
                clockSelection.IsEnabled=true;
                clockSelection.RequestSet(global::PRIRORA.IOCard.ClockSelectionExtensions.ToBool(savedClockSelection));
                rate.IsEnabled=true;
                rate.RequestSet(savedRate);
            }
            else {
                // The current value is read before the default is requested, so the saved value is
                // the one in use and not the default.
                savedClockSelection=global::PRIRORA.IOCard.ClockSelectionExtensions.ToClockSelect(clockSelection.FormattedValue);
                clockSelection.RequestSet(global::PRIRORA.IOCard.ClockSelectionExtensions.ToBool(DefaultClockSelection));
                clockSelection.IsEnabled = false;
                savedRate=rate.FormattedValue;
                rate.RequestSet(DefaultRate);
                rate.IsEnabled = false;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaching the handler and clearing the fields makes a second Dispose call do nothing.
        /// </summary>
        private void Dispose(bool disposing) {
            if (disposing) {
                if (enableParameter != null) {
                    enableParameter.ValueUpdated -= OnEnableUpdated;
                    enableParameter = null;
                }
                ClockSelectionParameter = null;
                RateParameter = null;
            }
        }
    }

    internal static class WordInMemoryExtensions{
        /// <summary>
        /// Maps each key to DeviceParameters[parameterIndex] of its word. For example, passing
        /// (int)MicPreWordParameter.Pad, which is 5, returns the sixth parameter of each word. As
        /// with ToDictionary, a duplicate key throws, and an index outside a word's list fails when
        /// that word is read.
        /// </summary>
        public static Dictionary<T0, DeviceParameter> ToParameterDictionary<T0>(this IEnumerable<KeyValuePair<T0, global::PRIRORA.IODevice.Memory.WordInMemory>> words, int parameterIndex) {
            ParameterSelector<T0> selector=new ParameterSelector<T0>();
            selector.index=parameterIndex;
            return words.ToDictionary(GetKey, selector.Select);
        }
        private static T0 GetKey<T0>(KeyValuePair<T0, global::PRIRORA.IODevice.Memory.WordInMemory> pair) {
            return pair.Key;
        }
        /// <summary>
        /// Holds the index so that Select can be passed to ToDictionary as a method group.
        /// </summary>
        private sealed class ParameterSelector<T0> {
            public int index;
            public PRIRORA.IODevice.Parameter.DeviceParameter Select(System.Collections.Generic.KeyValuePair<T0, PRIRORA.IODevice.Memory.WordInMemory> pair) {
                return pair.Value.DeviceParameters[this.index];
            }
        }
    }
    /// <summary>
    /// The values are not contiguous, so they cannot be walked as a range.
    /// </summary>
    internal enum MemoryWordIndex {
        Word00 = 0,
        Word02 = 2,
        Word12 = 18,
        Word22 = 34,
        Word23 = 35,
        Word24 = 36,
        Word25 = 37,
        Word26 = 38,
        Word31 = 49,
        Word32 = 50,
        Word33 = 51,
        Word34 = 52,
        Word35 = 53,
        Word36 = 54
    }
    /// <summary>
    /// Positions within a word's DeviceParameters, meant for use as parameterIndex.
    /// </summary>
    internal enum GainWordParameter {
        Gain = 0,
        AchievedGain = Gain+1
    }
    /// <summary>
    /// Each member is one more than the one before it, giving positions 0 to 9. For example, HpfIn
    /// is 6.
    /// </summary>
    internal enum MicPreWordParameter {
        Gain = 0,
        AchievedGain = Gain+1,
        HighSensitivity = AchievedGain+1,
        PhantomPower = HighSensitivity+1,
        Attention = PhantomPower+1,
        Pad = Attention+1,
        HpfIn = Pad+1,
        Limiter = HpfIn+1,
        GainOffset = Limiter+1,
        AchievedGainOffset = GainOffset+1
    }
}
