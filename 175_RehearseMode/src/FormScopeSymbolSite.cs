/*
 * Splits the fixed set of record-return modules into contiguous blocks, one block per recorder,
 * and keeps a table of which recorder owns each module. The block size depends on the client's
 * sample rate. A change in it reassigns every existing recorder, while attach, detach and
 * recorder-number events reassign or release a single recorder. Assignment and release run under
 * syncRoot, so the ownership table and each recorder's module list are changed together.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.NetworkTypes;

    using PRIRORA.RehearseMode;

    /// <summary>
    /// Assigns path/slot assigments to ports.
    /// </summary>
    internal sealed class FormScopeSymbolSite
    {
        /// <summary>
        /// Starts at zero, which the setter treats as the current value, so a client whose rate
        /// maps to zero triggers no reassignment at construction.
        /// </summary>
        private uint modulesPerRecorder;
        private readonly object syncRoot = new object();
        private static readonly StreamConverterSymbolSite[] allModules = StreamConverterSymbolSite.IncreaseSolution.ToArray();
        private static readonly StreamConverterSymbolSite[] noModules = new StreamConverterSymbolSite[0];

        /// <summary>
        /// Every module starts as a key with a null recorder, and null means no recorder owns that
        /// module.
        /// </summary>
        private readonly Dictionary<StreamConverterSymbolSite, Recorder> moduleRecorders =
           allModules.ToDictionary(n => n, n => (Recorder)null);

        public FormScopeSymbolSite(Client client)
        {
            client.SampleRateChanged += this.OnSampleRateChanged;

            this.UpdateModulesPerRecorder(client);

            ProjectTypeSymbolSite.parentLock += this.OnRecorderAttached;
            ProjectTypeSymbolSite.optionsCache += this.OnRecorderDetached;
        }


        /// <summary>
        /// Example: Rate48 gives 64 modules per recorder and Rate96 gives 32. Any other rate gives
        /// 0, which makes every recorder's block empty.
        /// </summary>
        private static uint GetModulesPerRecorder(SampleRate sampleRate)
        {
            switch (sampleRate)
            {
                case SampleRate.Rate48:
                    return 64;
                case SampleRate.Rate96:
                    return 32;
                default:
                    return 0;
            }
        }

        private void UpdateModulesPerRecorder(Client client)
        {
            this.ModulesPerRecorder = GetModulesPerRecorder(client.SampleRate);
        }

        private uint ModulesPerRecorder
        {
            get
            {
                return this.modulesPerRecorder;
            }

            set
            {
                if (this.modulesPerRecorder == value)
                {
                    return;
                }

                this.modulesPerRecorder = value;

                // Runs only when the value actually changes, since every recorder's block start
                // and length depend on it.
                this.ReassignAllRecorders();
            }
        }

        private void ReassignAllRecorders()
        {
            foreach (Recorder recorder in ProjectTypeSymbolSite.DisposeFunction)
            {
                this.AssignModules(recorder);
            }
        }

        private void AssignModules(Recorder recorder)
        {
            lock (this.syncRoot)
            {
                StreamConverterSymbolSite[] oldModules = recorder.UnregisterXmlFile.ChangeCommand;
                StreamConverterSymbolSite[] modules = this.GetModules(recorder.RecorderNumber);

                // Blocks are contiguous slices of allModules, so equal length and equal first
                // module number mean the same block. An empty old list always falls through to a
                // reassignment.
                if (oldModules.Length != 0
                    && oldModules.Length == modules.Length
                    && oldModules[0].ConnectPane == modules[0].ConnectPane)
                {
                    return; // no change
                }

                recorder.UnregisterXmlFile.ChangeCommand = modules;

                // set port unbind
                foreach (StreamConverterSymbolSite module in oldModules)
                {
                    // Clears only modules this recorder still owns, so another recorder's mapping
                    // is kept.
                    if (this.moduleRecorders[module] == recorder)
                    {
                        this.moduleRecorders[module] = null;
                    }
                }

                // set port bind
                foreach (StreamConverterSymbolSite module in modules)
                {
                    // Binding runs after unbinding, so a module that is in both the old and the
                    // new block ends up owned by this recorder.
                    this.moduleRecorders[module] = recorder;
                }
            }
        }

        private void UnassignModules(Recorder recorder)
        {
            lock (this.syncRoot)
            {
                // Clears the owner of every module in the recorder's current list without checking
                // which recorder holds it.
                foreach (StreamConverterSymbolSite module in recorder.UnregisterXmlFile.ChangeCommand)
                {
                    this.moduleRecorders[module] = null;
                }
            }
        }

        private StreamConverterSymbolSite[] GetModules(int recorderNumber)
        {
            if (recorderNumber == 0)
            {
                return noModules;
            }

            // Example: with 32 modules per recorder, recorder 3 starts at index 64 and gets the
            // modules at indices 64 to 95. Recorder number 0 gets no modules, and a block reaching
            // past the end of allModules makes Array.Copy throw.
            long startIndex = (recorderNumber - 1) * (int)this.ModulesPerRecorder;
            var modules = new StreamConverterSymbolSite[this.ModulesPerRecorder];
            Array.Copy(allModules, startIndex, modules, 0, this.ModulesPerRecorder);

            return modules;
        }

        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            this.UpdateModulesPerRecorder((Client)sender);
        }

        /// <summary>
        /// Subscribes to number changes before the first assignment, so later renumbering moves the
        /// block. Any exception is traced and not passed back to the event source.
        /// </summary>
        private void OnRecorderAttached(object sender, RecorderEventArgs e)
        {
            try
            {
                Recorder newRecorder = e.Recorder;

                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Recorder \"{0}\" attached.",
                    newRecorder);

                newRecorder.RecorderNumberChanged += this.OnRecorderNumberChanged;
                this.AssignModules(newRecorder);
            }
            catch (Exception exc)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error handling attachment of recorder: {0}.",
                    exc.Message);
            }
        }

        private void OnRecorderDetached(object sender, RecorderEventArgs e)
        {
            try
            {
                Recorder detachedRecorder = e.Recorder;

                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Recorder \"{0}\" detached.",
                    detachedRecorder);

                // Unsubscribing first stops a later number change from reassigning modules to a
                // detached recorder.
                detachedRecorder.RecorderNumberChanged -= this.OnRecorderNumberChanged;
                this.UnassignModules(detachedRecorder);
            }
            catch (Exception exc)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error handling detachment of recorder: {0}.",
                    exc.Message);
            }
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            try
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Got \"recorder number changed\" {0}.",
                    e);

                this.AssignModules((Recorder)sender);
            }
            catch (Exception exc)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error handling Recorder number change: {0}.",
                    exc.Message);
            }
        }

    }
}
