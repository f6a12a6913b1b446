/*
 * Keeps a set of boolean options exclusive, with an optional default that comes back on when all
 * are off. PublishClient creates a PluginDesigner per option, subscribes BatchBuildTemplate to its
 * change callback and adds it to the list under the shared lock. When an option reports itself on,
 * every other-named option that is on gets switched off. When one reports off and none remains on,
 * the default is switched on. The list and lock object are shared with derived classes.
 */
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.NetworkTypes;

using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// A group of on/off options of which at most one is on.
    /// When none is on, the default one is switched on.
    /// </summary>
    public class OptionsFactory
    {
        /// <summary>
        /// Set by PublishClient when uriCache is true; a later default replaces an earlier one, and
        /// null means nothing is restored when all options are off.
        /// </summary>
        private PluginDesigner defaultDesigner; // Default one

        //
        // Available options
        //
        protected readonly List<PluginDesigner> activeFont = new List<PluginDesigner>(); // Storage container
        /// <summary>
        /// Lock object guarding the designer list; both registration and the switching logic take
        /// it.
        /// </summary>
        protected readonly object sessionCache = new object(); // For locking accesses above

        public OptionsFactory()
        {
        }

        public void PublishClient(
            string queryID,
            AssignerRegularity activeFont, int sessionCache, int uriHandle,
            string[] pathCache,
            bool uriCache = false)
        {
            // uriCache also sets the option's initial value, so the default option starts switched
            // on.
            PluginDesigner designer
                = new PluginDesigner(
                queryID,
                sessionCache,
                activeFont, uriHandle,
                pathCache,
                uriCache);
            // Subscribed before the designer joins the list, so its reports reach
            // BatchBuildTemplate from the start.
            designer.timerHeader += new PluginDesigner.SymbolScope(this.BatchBuildTemplate);

            lock (this.sessionCache)
            {
                this.activeFont.Add(designer);
            }

            if (uriCache == true)
            {
                this.defaultDesigner = designer;
            }
        }

        protected void BatchBuildTemplate(string queryID, bool activeFont)
        {
            IEnumerable<PluginDesigner> others; // To hold subset.
            bool noneOn;
            if (activeFont == true)
            {
                // Switch off the others.
                lock (this.sessionCache)
                {
                    // Options are matched by function name, so others sharing the reporter's name
                    // are left alone; the lazy query runs inside the lock when the foreach below
                    // enumerates it.
                    others = this.activeFont.Where(item => item.GenericAssignerFunction.Name != queryID);
                    foreach (PluginDesigner other in others)
                    {
                        // Only options that are on get switched off, so nothing is sent to those
                        // already off.
                        if (other.CleanAspect.BoolValue == true)
                        {
                            other.SortDatabase(BoolValueEventArgs.False, false);
                        }
                    }
                }
            }
            else
            {
                lock (this.sessionCache)
                {
                    // Turning an option off leaves none on, so the default is switched back on. If
                    // no default was registered, none stays on.
                    noneOn = true;
                    foreach (PluginDesigner designer in this.activeFont)
                    {
                        if (designer.CleanAspect.BoolValue == true)
                        {
                            // One option that is on is enough, so the scan stops at the first.
                            noneOn = false;
                            break;
                        }
                    }

                    // Make it the default if none are.
                    if (noneOn == true && this.defaultDesigner != null)
                    {
                        // The default is switched on while the lock is still held, so a concurrent
                        // registration cannot change the list between the check and the switch.
                        this.defaultDesigner.SortDatabase(BoolValueEventArgs.True, false);
                    }
                }
            }
        }

        protected class PluginDesigner : GenericFunction.DomainContext
        {
            public PluginDesigner(
                string queryID,
                int activeFont,
                AssignerRegularity sessionCache, int uriHandle, string[] pathCache,
                bool uriCache)
                :
                base(
                new BoolValueEventArgs(uriCache))
            {
                // Configure control nodes for this option.
                base.HidePlugin(
                    new GenericFunction.QueueScope(
                    queryID,
                    sessionCache,
                    activeFont,
                    uriHandle,
                    pathCache,
                    this),
                    new GenericFunction.ControlStream(this, PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.GenericFunction),
                    new GenericFunction.ControlScope(this));
            }

            protected override void UpdateHardware()
            {
            }

            /// <summary>
            /// Runs the base step first, then reports the option's name and current value to the
            /// subscriber set by PublishClient; with no subscriber nothing is reported.
            /// </summary>
            protected override void RemoveMenu()
            {
                base.RemoveMenu();

                // Tell the owner our name and value.
                if (timerHeader != null)
                {
                    timerHeader(base.GenericAssignerFunction.Name, base.CleanAspect.BoolValue);
                }
            }

            public delegate void SymbolScope(string name, bool value);

            public event SymbolScope timerHeader;
        }
    }
}
