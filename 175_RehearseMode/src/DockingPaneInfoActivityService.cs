using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// Attaches the set of recorders in the settings to the appropriate OutMap Path source elements.
    /// </summary>
    internal sealed class DockingPaneInfoActivityService
    {
        /// <summary>
        /// A Path source element for each element that exists.
        /// </summary>
        private static readonly SymbolInvokerActivityService[] AllPathSources = SymbolInvokerActivityService.InsertTeltanex.ToArray();

        /// <summary>
        /// An empty Path source element array.
        /// </summary>
        private static readonly SymbolInvokerActivityService[] NoPathSources = new SymbolInvokerActivityService[0];

        /// <summary>
        /// The number of Path source elements used per recorder.
        /// </summary>
        private uint _pathsPerRecorderCount;

        /// <summary>
        /// Synchronizes access to data.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Associates the path source elements with recorders.
        /// </summary>
        private readonly Dictionary<SymbolInvokerActivityService, Recorder> _recorderByPathSource = AllPathSources.ToDictionary(_ps => _ps, _ps => (Recorder)null);

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingPaneInfoActivityService" /> class.
        /// </summary>
        public DockingPaneInfoActivityService(Client myClient)
        {
            // Subscribes before computing the initial count so that a rate change in between is
            // not missed.
            myClient.SampleRateChanged += this.OnSampleRateChanged;
            this.UpdatePathsPerRecorder(myClient);
            // Recorders attached before this object follow their number from here on too.
            foreach (var _r in ServerAttributeActivityService.CloseStub)
                _r.RecorderNumberChanged += this.OnRecorderNumberChanged;
            ServerAttributeActivityService.containerInstance += this.OnRecorderAttached;
            ServerAttributeActivityService.logCount += this.OnRecorderDetached;
        }

        private static uint GetPathsPerRecorder(SampleRate sampleRate)
        {
            switch (sampleRate)
            {
                // At the paths rate each recorder uses 64 elements; at the data rate it uses 32.
                // Any other rate gives 0, and then every recorder gets an empty block.
                case SampleRate.ForPaths:
                    return 64;
                case SampleRate.ForData:
                    return 32;
                default:
                    return 0;
            }
        }

        private void UpdatePathsPerRecorder(Client myClient)
        {
            this.PathsPerRecorder = GetPathsPerRecorder(myClient.SampleRate);
        }

        /// <summary>
        /// Gets/sets how many path source elements are in use per recorder.
        /// </summary>
        private uint PathsPerRecorder
        {
            get { return this._pathsPerRecorderCount; }
            set
            {
                // An unchanged count does nothing, so recorders are reassigned only when the count
                // actually changes.
                if (this._pathsPerRecorderCount == value)
                    return;
                this._pathsPerRecorderCount = value;

                // The number of paths per recorder has changed.  Now all recorders need to be
                // connected to the appropriate Path source elements.
                this.AssignAllRecorders();
            }
        }

        /// <summary>
        /// Ensures that all recorders have the appropriate Path source elements assigned.
        /// </summary>
        private void AssignAllRecorders()
        {
            foreach (var _r in ServerAttributeActivityService.CloseStub)
            {
                try
                {
                    this.AssignPathSources(_r);
                }
                catch (Exception _e)
                {
                    RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error reassigning path sources of recorder: {0}.", _e.Message);
                }
            }
        }

        /// <summary>
        /// Ensures that the recorder has the appropriate Path source elements assigned.
        /// </summary>
        private void AssignPathSources(Recorder recorder)
        {
            lock (this._syncRoot)
            {
                var oldPathSources = recorder.FreeMenu.DeployDockingPane;
                var newPathSources = this.GetPathSources(recorder.RecorderNumber);
                // Blocks are contiguous, so the same length and the same first element number mean
                // the same block. An empty old block always falls through and is reassigned.
                if (oldPathSources.Length != 0 && oldPathSources.Length == newPathSources.Length && oldPathSources[0].EnableTeltanex == newPathSources[0].EnableTeltanex
                    && this._recorderByPathSource[oldPathSources[0]] == recorder)
                    return;  // already set
                // The recorder's elements are replaced first. Old mappings are then cleared before
                // new ones are set, so elements that appear in both blocks end up mapped to this
                // recorder.
                recorder.FreeMenu.DeployDockingPane = newPathSources;

                // Release the old assignments.
                foreach (var _ps in oldPathSources)
                    if (this._recorderByPathSource[_ps] == recorder)
                        this._recorderByPathSource[_ps] = null;

                // Make the new assignments.
                foreach (var _ps in newPathSources)
                    this._recorderByPathSource[_ps] = recorder;
            }
        }

        /// <summary>
        /// Releases the Path source elements assigned to the recorder.
        /// </summary>
        private void ReleasePathSources(Recorder recorder)
        {
            lock (this._syncRoot)
            {
                foreach (var _ps in recorder.FreeMenu.DeployDockingPane)
                    this._recorderByPathSource[_ps] = null;
            }
        }

        /// <summary>
        /// Gets the path sources for the given recorder.
        /// </summary>
        private SymbolInvokerActivityService[] GetPathSources(int recorderNumber)
        {
            // Recorder number 0 gets no elements.
            if (recorderNumber == 0)
                return NoPathSources;
            // Recorder n takes the n-th block. For example, with 64 per recorder, recorder 3
            // starts at index 128 and takes elements 128 to 191. A number whose block runs past
            // the end of the array makes Array.Copy throw.
            var start = (recorderNumber - 1) * this.PathsPerRecorder;
            var r = new SymbolInvokerActivityService[this.PathsPerRecorder];
            Array.Copy(AllPathSources, start, r, 0, this.PathsPerRecorder);
            return r;
        }

        /// <summary>
        /// Responds to changes in the sample rate.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs _e)
        {
            this.UpdatePathsPerRecorder((Client) sender);
        }

        /// <summary>
        /// Responds to an added recorder.
        /// </summary>
        private void OnRecorderAttached(object sender, RecorderEventArgs _eventArgs)
        {
            try
            {
                var recorder = _eventArgs.Recorder;
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" attached.", recorder);
                // Subscribes before assigning so a number change during attachment is still
                // handled.
                recorder.RecorderNumberChanged += this.OnRecorderNumberChanged;
                this.AssignPathSources(recorder);
            }
            catch (Exception _e)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error handling attachment of recorder: {0}.", _e.Message);
            }
        }

        /// <summary>
        /// Responds to a removed recorder.
        /// </summary>
        private void OnRecorderDetached(object sender, RecorderEventArgs _eventArgs)
        {
            try
            {
                var recorder = _eventArgs.Recorder;
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" detached.", recorder);
                // Unsubscribes first so a late number change cannot reassign elements that are
                // being released.
                recorder.RecorderNumberChanged -= this.OnRecorderNumberChanged;
                // Only the mapping is cleared; the recorder keeps its element array.
                this.ReleasePathSources(recorder);
            }
            catch (Exception _e)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error handling detachment of recorder: {0}.", _e.Message);
            }
        }

        /// <summary>
        /// Responds to the changing of the recorder number of an attached recorder.
        /// </summary>
        private void OnRecorderNumberChanged(object sender, IntValueEventArgs value)
        {
            try
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Got \"recorder number changed\" {0}.", value);
                this.AssignPathSources((Recorder) sender);
            }
            catch (Exception _e)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error handling Recorder number change: {0}.", _e.Message);
            }
        }
    }
}
