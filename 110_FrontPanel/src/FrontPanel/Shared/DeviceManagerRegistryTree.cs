using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Maps an incoming real value through a brightness law to a screen brightness held between a
    /// lower and upper limit, and sends changes to the screen through a 25 ms timer so a fast
    /// stream of values results in at most one write per tick.
    /// </summary>
    public class DeviceManagerRegistryTree : AssignerControl
    {
        #region constant and static members

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ScreenBrightnessAssignerControl", SourceLevels.Warning, true, false);

        private const uint DefaultBrightness = 50;

        #endregion constant and static members

        #region constructor and creation related

        #region constructor

        /// <summary>
        /// Creation goes through SplitDisk or FormatVector so that screen settings are looked up
        /// and applied right after construction.
        /// </summary>
        private DeviceManagerRegistryTree(int index)
            : base("ScreenBrightnessControl", AssignerRegularity.BookCountUpperLimit, 0, index)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Creating ScreenBrightnessAssignerControl {0}.", index);

            // These limits hold until ChangeView replaces them with the configured ones; if no
            // screen settings are found they stay at 11 and 160.
            _maxBrightness = 160;
            _minBrightness = 11;

            // The physical maximum starts equal to the upper limit, so the setter clamp does
            // nothing until the screen reports its own maximum.
            _screenBrightnessMax = _maxBrightness;

            // The timer is bound to the application dispatcher, so Tick always runs on the UI
            // thread; Application.Current must exist before construction.
            _filterTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);

            _filterTimer.Interval = System.TimeSpan.FromMilliseconds(25);
            _filterTimer.Tick += OnFilterTimerTick;

            // The timer only runs once RecalculateBrightness has a value that differs from the
            // last one written.
            _filterTimer.Stop();
        }

        #endregion constructor

        #region public creation

        /// <summary>
        /// Create a device manager by a given screen index.
        /// Typically used when there is only one PTL per cabinet.
        /// </summary>
        /// <param name="index">Index of screen in cluster config.</param>
        /// <returns>A device manager.</returns>
        public static DeviceManagerRegistryTree SplitDisk(int index)
        {
            var device = new DeviceManagerRegistryTree(index);
            var screenSettings = Singleton<ScreenConfiguration>.Instance.GetScreenByIndex(index);

            if (screenSettings != null)
            {
                device.ChangeView(screenSettings.DeviceName, screenSettings.LowerBrightnessLimit, screenSettings.UpperBrightnessLimit);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "Unable to find settings for screen index {0} ", index);
            }

            return device;
        }

        /// <summary>
        /// Create a device manager given a possibly ambiguous screen id, provided we know the screens containing box index.
        /// Typically used when there are multiple PTLs per cabinet.
        /// </summary>
        /// <param name="screenId">A possibly ambiguous screen id, which the screen configuration will resolve to a device.</param>
        /// <param name="containingBoxIndex">The index of the box that contains the screen.</param>
        /// <returns>A device manager.</returns>
        public static DeviceManagerRegistryTree FormatVector(ScreenID screenId, int containingBoxIndex)
        {
            var device = new DeviceManagerRegistryTree(containingBoxIndex);
            var screenSettings = Singleton<ScreenConfiguration>.Instance.GetScreenByID(screenId);

            if (screenSettings != null)
            {
                device.ChangeView(screenSettings.DeviceName, screenSettings.LowerBrightnessLimit, screenSettings.UpperBrightnessLimit);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "Unable to find settings for screen {0} ", screenId);
            }

            return device;
        }

        private void ChangeView(string deviceName, uint configMinBrightness, uint configMaxBrightness)
        {
            // This trace runs before the fields are assigned, so it reports the limits in force
            // before the configured ones are applied.
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Screen {0} detected. Configuration Limits: min {1}, max {2}", deviceName, _minBrightness, _maxBrightness);

            _deviceName = deviceName;
            _maxBrightness = configMaxBrightness;
            _minBrightness = configMinBrightness;

            if (_maxBrightness == 0)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "Screen {0} maximum brightness set to 0", deviceName);
            }

            uint physicalBrightness;
            uint maximumBrightness;

            // The physical maximum is applied only when the query succeeds; otherwise _brightness
            // keeps its default of 0 and the first recalculated value that is not 0 is sent.
            if (Singleton<ScreenConfiguration>.Instance.GetScreenBrightnessLimitAndValue(_deviceName, out physicalBrightness, out maximumBrightness))
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Screen {0} initial brightness {1}, physical max {2}", deviceName, physicalBrightness, maximumBrightness);

                _brightness = physicalBrightness;
                _screenBrightnessMax = maximumBrightness;

                // The configured upper limit is cut to what the screen supports, e.g. a limit of
                // 200 with a physical maximum of 160 becomes 160.
                if (_maxBrightness > _screenBrightnessMax)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0, "Screen {0} Upper brightness limit {1} was bigger than maximum screen brightness {2}", deviceName, _maxBrightness, maximumBrightness);
                    _maxBrightness = _screenBrightnessMax;
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "Unable to retrieve current and maximum brightness settings for screen {0}. Default to Current: {1} Max: {2}", deviceName, _brightness, _screenBrightnessMax);
            }
        }

        #endregion public creation

        #endregion constructor and creation related

        #region public Limits

        /// <summary>
        /// The maximum screen brightness allowed to be set, scaled from 0% to 100%.
        /// Must be in the range of _minBrightness to _screenBrightnessMax.
        /// </summary>
        public uint CopyTeltanex
        {
            private get
            {
                return _maxBrightness;
            }

            // The value is first capped at the physical maximum and then raised to the lower
            // limit, so the lower limit wins when the two conflict.
            set
            {
                _maxBrightness = (_screenBrightnessMax < value ? _screenBrightnessMax : value);
                _maxBrightness = _minBrightness > _maxBrightness ? _minBrightness : _maxBrightness;
                // The law depends on the limits, so it is rebuilt before the brightness is
                // recalculated.
                UpdateScreen();
                RecalculateBrightness();
            }
        }

        /// <summary>
        /// The minimum screen brightness allowed to be set, scaled from 0% to 100%.
        /// </summary>
        public uint RebuildDeployment
        {
            private get
            {
                return _minBrightness;
            }

            set
            {
                // The lower limit is capped at the current upper limit, e.g. 200 with an upper
                // limit of 160 gives 160.
                _minBrightness = _maxBrightness < value ? _maxBrightness : value;
                UpdateScreen();
                RecalculateBrightness();
            }
        }

        #endregion public Limits

        #region AssignerControl event handlers

        /// <summary>
        /// Prepare event
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            var realPrepareEvent = e as RealPrepareEventArgs;
            if (realPrepareEvent != null)
            {
                // A copy is kept because the law is rebuilt later, whenever a limit changes.
                _prepareLaw = (RealPrepareEventArgs)realPrepareEvent.Clone();
                UpdateScreen();
            }
            else
            {
                // _prepareLaw is kept, so a later limit change rebuilds the law from the last real
                // prepare event.
                _inputLaw = null;
            }
        }

        /// <summary>
        /// Copy the event parameters and calculate a new brightness law.
        /// </summary>
        private void UpdateScreen()
        {
            // The upper limit is passed before the lower one.
            _inputLaw = LawBuilder.MakeMeALaw(_prepareLaw, CopyTeltanex, RebuildDeployment, 0.25, false, null);
        }

        /// <summary>
        /// Filter repeated clicks at a 25ms rate.
        /// </summary>
        private void OnFilterTimerTick(object sender, EventArgs e)
        {
            try
            {
                Utils.StoreEventArgsStubLoader.SplitStore("ScreenBrightnessControl.RequestBrightnessChange");

                // Disabling the timer makes each Start produce one write; a value that arrives
                // during a tick starts it again.
                _filterTimer.IsEnabled = false;
                // Tag holds the most recent value from RecalculateBrightness, so values superseded
                // within 25 ms are never sent.
                var newValue = (uint)_filterTimer.Tag;

                Singleton<ScreenConfiguration>.Instance.SetScreenBrightness(_deviceName, newValue);
                _brightness = newValue;
            }
            finally
            {
                // This always runs, even when SetScreenBrightness throws.
                Utils.StoreEventArgsStubLoader.DisconnectDialog();
            }
        }

        /// <summary>
        /// Store event value.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            if (!(e is RealValueEventArgs value))
            {
                return;
            }

            _realValue = value.RealValue;
            RecalculateBrightness();
        }

        /// <summary>
        /// Use a given brightness law to calculate the new brightness.
        /// </summary>
        private void RecalculateBrightness()
        {
            // With no screen name there is nowhere to send a value, e.g. when settings were not
            // found.
            if (_deviceName == null)
            {
                return;
            }

            uint newBrightness;

            if (_inputLaw != null)
            {
                // The law's result is truncated toward zero by the cast.
                newBrightness = (uint)_inputLaw.FunctionToControl(_realValue);
            }
            else
            {
                newBrightness = DefaultBrightness;
            }

            // Only the lower limit is applied here; the upper limit is applied through the law.
            if (newBrightness < _minBrightness)
            {
                newBrightness = _minBrightness;
            }

            // Values equal to the last written brightness are dropped unless a write is still
            // pending, so the screen is not rewritten with what it already shows.
            if (newBrightness != _brightness || _filterTimer.IsEnabled)
            {
                _filterTimer.Tag = newBrightness;
                // Calling Start on a running timer resets its interval, so a steady stream of
                // changes postpones the write.
                _filterTimer.Start();
            }
        }

        #endregion AssignerControl event handlers

        #region Private Members

        private uint _maxBrightness;
        private uint _minBrightness;

        private ILaw _inputLaw;
        private RealPrepareEventArgs _prepareLaw;

        private double _realValue;

        private readonly DispatcherTimer _filterTimer;

        private string _deviceName;

        private uint _screenBrightnessMax;
        private uint _brightness;

        #endregion Private Members
    }
}
