/*
 * Keeps meter settings shared through a singleton, each backed by a FunctionViewerControl. The
 * register methods wrap each control in a small setting object. That object reads the control's
 * current value, falls back to a default when the control holds no real value, and subscribes to
 * ValueChanged so later changes are copied in. Properties then return these cached values, and
 * attack and release rates are also turned into deltas by RateToDelta. Peak hold and overload
 * durations exist both globally and per domain and meter type; the per-type ones sit in
 * dictionaries keyed by Hash. The meter scale is read from its control on demand, and its changes
 * are forwarded through SignalMeterScaleChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    /******************************************************************************
    *
    *  MeterSettings
    *
    *  For storing global settings that are shared between active instance of the
    *  meter slots - e.g. attack and release rates, peak hold and overload durations
    *  and meter scale.
    *  
    *  Each of these values has a FunctionViewerControl that can be used to set it's
    *  value: use the RegisterXXX methods to provide these to us; after registering them
    *  you can treat this class as having plain int or double properties.
    *
    *****************************************************************************/

    public class MeterSettings : Singleton<MeterSettings>
    {
        private static readonly SeverityTraceSource _Severity = new SeverityTraceSource("MeterSettings", SourceLevels.Error);

        /// <summary>
        /// Static, so one update interval (40 ms by default) is shared and can be set without the
        /// singleton instance.
        /// </summary>
        private static double _meterUpdateMs = 40;
        private const int PEAK_HOLD_DEFAULT = 1;
        private const int OVERLOAD_DEFAULT = 5;
        private const int RELEASE_DEFAULT = 500;
        private const int ATTACK_DEFAULT = 10;
        /// <summary>
        /// Keyed by Hash of domain and meter type. Each key holds at most one setting, and the
        /// first one registered is kept.
        /// </summary>
        private readonly Dictionary<int, RealValueSetting> _PeakHoldInfoLookup = new Dictionary<int, RealValueSetting>();
        private readonly Dictionary<int, RealValueSetting> _OverloadInfoLookup = new Dictionary<int, RealValueSetting>();

        private BallisticsSetting _attackSetting;
        private BallisticsSetting _releaseSetting;
        private RealValueSetting _peakHoldSetting;
        private RealValueSetting _overloadSetting;
        private FunctionViewerControl _meterScaleControl;

        // For events

        public event EventHandler SignalMeterScaleChanged;

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between the
        /// check and the call cannot leave a null to invoke.
        /// </summary>
        private void OnMeterScaleControlValueChanged(object sender, EventArgs e)
        {
            EventHandler evt = SignalMeterScaleChanged;

            if (evt != null)
            {
                evt(sender, e);
            }
        }

        // Register the controls that will hold the global settings. We use these to set up
        // events that will update our properties.

        public void RegisterGlobalAttackAndReleaseRateControls(FunctionViewerControl attackControl,  FunctionViewerControl releaseControl)
        {
            // Must run before AttackRate, AttackDelta, ReleaseRate or ReleaseDelta are read,
            // because those properties dereference these fields without a null check.
            _attackSetting = new BallisticsSetting(attackControl, true, ATTACK_DEFAULT);
            _releaseSetting = new BallisticsSetting(releaseControl, false, RELEASE_DEFAULT);
        }

        public void RegisterSignalMeterScaleControl(FunctionViewerControl meterScaleControl)
        {
           _meterScaleControl = meterScaleControl;
            meterScaleControl.ValueChanged += OnMeterScaleControlValueChanged;
            // Raising the event once at registration lets subscribers pick up the scale the
            // control already holds, not only later changes; the sender here is this singleton,
            // not the control.
            OnMeterScaleControlValueChanged(this, EventArgs.Empty);
        }

        public void RegisterGlobalPeakHoldAndOverloadDurationControls(FunctionViewerControl peakHoldControl, FunctionViewerControl overloadControl)
        {
            // Calling this again replaces both settings, while the earlier setting objects remain
            // subscribed to their controls.
            _peakHoldSetting = new RealValueSetting(peakHoldControl, PEAK_HOLD_DEFAULT);
            _overloadSetting = new RealValueSetting(overloadControl, OVERLOAD_DEFAULT);
        }

        public void RegisterPeakHoldAndOverloadDurationControls(FunctionViewerControl peakHoldControl, FunctionViewerControl overloadControl, MeterDomain domain, short meterType)
        {
            // We permit to have one control per domain and meter type

            int key = Hash(domain, meterType);

            // Peak hold duration

            if (peakHoldControl != null)
            {
                // A null control is skipped, so peak hold and overload can be registered
                // separately for a key. A second registration for the same key fails the assertion
                // and leaves the first setting in place.
                if (!_PeakHoldInfoLookup.ContainsKey(key))
                {
                    _PeakHoldInfoLookup[key] = new RealValueSetting(peakHoldControl, PEAK_HOLD_DEFAULT);
                }
                else
                {
                    PriroraAssert.Fail(string.Format("Cannot register a FunctionViewerControl twice for peak hold key {0} {1}", domain, meterType));
                }
            }

            // Overload duration

            if (overloadControl != null)
            {
                if (!_OverloadInfoLookup.ContainsKey(key))
                {
                    _OverloadInfoLookup[key] = new RealValueSetting(overloadControl, OVERLOAD_DEFAULT);
                }
                else
                {
                    PriroraAssert.Fail(string.Format("Cannot register a FunctionViewerControl twice for overload key {0} {1}", domain, meterType));
                }
            }
        }
      
        public double GetPeakHoldDurationForDomainAndType(MeterDomain meterDomain, short meterType)
        {
            RealValueSetting value;

            // An unregistered domain and type logs an error and returns the default of 1 instead
            // of throwing; the overload lookup below does the same with its default of 5.
            if (_PeakHoldInfoLookup.TryGetValue(Hash(meterDomain, meterType), out value))
                return value.Value;

            _Severity.TraceEvent(TraceEventType.Error, string.Format("GetPeakHoldDuration: there should be a registered peak hold " + 
                "duration setting for {0} {1}", meterDomain, meterType));

            return PEAK_HOLD_DEFAULT;
        }

        public double GetOverloadDurationForDomainAndType(MeterDomain meterDomain, short meterType)
        {
            RealValueSetting value;

            if (_OverloadInfoLookup.TryGetValue(Hash(meterDomain, meterType), out value))
                return value.Value;

            _Severity.TraceEvent(TraceEventType.Error, string.Format("GetOverloadDuration: there should be a registered overload " + 
                "duration setting for {0} {1}", meterDomain, meterType));

            return OVERLOAD_DEFAULT;
        }

        public static double MeterUpdateMs
        {
            get { return _meterUpdateMs;  }
            set { _meterUpdateMs = value;  }
        }

        public double PeakHoldDuration
        {
            get
            {
                // With no global control registered, this returns the default and writes only a
                // verbose trace, unlike the per-domain lookups, which log errors.
                if (_peakHoldSetting != null)
                    return _peakHoldSetting.Value;

                _Severity.TraceEvent(TraceEventType.Verbose, "No global peak hold duration registered");
                return PEAK_HOLD_DEFAULT;
            }
        }

        public double OverloadHoldDuration
        {
            get
            {
                if (_overloadSetting != null)
                    return _overloadSetting.Value;

                _Severity.TraceEvent(TraceEventType.Verbose, "No global overload duration registered");
                return OVERLOAD_DEFAULT;
            }
        }

        public int AttackRate
        {
            get { return _attackSetting.Value; }
        }

        public double AttackDelta
        {
            get { return _attackSetting.BallisticsDelta; }
        }

        public int ReleaseRate
        {
            get { return _releaseSetting.Value; }
        }

        public double ReleaseDelta
        {
            get { return _releaseSetting.BallisticsDelta; }
        }

        public MeterScale SignalMeterScale
        {
            get
            {
                // Falls back to Unknown when no control is registered or its value is not a
                // MeterScale enum value.
                return _meterScaleControl?.Value is EnumValueEventArgs<MeterScale> argsScale ? argsScale.EnumValue : MeterScale.Unknown;
            }
        }

        private static int Hash(MeterDomain meterDomain, short meterType)
        {
            // Puts the domain's 16-bit value in the low half and the meter type in the high half.
            // For example, domain 3 with type 2 gives 3 | (2 << 16) = 131075. Distinct pairs give
            // distinct keys as long as the domains differ in their low 16 bits.
            return (ushort) meterDomain | (meterType << 16);
        }

        public static double RateToDelta(double rate, bool attack)
        {
            // A rate of zero or below is treated as 1, which avoids division by zero. The delta is
            // 20000 divided by the rate, kept positive for attack and negated for release: attack
            // 10 gives 2000, and release 500 gives -40.
            double deltaVoltage = rate > 0 ? rate : 1;
            double result = 20000 / deltaVoltage;
            double finalResult;

            if (attack)
            {
                finalResult = result;
            }
            else
            {
                finalResult = -result;
            }

            return finalResult;
        }

      
        /// <summary>
        /// Caches a control's real value and keeps it current through ValueChanged. A change to a
        /// non-real value is ignored, so the last real value remains.
        /// </summary>
        private class RealValueSetting
        {
            protected readonly FunctionViewerControl _control;
            private double _value;

            public RealValueSetting(FunctionViewerControl control, double defaultValue)
            {
                _control = control;

                Value = _control.Value is RealValueEventArgs
                            ? (_control.Value as RealValueEventArgs).RealValue
                            : defaultValue;

                _control.ValueChanged += _OnValueChanged;
            }

            protected virtual void _OnValueChanged(object sender, EventArgs e)
            {
                RealValueEventArgs args = _control.Value as RealValueEventArgs;

                if (args != null)
                {
                    Value = args.RealValue;
                }
            }

            public double Value
            {
                get { return _value;  }
                protected set { _value = value;  }
            }
        }

        /// <summary>
        /// Works like RealValueSetting but stores the value as an int through RealValueAsInt;
        /// BallisticsSetting derives from it.
        /// </summary>
        private class IntValueSetting
        {
            protected readonly FunctionViewerControl _control;
            private int _value;

            public IntValueSetting(FunctionViewerControl control, int defaultValue)
            {
                _control = control;

                Value = _control.Value is RealValueEventArgs
                            ? (_control.Value as RealValueEventArgs).RealValueAsInt
                            : defaultValue;

                _control.ValueChanged += _OnValueChanged;
            }

            protected virtual void _OnValueChanged(object sender, EventArgs e)
            {
                RealValueEventArgs args = _control.Value as RealValueEventArgs;

                if (args != null)
                {
                    Value = args.RealValueAsInt;
                }
            }

            public int Value
            {
                get { return _value; }
                protected set { _value = value; }
            }    
        }

        /// <summary>
        /// Adds a RateToDelta delta to the int rate. The delta is computed at construction and
        /// again on each real-valued change, so it always matches the current rate.
        /// </summary>
        private class BallisticsSetting : IntValueSetting
        {
            private readonly bool _attack;
            private double _delta;

            public BallisticsSetting(FunctionViewerControl control, bool attack, int defaultValue) : base(control, defaultValue)
            {
                _attack = attack;
                BallisticsDelta = RateToDelta(Value, _attack);
            }

            public double BallisticsDelta
            {
                get { return _delta; }
                private set { _delta = value; }
            }

            /// <summary>
            /// Replaces the base handler instead of calling it, so the rate and its delta are
            /// updated together in one place.
            /// </summary>
            protected override void _OnValueChanged(object sender, EventArgs e)
            {
                RealValueEventArgs args = _control.Value as RealValueEventArgs;

                if (args != null)
                {
                    Value = args.RealValueAsInt;
                    BallisticsDelta = RateToDelta(Value, _attack);
                }
            }
        }
    }
}
