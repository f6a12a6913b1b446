#region

using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.IODevice;
using PRIRORA.RalneRen.Platform.SettingsViewer;

#endregion // Using Directives

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Provides the operating level from the system settings viewer and notifies consumers when it changes.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly",
        Justification = "Trivial instance does not need its resources managed")]
    public class OperatingLevelProvider : IProvidesOperatingLevel
    {
        #region Member data

        /// <summary>
        /// Event to notify consumers that the operating level has changed.
        /// </summary>
        private EventHandler valueChanged;

        #endregion // Member data

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="OperatingLevelProvider"/> class. 
        /// </summary>
        internal OperatingLevelProvider()
        {
            // The subscription is never removed, so the shared setting keeps this provider alive
            // for as long as the setting exists.
            OperatingLevelSetting.ValueChanged += OnOperatingLevelChanged;
        }

        #endregion // Construction

        #region Private properties

        /// <summary>
        /// Gets the settings slider from the settings viewer.
        /// </summary>
        private static RealSettingViewer OperatingLevelSetting
        {
            get {
                // Read on every access rather than cached, so the value always reflects the
                // current settings viewer.
                return SystemSettingsViewer.TheSettingsViewer.OperatingLevel;
            }
        }

        #endregion // Private properties

        #region IProvidesOperatingLevel members

        /// <summary>
        /// Gets the operating level.
        /// </summary>
        double IProvidesOperatingLevel.Value
        {
            get {
                // Reads the live setting each time; consumers receive no value with ValueChanged
                // and must query this property.
                return OperatingLevelSetting.GetRealValue();
            }
        }

        /// <summary>
        /// Event to notify consumers that the operating level has changed.
        /// </summary>
        public event EventHandler ValueChanged {
            add {
                valueChanged += value;
            }

            remove {
                valueChanged -= value;
            }
        }

        /// <summary>
        /// Notify consumers that the operating level has changed.
        /// </summary>
        private void RaiseValueChanged()
        {
            // Copying the delegate guards against a handler being removed between the check and
            // the call.
            EventHandler handler = valueChanged;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion // IProvidesOperatingLevel members

        #region Event handlers

        /// <summary>
        /// Notify consumers that the operating level has changed.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="xValue">Unused.</param>
        private void OnOperatingLevelChanged(object sender, EventArgs xValue)
        {
            RaiseValueChanged();
        }

        #endregion // Event handlers
    }
}
