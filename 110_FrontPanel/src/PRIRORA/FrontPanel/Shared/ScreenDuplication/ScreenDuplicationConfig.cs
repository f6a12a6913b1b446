/*
 * Decides whether connected screens are cloned or extended. It listens to the current physical
 * model setting and to screen add, delete and update events, and each of these reruns
 * SetupScreens. SetupScreens raises DuplicationRequiredChanged and then clones only when the model
 * is SystemU5000S and more than one screen exists; otherwise it extends. The most recently
 * constructed instance is exposed through TheConfig.
 */
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using System;
using System.Diagnostics;
using PRIRORA.ScreenConfigurationLib.Modals;


namespace PRIRORA.FrontPanel.Shared.ScreenDuplication
{
    public class ScreenDuplicationConfig
    {
        /// <summary>
        /// Set by the constructor, so TheConfig returns null until an instance exists and returns
        /// the latest one after that.
        /// </summary>
        private static ScreenDuplicationConfig _instance;
        private readonly EnumSettingViewer<PhysicalModel> _editingProperty;

        public ScreenDuplicationConfig()
        {
            _editingProperty = PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer;
            _editingProperty.ValueChanged += Viewer_ValueChanged;
            
            ScreenConfiguration.Instance.OnScreenChanged += HandleScreenChange;

            _instance = this;
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ScreenDuplicationConfig", SourceLevels.Information);

        public event EventHandler DuplicationRequiredChanged;

        private void OnDuplicationRequiredChanged()
        {
            DuplicationRequiredChanged?.Invoke(this, EventArgs.Empty);
        }

        public static ScreenDuplicationConfig TheConfig
        {
            get { return _instance; }
        }

        /// <summary>
        /// Returns true if screen duplication is required, false otherwise.
        /// </summary>
        public bool IsDuplicationRequired()
        {
            return _editingProperty.GetValue() == PhysicalModel.SystemU5000S;
        }

        /// <summary>
        /// Sets up the screens accordingly based on whether duplication is required and whether there are multiple screens.
        /// </summary>
        private void SetupScreens()
        {
            int screenCount = ScreenConfiguration.Instance.GetScreenCount();
            // With zero screens nothing changes and DuplicationRequiredChanged is not raised.
            if (screenCount == 0)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Screen Duplication has no screens to duplicate");
                return;
            }

            // Subscribers are notified before the clone or extend call, so they see the new
            // setting while the screens are still in the old layout.
            OnDuplicationRequiredChanged();

            bool duplicationRequired = IsDuplicationRequired();
            bool hasMultipleScreens = screenCount > 1;

            TraceSource.TraceEvent(TraceEventType.Information, 0, $"Screen Duplication set to {duplicationRequired}, have multiple screens {hasMultipleScreens}");

            // For example, SystemU5000S with two screens clones, while the same model with one
            // screen, or any other model with two screens, extends.
            if (duplicationRequired && hasMultipleScreens)
            {
                ScreenUtils.CloneScreens();
            }
            else
            {
                ScreenUtils.ExtendScreens();
            }
        }

        private void Viewer_ValueChanged(object sender, EventArgs e)
        {
            SetupScreens();
        }

        private void HandleScreenChange(ScreenSettings arg1, ScreenOperation arg2)
        {
            // Other screen operations are ignored.
            switch (arg2)
            {
                case ScreenOperation.Add:
                case ScreenOperation.Delete:
                case ScreenOperation.Update:
                    SetupScreens();
                    break;
            }
        }
    }
}
