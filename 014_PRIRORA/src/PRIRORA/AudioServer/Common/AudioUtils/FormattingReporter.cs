using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.AudioUtils {
    /// <summary>
    /// Reports Format and FormatComponent changes (when nested classes are PathBuilder derived instances).
    /// Meter sources, channel sources and monitor sources, primarily
    /// Source code model notes:
    /// This class should be used, with no behaviour changes, in the same way as PathBuilder derived subclasses
    /// are used. They are used via multiple inheritance (using a nested class).
    /// </summary>
    public abstract class FormattingReporter {
        /// <summary>
        /// Event fired when format or format component has changed
        /// </summary>
        public event EventHandler FormattingChanged;

        /// <summary>
        /// Format accessor for that nested class
        /// </summary>
        public IFormatAware FormatAware { get; private set; }

        /// <summary>
        /// Format component accessor for that nested class
        /// </summary>
        public IFormatComponentAware FormatComponentAware { get; private set; }

        /// <summary>
        /// Accessor to the format component we are aware of
        /// </summary>
        public FormatComponent FormatComponent
        {
            get
            {
                // Null when no component-aware object has been registered.
                return FormatComponentAware != null ? FormatComponentAware.GetFormatComponent() : null;
            }
        }

        /// <summary>
        /// Accessor to the format we are aware of (or which the format component's parent format)
        /// </summary>
        public Format Format
        {
            get
            {
                // A direct format-aware object wins; otherwise the component's parent format is
                // used, and null if neither exists.
                return FormatAware?.GetFormat() ?? FormatComponentAware?.GetFormatComponent()?.ParentFormat;
            }
        }

        /// <summary>
        /// Accessor to see if we have a format aware non-nested object
        /// </summary>
        public bool IsFormatAware {
            get { return FormatAware != null; }
        }

        /// <summary>
        /// Accessor to see if we have a format component aware non-nested object
        /// </summary>
        public bool IsFormatComponentAware {
            get { return FormatComponentAware != null;  }
        }

        /// <summary>
        /// Sets bound objects to report on (done by derived nested classes are any time)
        /// </summary>
        /// <param name="formatAware"></param>
        /// <param name="formatComponentAware"></param>
        protected void SetObjectsToReport(IFormatAware formatAware = null, IFormatComponentAware formatComponentAware = null)
        {
            // Each aware object may be registered only once. A second registration asserts and
            // leaves the first one and its event subscription in place.
            if (formatAware != null) {
                if (FormatAware == null) {
                    FormatAware = formatAware;
                    FormatAware.FormatChangedEvent += OnFormatChanged;
                } else {
                    PriroraAssert.Fail(string.Format("FormattingReporter.SetObjectsToReport: attempt to register formatAware {0} when one is already registered ({1}).", formatAware, FormatAware));
                }
            }

            if (formatComponentAware != null) {
                if (FormatComponentAware == null) {
                    FormatComponentAware = formatComponentAware;
                    FormatComponentAware.FormatComponentChangedEvent += OnFormatComponentChanged;
                } else {
                    PriroraAssert.Fail(string.Format("FormattingReporter.SetObjectsToReport: attempt to register formatComponentAware {0} when one is already registered ({1}).", formatComponentAware, FormatComponentAware));
                }
            }

            // Fires even when both arguments are null, so listeners receive the current state
            // straight after setup.
            FireChange();
        }

        private void OnFormatChanged(FormatChangeType obj)
        {
            FireChange();
        }

        private void OnFormatComponentChanged() {
            FireChange();
        }

        /// <summary>
        /// Derived state is updated before FormattingChanged is raised, so handlers read fresh
        /// values.
        /// </summary>
        private void FireChange() {
            UpdateOnFormatOrFormatComponentChanged();
            FormattingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Update information based on (possibly new) state, ready to be fetched - e.g. natural labels
        /// </summary>
        protected virtual void UpdateOnFormatOrFormatComponentChanged() {}
    }
}
