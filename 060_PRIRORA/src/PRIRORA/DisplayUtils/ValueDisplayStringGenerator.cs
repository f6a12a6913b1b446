/*
 * Turns a value event plus its prepare event into display text for an assigner control, picking
 * the formatting path from the runtime types of the two arguments. Each instance adds its control
 * to a static set when constructed and takes it out again on Dispose. A static constructor hooks a
 * display-string-changed callback, and that callback refreshes every control in the set. Controls
 * created with the channel name option also join a second set, which
 * ChannelNameDisplayStringChanged refreshes. Each set has its own lock object, and every add,
 * remove and walk of a set happens under that lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.DisplayUtils.DisplayStrings;

namespace PRIRORA.DisplayUtils
{
    public class ValueDisplayStringGenerator : IDisposable
    {
        /// <summary>
        /// Controls refreshed whenever the real-value display-string callback fires; shared by all
        /// instances and filled by the constructor.
        /// </summary>
        static readonly HashSet<AssignerControl> registeredControls;
        static readonly object registeredControlsLock;
        /// <summary>
        /// Only controls whose generator was built with the channel name option set; it is
        /// refreshed separately from the set above.
        /// </summary>
        static readonly HashSet<AssignerControl> channelNameControls;
        static readonly object channelNameControlsLock;
        /// <summary>
        /// Gates the channel-name branch in BuildValueDisplayString; it stays false when the
        /// constructor returns early on a null control.
        /// </summary>
        readonly bool usingChannelNameOption;
        bool disposed;
        readonly AssignerControl control;

        /// <summary>
        /// Runs once for the type, so the callback below is registered only once however many
        /// instances are created.
        /// </summary>
        static ValueDisplayStringGenerator()
        {
            registeredControls = new HashSet<AssignerControl>();
            registeredControlsLock = new object();
            channelNameControls = new HashSet<AssignerControl>();
            channelNameControlsLock = new object();

            RealValueEventArgsDisplayStringExtension.RegisterDisplayStringChangedCallback(OnDisplayStringChanged);
        }

        /// <summary>
		/// remember to dispose off, or memory leak!
		/// </summary>
		public ValueDisplayStringGenerator(AssignerControl control, bool usingChannelNameOption = false)
        {
            // With a null control nothing is registered and the option stays false, but the
            // instance can still build display strings.
            if (control == null)
                return;

            this.control = control;

            // must use reference counting to the display strings

            lock (registeredControlsLock)
                registeredControls.Add(control);

            this.usingChannelNameOption = usingChannelNameOption;

            if (this.usingChannelNameOption)
            {
                lock (channelNameControlsLock)
                    channelNameControls.Add(control);
            }
        }

        /// <summary>
        /// Both limits null gives null, which the string-list branch treats as no limit and answers
        /// with the longest string.
        /// </summary>
        public static int? GetDesiredMaxCharsWhenNoUnits(
            int? desiredMaxChars = null,
            int? desiredMaxCharsExcludingUnits = null)
        {
            // Both limits set gives the smaller, e.g. (10, 7) gives 7. Only the excluding-units
            // limit set gives that limit, e.g. (null, 7) gives 7. Only the full limit set gives
            // that limit, e.g. (10, null) gives 10.
            return desiredMaxChars != null
                ? desiredMaxCharsExcludingUnits != null
                    ? Math.Min(desiredMaxChars.Value, desiredMaxCharsExcludingUnits.Value)
                    : desiredMaxChars
                : desiredMaxCharsExcludingUnits;
        }

        /// <summary>
        /// Passes null for the excluding-units limit, so the no-units limit worked out inside is
        /// just desiredMaxChars.
        /// </summary>
        public string FullDisplayString(
            ValueEventArgs valueEventArgs,
            PrepareEventArgs prepareEventArgs,
            int? desiredMaxChars = null,
            bool displaySuitableForInputDesired = false)
        {
            return BuildValueDisplayString(
                    valueEventArgs,
                    prepareEventArgs,
                    desiredMaxChars,
                    null,
                    displaySuitableForInputDesired)
                .ToString();
        }

        [SuppressMessage("ReSharper", "RedundantCast")]
        public ValueDisplayText BuildValueDisplayString(
            ValueEventArgs valueEventArgs,
            PrepareEventArgs prepareEventArgs,
            int? desiredMaxChars = null,
            int? desiredMaxCharsExcludingUnits = null,
            bool displaySuitableForInputDesired = false)
        {
            ValueDisplayText ret;

            // Only the string-list and DAW LED ring branches use this combined limit; the
            // real-value branch receives both raw limits.
            int? desiredMaxCharsWhenNoUnits =
                GetDesiredMaxCharsWhenNoUnits(desiredMaxChars, desiredMaxCharsExcludingUnits);

            // The order of checks matters: a null prepare event skips the validity test, and
            // invalid output yields empty text before any type-specific formatting runs.
            if (prepareEventArgs == null)
                ret = new ValueDisplayText(valueEventArgs.ToDisplayString());
            else if (prepareEventArgs.OutputValid != OutputValidity.OutputValid)
                ret = new ValueDisplayText(string.Empty);
            else if (valueEventArgs is RealValueEventArgs && prepareEventArgs is RealPrepareEventArgs)
            {
                // DisplayAsReal falls back to the plain display string; any other DisplayAs value
                // goes to RealDisplayString with both character limits and the input-suitability
                // flag.
                ret = ((RealPrepareEventArgs) prepareEventArgs).DisplayAs == DisplayAs.DisplayAsReal
                    ? new ValueDisplayText(valueEventArgs.ToDisplayString())
                    : (valueEventArgs as RealValueEventArgs)
                    .RealDisplayString(prepareEventArgs as RealPrepareEventArgs, desiredMaxChars,
                        desiredMaxCharsExcludingUnits, displaySuitableForInputDesired);
            }
            else if (usingChannelNameOption && valueEventArgs is ChannelNameOptionDisplayValueEventArgs)
            {
                // If the "using channel name" option is set, return the name as needed

                var derivedString = ChannelNameOptionPriorityStack.GetChannelNameOptionDerivedString(
                    (ChannelNameOptionDisplayValueEventArgs) valueEventArgs);

                // The derived string serves as both the long and the short name, so it reads the
                // same at any width.
                ret = new NameValueDisplayText(derivedString,
                    derivedString)
                    { FormatComponent = ((ChannelNameOptionDisplayValueEventArgs)valueEventArgs).FormatCompString };
            }
            else
                // Else if names, or if no using channel name option active...
                if (valueEventArgs is NameDisplayValueEventArgs nameArgs)
            {
                // Keeps both name forms, so whoever renders the text can pick the one that fits.
                ret = new NameValueDisplayText(
                                nameArgs.LongName,
                                nameArgs.ShortName)
                { FormatComponent = nameArgs.FormatCompString };
            }

            else if (valueEventArgs is BusFeedValueEventArgs busFeedArgs)
                ret = new ValueDisplayText(
                    BusFeedPointNames.FullDisplayName(busFeedArgs.BusFeedValue));
            else if (valueEventArgs is TimecodeValueEventArgs timecodeArgs)
                ret = new ValueDisplayText(
                    timecodeArgs.Timecode.ToString());
            else if (valueEventArgs is StringListValueEventArgs stringArgs)
            {
                // E.g. a limit of 8 asks for a string of at most 8 characters; an empty result, or
                // no limit at all, falls back to the longest string.
                var text = desiredMaxCharsWhenNoUnits != null
                    ? stringArgs.StringNotLongerThan(desiredMaxCharsWhenNoUnits.Value)
                    : "";

                if (text.Length == 0)
                    text = stringArgs.LongestString();

                ret = new ValueDisplayText(text);
            }

            else if (valueEventArgs is EnumValueEventArgs<SyncSource> enumArgs)
                ret = new ValueDisplayText(
                    SyncSourceHelpers.ToDisplayString(enumArgs.EnumValue));
            else if (valueEventArgs is EnumValueEventArgs<RensaviaOutputPairSettings.ClockSelection> clockSelectionArgs)
                ret = new ValueDisplayText(
                    RensaviaOutputPairClockSelectionNames.FullDisplayName(clockSelectionArgs.EnumValue));
            else if (valueEventArgs is EnumValueEventArgs<RensaviaOutputPairSettings.Rate> rateArgs)
                ret = new ValueDisplayText(
                    RensaviaOutputPairRateNames.FullDisplayName(rateArgs.EnumValue));

            else if (valueEventArgs is EffectsRackDspUsageValueEventArgs dspArgs)
                ret = dspArgs.PercentageDspUsed.PercentDisplayString();

            else if (valueEventArgs is DawLedRingValueEventArgs dawLedRingArgs)
                ret = new ValueDisplayText(DawLedRingValueEventArgsDisplayHelper.DawLedRingDisplayString(dawLedRingArgs, desiredMaxCharsWhenNoUnits));

            else
                ret = new ValueDisplayText(valueEventArgs.ToDisplayString());

            return ret;
        }

        /// <summary>
        /// The set is walked under its lock so that no constructor or Dispose can change it
        /// mid-enumeration; each RefreshDisplay runs while the lock is held.
        /// </summary>
        static void OnDisplayStringChanged(object sender, EventArgs e)
        {
            lock (registeredControlsLock)
                foreach (var registeredControl in registeredControls)
                    registeredControl.RefreshDisplay();
        }

        /// <summary>
        /// Refreshes only the controls registered with the channel name option, and leaves the
        /// general set alone.
        /// </summary>
        public static void ChannelNameDisplayStringChanged()
        {
            lock (channelNameControlsLock)
                foreach (var channelNameControl in channelNameControls)
                    channelNameControl.RefreshDisplay();
        }

        #region IDisposable

        /// <summary>
        /// The usual dispose pattern: managed cleanup happens here, and the finalizer is suppressed
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose do nothing.
            if (!disposed)
            {
                // must use reference counting to the display strings
                if (disposing)
                {
                    // The control is removed from both sets whatever the option was; removing an
                    // entry that is absent simply does nothing.
                    lock (registeredControlsLock)
                        registeredControls.Remove(control);

                    lock (channelNameControlsLock)
                        channelNameControls.Remove(control);
                }

                disposed = true;
            }
        }

        #endregion IDisposable
    }
}
