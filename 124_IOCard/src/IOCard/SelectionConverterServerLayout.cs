/*
 * Couples a clock selection and a rate parameter to an audio-enable flag taken from the same
 * layout. Turning audio off saves both current values, forces them to the enum defaults and
 * disables both parameters; turning it back on re-enables them and requests the saved values. The
 * clock selection parameter holds a bool, so its value passes through ConditionManagerServerLayout
 * conversions in both directions.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using System;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    internal class SelectionConverterServerLayout : IDisposable
    {
        #region Constants

        /// <summary>
        /// The default, zero-valued member of each enum serves as the disabled setting.
        /// </summary>
        public const RensaviaOutputPairSettings.ClockSelection
            DisabledClockSelection =
                default(RensaviaOutputPairSettings.ClockSelection);

        public const RensaviaOutputPairSettings.Rate DisabledRate = default(RensaviaOutputPairSettings.Rate);

        #endregion

        #region Fields

        /// <summary>
        /// These hold the defaults until audio is first turned off, so an enable before any disable
        /// requests the disabled values.
        /// </summary>
        private RensaviaOutputPairSettings.ClockSelection savedClockSelection;
        private RensaviaOutputPairSettings.Rate savedRate;

        private XmlFileTypeServerLayout<bool> clockSelectionParameter;

        private XmlFileTypeServerLayout<RensaviaOutputPairSettings.Rate> rateParameter;

        private XmlFileTypeServerLayout<bool> enableAudioParameter;

        #endregion

        #region Constructors

        public SelectionConverterServerLayout(StubLayoutServerLayout layout)
        {
            XmlFileTypeServerLayout<bool> enableAudioParam =
                layout.ProcessTeltanex;
            ClockSelectionParameter = layout.ClosePackage;
            RateParameter = layout.FormatDockingPane;
            // Only the audio-enable parameter is subscribed to, and it is kept so Dispose can
            // unsubscribe.
            enableAudioParam.ValueUpdated += OnAudioEnabledUpdated;
            enableAudioParameter = enableAudioParam;
        }

        #endregion

        #region Properties

        private XmlFileTypeServerLayout<bool> ClockSelectionParameter
        {
            get { return clockSelectionParameter; }
            set { clockSelectionParameter = value; }
        }

        private XmlFileTypeServerLayout<RensaviaOutputPairSettings.Rate> RateParameter
        {
            get { return rateParameter; }
            set { rateParameter = value; }
        }

        #endregion

        #region Methods

        private void OnAudioEnabledUpdated(object sender,
                                  ParameterValueEventArgs<bool> e)
        {
            // Each update applies the new flag immediately, even if it equals the previous one;
            // nothing compares against the last state.
            ApplyAudioEnabled(e.Value);
        }

        private void ApplyAudioEnabled(bool enabled)
        {
            XmlFileTypeServerLayout<bool> b = ClockSelectionParameter;
            XmlFileTypeServerLayout<RensaviaOutputPairSettings.Rate> c = RateParameter;
            if ((b == null) || (c == null)) {
                return;
            }
            // Parameters are enabled before the saved values are requested.
            if (enabled) {
                b.IsEnabled = true;
                b.RequestSet(ConditionManagerServerLayout.LoadPage(savedClockSelection));
                c.IsEnabled = true;
                c.RequestSet(savedRate);
            }
            else
            {
                // Current values are saved before being overwritten, and each default is requested
                // while the parameter is still enabled, then the parameter is disabled.
                savedClockSelection = ConditionManagerServerLayout.EnablePane(b.FormattedValue);
                b.RequestSet(ConditionManagerServerLayout.LoadPage(DisabledClockSelection));
                b.IsEnabled = false;
                savedRate = c.FormattedValue;
                c.RequestSet(DisabledRate);
                c.IsEnabled = false;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The finalizer path does nothing, since only the disposing branch clears anything.
        /// </summary>
        ~SelectionConverterServerLayout() { Dispose(false); }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the references and detaches the audio-enable handler; ApplyAudioEnabled
        /// returns early afterwards.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClockSelectionParameter = null;
                RateParameter = null;
                if (enableAudioParameter != null)
                {
                    enableAudioParameter.ValueUpdated -= OnAudioEnabledUpdated;
                    enableAudioParameter = null;
                }
            }
        }

        #endregion
    }
// ReSharper restore InconsistentNaming
}
