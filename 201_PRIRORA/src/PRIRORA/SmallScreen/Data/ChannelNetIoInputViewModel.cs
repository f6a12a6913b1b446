/*
 * Binds one input channel's gain, trim, family and three LED switches to named entries in an
 * assigner scope. The constructor creates and registers the six children. LoadInScope must be
 * called later to bind them, and it builds every name by joining the optional prefix to a fixed
 * suffix. Gain and trim bind through their own LoadInScope with a value name and a label name. The
 * other four are built together from one control-to-name map, and LoadAllScopedChildren runs on
 * the same scope last.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UIFramework.Assigner;
using Families = PRIRORA.SolraLor.Parameters.Families;

namespace PRIRORA.SmallScreen.Data
{
    public sealed class ChannelNetIoInputViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Prepended to every assigner name, so prefix "In1" gives "In1Gain" and "In1GainLabel",
        /// and the default empty prefix gives the bare suffixes.
        /// </summary>
        private readonly string baseName;
        private DisplayStringAndRealValueViewModel gain;
        private DisplayStringAndRealValueViewModel trim;
        private EnumAssignerControlViewModel<Families> family;
        private LedSwitchAssignerControlViewModel mic;
        private LedSwitchAssignerControlViewModel hpfLimiter;
        private LedSwitchAssignerControlViewModel audition;

        public ChannelNetIoInputViewModel(string prefix = "")
        {
            baseName = prefix;
            // All children exist and are registered with the container from construction on, so
            // the properties are never null when LoadInScope runs.
            AddChildren(Gain = new DisplayStringAndRealValueViewModel(),
                Trim = new DisplayStringAndRealValueViewModel(),
                Family = new EnumAssignerControlViewModel<Families>(),
                Mic = new LedSwitchAssignerControlViewModel(),
                HpfLimiter = new LedSwitchAssignerControlViewModel(),
                Audition = new LedSwitchAssignerControlViewModel());
        }

        public DisplayStringAndRealValueViewModel Gain
        {
            get => gain;
            private set => gain = value;
        }

        public DisplayStringAndRealValueViewModel Trim
        {
            get => trim;
            private set => trim = value;
        }

        public EnumAssignerControlViewModel<Families> Family
        {
            get => family;
            private set => family = value;
        }

        public LedSwitchAssignerControlViewModel Mic
        {
            get => mic;
            private set => mic = value;
        }

        public LedSwitchAssignerControlViewModel HpfLimiter
        {
            get => hpfLimiter;
            private set => hpfLimiter = value;
        }

        public LedSwitchAssignerControlViewModel Audition
        {
            get => audition;
            private set => audition = value;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            Gain.LoadInScope(assignerScope, $"{baseName}Gain", $"{baseName}GainLabel");
            Trim.LoadInScope(assignerScope, $"{baseName}Trim", $"{baseName}TrimLabel");
            // Set right after gain and trim are bound, so their text input is handled without
            // units.
            Gain.DisplayString.InputTextIncludesUnits = false;
            Trim.DisplayString.InputTextIncludesUnits = false;
            // Each control is a dictionary key, so each one appears once. For example, prefix
            // "In1" maps Family to "In1Family" and Audition to "In1Audition".
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Family, $"{baseName}Family"},
                {Mic, $"{baseName}Mic"},
                {HpfLimiter, $"{baseName}HpfLimiter"},
                {Audition, $"{baseName}Audition"}
            });
            // Runs last, after gain, trim and the four assigner controls have been bound to the
            // scope.
            LoadAllScopedChildren(assignerScope);
        }
    }
}
