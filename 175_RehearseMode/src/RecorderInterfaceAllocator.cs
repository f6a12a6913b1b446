using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;

using static PRIRORA.RehearseMode.RehearsalEnvironment;

namespace RehearseMode
{
    /// <summary>
    /// Allocates rehearse mode interfaces to <see cref="Recorder"/> objects according to their
    /// recorder numbers and the sample rate of the <see cref="Client"/>.
    /// </summary>
    internal sealed class RecorderInterfaceAllocator
    {
        /// <summary>
        /// See <see cref="InterfacesPerRecorder"/>.
        /// </summary>
        private uint interfacesPerRecorder;

        /// <summary>
        /// Sync object for changes to the interface assignments of recorders.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Maps each interface to the <see cref="Recorder"/> object using it if any.
        /// </summary>
        private readonly Dictionary<RehearseInterface, Recorder> interfaceUsers =
            allInterfaces.ToDictionary(group => group,
                                group => (Recorder)null);

        /// <summary>
        /// Constructs and initializes a <see cref="RecorderInterfaceAllocator"/>
        /// object.
        /// </summary>
        public RecorderInterfaceAllocator(Client client)
        {
            // The sample-rate handler is subscribed before the first update, so a rate change is
            // not missed. Recorders already attached are reassigned by ReassignAll and followed
            // from here on.
            client.SampleRateChanged += OnSampleRateChanged;
            UpdateInterfacesPerRecorder(client);
            foreach (Recorder recorder in PartitionResolverGroupAttribute.ShowTreeNode)
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;

            PartitionResolverGroupAttribute.generatorList += OnRecorderAttached;
            PartitionResolverGroupAttribute.propStoreLength += OnRecorderDetached;
        }

        #region Private Static Fields

        /// <summary>
        /// The interface objects as an array.
        /// </summary>
        private static readonly RehearseInterface[]
            allInterfaces = RehearseInterface.All.ToArray();

        /// <summary>
        /// The return value for <see cref="GetInterfacesForRecorder"/> for when it has no interfaces
        /// to give.
        /// </summary>
        private static readonly RehearseInterface[] noInterfaces
            = new RehearseInterface[0];

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the number of interfaces per recorder for a sample rate.
        /// </summary>
        /// <param name="sampleRate">The sample rate.</param>
        /// <returns>The number of interfaces per recorder.</returns>
        /// <remarks>Return zero for anything not 44.1KHz or 48KHz.</remarks>
        private static uint GetInterfacesPerRecorder(SampleRate sampleRate)
        {
            switch (sampleRate)
            {
                case SampleRate.s44_1K:
                    // At 44.1 kHz each recorder gets 64 interfaces, and at 48 kHz it gets 32. For
                    // example, with 128 interfaces that is 2 recorders at 44.1 kHz or 4 at 48 kHz.
                    return 64;
                case SampleRate.s48K:
                    return 32;
                default:
                    // Zero means every recorder gets an empty set of interfaces.
                    return 0;
            }
        }

        private void UpdateInterfacesPerRecorder(Client client)
        {
            InterfacesPerRecorder = GetInterfacesPerRecorder(client.SampleRate);
        }

        /// <summary>
        /// Gets or sets the number of interfaces which each <see cref="Recorder"/> object should
        /// have allocated to it. May block while the assignments are changed.
        /// </summary>
        private uint InterfacesPerRecorder
        {
            get { return interfacesPerRecorder; }
            set
            {
                // Assigning the same count again causes no reassignment, so repeated events with
                // an unchanged rate cost nothing.
                if (interfacesPerRecorder == value)
                    return;
                interfacesPerRecorder = value;
                ReassignAll();
            }
        }

        /// <summary>
        /// Reassigns interfaces to every <see cref="Recorder"/> object.
        /// Called when the <see cref="InterfacesPerRecorder"/> is changed.
        /// </summary>
        private void ReassignAll()
        {
            foreach (Recorder recorder in PartitionResolverGroupAttribute.ShowTreeNode)
            {
                try
                {
                    AssignInterfaces(recorder);
                }
                catch (Exception x)
                {
                    ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Error,
                                                                             0,
                                                                             "Error reassigning interfaces of recorder: {0}.",
                                                                             x.Message);
                }
            }
        }

        /// <summary>
        /// Assigns interfaces to a <see cref="Recorder"/>.
        /// </summary>
        /// <param name="recorder">The <see cref="Recorder"/> object
        /// being updated.</param>
        private void AssignInterfaces(Recorder recorder)
        {
            lock (syncRoot)
            {
                var oldGroups = recorder.CloseFile.AllocateXmlFile;
                var newGroups = GetInterfacesForRecorder(recorder.RecorderNumber);
                // Two sets are treated as the same when their lengths and their first indexes
                // match. This works because every set is a contiguous slice of the ordered array.
                if (oldGroups.Length != 0 && oldGroups.Length == newGroups.Length
                    && oldGroups[0].Index == newGroups[0].Index)
                {
                    return;
                }
                // The old interfaces are freed before the new ones are claimed, so an interface
                // found in both sets stays assigned to this recorder.
                recorder.CloseFile.AllocateXmlFile = newGroups;
                foreach (var group in oldGroups)
                    if (interfaceUsers[group] == recorder)
                        interfaceUsers[group] = null;
                foreach (var group in newGroups)
                    interfaceUsers[group] = recorder;
            }
        }

        /// <summary>
        /// Releases the interfaces used by a <see cref="Recorder"/>.
        /// </summary>
        /// <param name="recorder">The <see cref="Recorder"/> object
        /// being released.</param>
        private void ReleaseInterfaces(Recorder recorder)
        {
            lock (syncRoot)
            {
                // The reverse map is cleared and the recorder's allocation is emptied.
                foreach (var group in recorder.CloseFile.AllocateXmlFile)
                    interfaceUsers[group] = null;
                recorder.CloseFile.AllocateXmlFile = noInterfaces;
            }
        }

        /// <summary>
        /// Determines the interfaces to be used for a recorder number.
        /// </summary>
        /// <param name="recorderNumber">The recorder number.</param>
        /// <returns>An array of references to the <see cref="RehearseInterface"/>
        /// objects for the recorder.</returns>
        private RehearseInterface[] GetInterfacesForRecorder(int recorderNumber)
        {
            // Recorder number 0 gets no interfaces.
            if (recorderNumber == 0)
                return noInterfaces;
            // Recorder n gets the slice that starts at (n-1) times the count. For example,
            // recorder 3 with 32 interfaces each starts at position 64. A number beyond the last
            // whole slice makes Array.Copy throw ArgumentException, which is caught and traced by
            // the handlers and by ReassignAll.
            var startIndex = (recorderNumber - 1) * InterfacesPerRecorder;
            var groups = new RehearseInterface[InterfacesPerRecorder];
            Array.Copy(allInterfaces, startIndex, groups, 0, InterfacesPerRecorder);
            return groups;
        }

        /// <summary>
        /// Invoked when the <see cref="Client.SampleRateChanged"/> event is raised for the
        /// Client object.
        /// </summary>
        /// <param name="sender">Should be the Client.</param>
        /// <param name="e">(Not used).</param>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            // The cast assumes the sender is the Client; any other sender makes it throw
            // InvalidCastException.
            UpdateInterfacesPerRecorder((Client)sender);
        }

        /// <summary>
        /// Invoked when a recorder is attached.
        /// </summary>
        /// <param name="sender">The raising object.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void OnRecorderAttached(object sender, RecorderEventArgs e)
        {
            try
            {
                var recorder = e.Recorder;
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Information,
                                                                         0,
                                                                         "Recorder \"{0}\" attached.",
                                                                         recorder);
                // The handler is subscribed before interfaces are assigned, so a number change
                // during the assignment still triggers a reassignment.
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
                AssignInterfaces(recorder);
            }
            catch(Exception x)
            {
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Error,
                                                                         0,
                                                                         "Error handling attachment of recorder: {0}.",
                                                                         x.Message);
            }
        }

        /// <summary>
        /// Invoked when a recorder is detached.
        /// </summary>
        /// <param name="sender">The raising object.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void OnRecorderDetached(object sender, RecorderEventArgs e)
        {
            try
            {
                var recorder = e.Recorder;
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Information,
                                                                             0,
                                                                             "Recorder \"{0}\" detached.",
                                                                             recorder);
                // Unsubscribing first stops a late number change from giving interfaces back to a
                // detached recorder.
                recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
                ReleaseInterfaces(recorder);
            }
            catch (Exception x)
            {
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Error,
                                                                             0,
                                                                             "Error handling detachment of recorder: {0}.",
                                                                             x.Message);
            }
        }

        /// <summary>
        /// Invoked when the recorder number of an attached <see cref="Recorder"/> changes.
        /// </summary>
        /// <param name="sender">Expected to be a <see cref="Recorder"/>.</param>
        /// <param name="e">Particulars of the change.</param>
        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            try
            {
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Information,
                                                                             0,
                                                                             "Got \"recorder number changed\" {0}.",
                                                                             e);
                AssignInterfaces((Recorder)sender);
            }
            catch (Exception x)
            {
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Error,
                                                                             0,
                                                                             "Error handling Recorder number change: {0}.",
                                                                             x.Message);
            }
        }

        #endregion
    }
}
