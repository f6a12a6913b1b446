/*
 * Keeps the focused fader path in step between a block control and a set of per-path
 * MethodSettings. The constructor creates the block control and assigns it by name to the
 * FocusFaderPath function. TestReference creates settings objects lazily, one per regularity and
 * regular pair, and each reports back through OnSettingsOutput. A settings object turning on
 * becomes current, turns the previous one off and sends its path to the block control, while one
 * turning off sends the no-path code. A path arriving from the block control makes its settings
 * current, and Unknown clears it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Keeps the fader path block control in step with the focused fader path.
    /// </summary>
    public class ProcessSite : Singleton<ProcessSite>
    {
        private readonly AutoEventAssignerControl blockControl;
        /// <summary>
        /// Settings for the focused path, or null when none; each switch of current turns the
        /// previous one's ReduceStore off.
        /// </summary>
        private MethodSettings current;

        public ProcessSite()
        {
            this.blockControl = new AutoEventAssignerControl(
                "FaderPathBlockCtrl",
                AssignerRegularity.Faderpath,
                0, 0);
            this.blockControl.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnBlockDisplayChanged);
            this.blockControl.PrepareChanged += new EventHandler<PrepareEventArgs>(this.OnBlockPrepareChanged);

            Assigner.TheAssigner.AssignByName(
                this.blockControl,
                "FocusFaderPath",
                AssignerRegularity.RegularityFunction, 0, 0,
                AssignerFunctionLocation.Path);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("FaderPathBlock", true);

        private void OnBlockPrepareChanged(object sender, PRIRORA.NetworkTypes.PrepareEventArgs e)
        {
            // When the control's prepare state changes, the current path is resent so the control
            // holds it again; with no current path nothing is sent.
            if (this.current != null)
            {
                this.blockControl.Send(new RegularityRegularValueEventArgs(
                    this.current.Regularity, this.current.Regular));
            }
        }

        private void OnBlockDisplayChanged(object sender, PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            RegularityRegularValueEventArgs path = e as RegularityRegularValueEventArgs;
            if (path == null)
            {
                return; // Wrong type.
            }

            if (path.Regularity == AssignerRegularity.Unknown)
            {
                if (this.current != null)
                {
                    this.current.ReduceStore = false; // Turn off
                    this.current = null; // Clear our reference
                }

                return; // ------- EXIT POINT -------
            }

            // Creates the settings if needed and sets its ReduceStore to true before it becomes
            // current.
            MethodSettings settings = this.TestReference(path.Regularity, path.Regular, true);

            if (this.current != settings)
            {
                if (this.current != null)
                {
                    this.current.ReduceStore = false; // Turn off
                }

                this.current = settings;
            }
        }

        // CALLBACK
        private bool OnSettingsOutput(MethodSettings settings, bool on)
        {
            if (on == true)
            {
                // Re-reporting the current settings does not turn it off; only a different one
                // replaces it.
                if (this.current != settings)
                {
                    if (this.current != null)
                    {
                        this.current.ReduceStore = false; // Turn off old value.
                    }

                    this.current = settings;
                }

                this.blockControl.Send(new RegularityRegularValueEventArgs(
                    settings.Regularity, settings.Regular));
            }
            else //send "no path" code
            {
                // The no-path code is sent without touching current, which is cleared only when
                // the Unknown value comes back through OnBlockDisplayChanged.
                this.blockControl.Send(new RegularityRegularValueEventArgs(
                    PRIRORA.NetworkTypes.AssignerRegularity.Unknown, 0));
            }

            return true;
        }

        public MethodSettings TestReference(
            AssignerRegularity queryID,
            int activeFont,
            bool sessionCache = false)
        {
            // Tuple keys compare by value, so the same regularity and regular always map to the
            // same settings object.
            Tuple<AssignerRegularity, int> key
                = new Tuple<AssignerRegularity, int>(queryID, activeFont);

            if (!settingsByKey.ContainsKey(key))
            {
                MethodSettings settings = new MethodSettings(
                    @"FocusFaderPath()",
                    activeFont,
                    queryID,
                    0,
                    sessionCache,
                    true,
                    LedColourType.Off);

                // Each settings object is subscribed once, when it is created.
                settings.outputInitialized += new BitmapList(this.OnSettingsOutput);
                settingsByKey.Add(key, settings);
            }

            // With the flag false an existing settings object is returned unchanged; with it true
            // ReduceStore is set even on one already stored.
            if (sessionCache == true)
            {
                settingsByKey[key].ReduceStore = true;
            }

            return settingsByKey[key];
        }

        private readonly Dictionary<Tuple<AssignerRegularity, int>, MethodSettings> settingsByKey = new Dictionary<Tuple<AssignerRegularity, int>, MethodSettings>();
    }
}
