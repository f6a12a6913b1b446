/*
 * Adds an offset to the achieved gain. It remembers the last raw value passed through
 * FormatMenuItem and replays it whenever the attached offset updates. It also adds the offset's
 * value when converting raw values to decibels. The parameter is enabled only once a raw value has
 * arrived and the offset, if any, is enabled. JoinForm attaches the offset and subscribes to its
 * events, and Dispose detaches them.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    public sealed class OutlineConverterServerLayout : AssemblyTypeServerLayout
    {
        private OutlineResolverServerLayout offset;
        private ushort? lastRawValue;

        internal OutlineConverterServerLayout(AssistantDesignerServerLayout host, string name) : base(host, name) { }

        /// <summary>
        /// Enablement and the stored raw value are re-evaluated immediately, so a raw value
        /// received before the offset was attached takes effect now.
        /// </summary>
        internal void JoinForm(OutlineResolverServerLayout newOffset)
        {
            offset = newOffset;
            newOffset.ValueUpdated += OnOffsetValueUpdated;
            newOffset.IsEnabledChanged += OnOffsetEnabledChanged;
            UpdateEnabled();
            ApplyLastRawValue();
        }

        private void OnOffsetValueUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            ApplyLastRawValue();
        }

        private void OnOffsetEnabledChanged(object sender, EventArgs e)
        {
            UpdateEnabled();
        }

        private void UpdateEnabled()
        {
            var currentOffset = offset;
            // For example, with no offset and no raw value the result is false. After the first
            // raw value it becomes true. With an offset attached but disabled it is false.
            bool enabled = (currentOffset == null || currentOffset.IsEnabled) && lastRawValue.HasValue;
            if (enabled)
            {
                // When enabled, the stored raw value is reapplied before IsEnabled changes.
                DeleteProject();
            }

            IsEnabled = enabled;
        }

        public override bool FormatMenuItem(ushort rawValue)
        {
            // The value is stored before UpdateEnabled runs so that it sees the value. The reapply
            // inside UpdateEnabled re-enters this method, but isFirstValue is then false, so there
            // is no further recursion.
            var isFirstValue = !lastRawValue.HasValue;
            lastRawValue = rawValue;

            if (isFirstValue)
            {
                UpdateEnabled();
            }
            return base.FormatMenuItem(rawValue);
        }

        protected override bool DeleteProject()
        {
            return ApplyLastRawValue();
        }

        private bool ApplyLastRawValue()
        {
            // Returns false while no raw value has been received.
            return lastRawValue.HasValue && FormatMenuItem(lastRawValue.Value);
        }

        public override bool AttachPane(ushort rawValue, out double value)
        {
            bool converted = base.AttachPane(rawValue, out value);
            var currentOffset = offset;

            if (!converted)
            {
                return false;
            }

            if (currentOffset == null)
            {
                return true;
            }

            // A disabled offset makes the conversion fail rather than return an uncorrected value.
            if (!currentOffset.IsEnabled)
            {
                return false;
            }

            // For example, a base result of -12.0 with an offset of 3.5 gives -8.5.
            value += currentOffset.FormattedValue;
            return true;
        }

        /// <summary>
        /// Unsubscribing stops the offset from calling into this object. The base dispose always
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                var currentOffset = offset;

                if (currentOffset == null)
                {
                    return;
                }

                offset.ValueUpdated -= OnOffsetValueUpdated;
                offset.IsEnabledChanged -= OnOffsetEnabledChanged;
                offset = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
