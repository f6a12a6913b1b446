using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    /// <summary>
    /// Event source that wraps external GPI activity
    /// </summary>
    internal class CommandInvokerDatabaseEditor : EventSourceHost
    {
        /// <summary>
        /// The trigger input point.
        /// </summary>
        private GpiSignalDest cancelPosition;

        /// <summary>
        /// Event source action to perform.
        /// </summary>
        private GpiInputAction querySet;


        /// <summary>
        /// Invert GPI state before applying to action.
        /// </summary>
        private bool namesInstance;

        /// <summary>
        /// High resolution timestamp in Stopwatch ticks.
        /// </summary>
        private long wrapperList;

        /// <summary>
        /// 'Routable' property
        /// </summary>
        private readonly bool captionEnabled = true;

        /// <summary>
        /// Initializes a new instance of the GpiEventSource class.
        /// </summary>
        /// <param name="outputID">Event routing port ID (for publishing event statuses)</param>
        /// <param name="firstLog">Event routing parent ID (actually not used).</param>
        /// <param name="timerHandle">TraceSource</param>
        public CommandInvokerDatabaseEditor(int outputID, int firstLog, SeverityTraceSource timerHandle)
            : base(outputID, firstLog, timerHandle)
        {
            // Defaults to Toggle, not inverted. These are also the values left in place when no
            // memento or args of the matching type are applied.
            querySet = GpiInputAction.Toggle;
            namesInstance = false;
        }

        /// <summary>
        /// Gets a value indicating whether this source is exposed to IO Routing outside the host process.
        /// </summary>
        /// <remarks>Always true.</remarks>
        public override bool IsRoutable
        {
            get { return captionEnabled; }
        }

        /// <summary>
        /// Gets the host's addressable destination, if any.
        /// </summary>
        /// <remarks>Returns trigger input point.</remarks>
        /// <returns>The trigger input point.</returns>
        public override IRoutable GetRoutable()
        {
            return cancelPosition;
        }

        /// <summary>
        /// Destroy and rebuild the object so it is in-service and ready to send its status as events.
        /// </summary>
        /// <remarks>Create and register the trigger input point.</remarks>
        public override void Build()
        {
            Destroy();
            base.Build();

            // GPI input
            cancelPosition = new GpiSignalDest(m_parentRoutingId);
            // The handler is added before the range is registered, so the first activity routed to
            // this dest is not lost.
            cancelPosition.DetectedActivity += ExtractNode;

            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.Gpi, m_eventRoutingId) { Dests = new[] { cancelPosition } });
        }

        /// <summary>
        /// Clean up resources to prepare for destruction.
        /// </summary>
        /// <remarks>Deregister and destroy the trigger input point.</remarks>
        public override void Destroy()
        {
            if (cancelPosition != null)
            {
                // Deregistration is called with a new range object that has the same host, id and
                // dest as the one registered in Build.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.Gpi, m_eventRoutingId) { Dests = new[] { cancelPosition } });

                cancelPosition.DetectedActivity -= ExtractNode;
                cancelPosition = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Handle gpi signal.
        /// </summary>
        /// <param name="outputID">Sender</param>
        /// <param name="firstLog">args. with gpi list</param>
        private void ExtractNode(object outputID, GpiInputEventArgs firstLog)
        {
            TraceEvent(TraceEventType.Information, (Int32)EventSourceHostTraceEvents.General, "Detected GPI Activity");
            GpiCollection gpiInput = firstLog.Data as GpiCollection;
            if (gpiInput != null)
            {
                // Only the first GPI in the collection is read; an empty list or an Unknown state
                // is ignored.
                var gpi = gpiInput.GpiList.FirstOrDefault();
                if (gpi != null && gpi.Status != Gpi.State.Unknown)
                {
                    // check whether the (possibly inverted) state is active
                    bool invertToState = namesInstance ? gpi.Status == Gpi.State.Open : gpi.Status == Gpi.State.Closed;
                    // In Toggle mode only the edge into the active state counts; release edges are
                    // dropped.
                    if ((querySet != GpiInputAction.Toggle) || invertToState)
                    {
                        bool wasActive = CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)CurrentStatus).BoolValue;
                        if (querySet == GpiInputAction.Toggle) 
                        {
                            wasActive = !wasActive;
                        }
                        else
                        {                          
                            // In press-and-hold mode, a release that comes after the hold time has
                            // passed is skipped, so the status stays active. A shorter press
                            // follows the contact.
                            bool thresholdReached = false;
                            if (!invertToState)
                            {
                                // The hold time is in ms and is turned into Stopwatch ticks. For
                                // example, 500 ms at 10,000,000 ticks/s gives 5,000,000 ticks.
                                // wrapperList starts at 0, so a first release counts as past the
                                // threshold.
                                thresholdReached = (Stopwatch.GetTimestamp() - wrapperList) > (Stopwatch.Frequency * (((MouseTouchSettings.PressHoldDuration) / 1000D)));
                            }

                            if (invertToState ||
                                querySet != GpiInputAction.PressAndHold ||
                                !thresholdReached)
                            {
                                wasActive = (gpi.Status == Gpi.State.Closed);
                                if (namesInstance)
                                {
                                    wasActive = !wasActive; // provide for gpi inversion
                                }

                                // The time of each applied change is stored; the next release is
                                // measured from it.
                                wrapperList = Stopwatch.GetTimestamp();
                            }
                        }
                     
                        CurrentStatus = wasActive ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                    }
                }
            }
        }

        /// <summary>
        /// Along with EventSourceHost.InvokeTest, simulate the source becoming active (on is true) or
        /// inactive (on is false).
        /// </summary>
        /// <remarks>Sends a GPI activity singal on/off to attached GPIs.</remarks>
        /// <param name="on"><c>true</c> if source is activating</param>
        public override void InvokeTest(bool on)
        {
            GpiInputEventArgs e = new GpiInputEventArgs(new GpiCollection(new Gpi(1, on ? Gpi.State.Closed : Gpi.State.Open)));
            // A test sends GPI 1 as Closed or Open through the same handler, so the configured
            // mode and inversion still apply.
            ExtractNode(cancelPosition, e);
        }

        /// <summary>
        /// Restore the configuration (enum and Invert setting) from the owning Event.
        /// </summary>
        /// <param name="memento">State from event</param>
        /// <param name="owner">Event that is owner (currently unused)</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            PageInfoDatabaseEditor dbEditor = memento as PageInfoDatabaseEditor;
            if (dbEditor != null)
            {
                querySet = dbEditor.ConnectProject;
                // Build is not called here, unlike the other hosts; only the mode and inversion
                // change, and the registered GPI dest stays.
                namesInstance = dbEditor.AllocateDockingPane;
            }
        }

        /// <summary>
        /// Restore/apply the configuation (enum and Invert setting) from configuration arguments.
        /// </summary>
        /// <param name="args">Typed configuration data</param>
        /// <param name="owner">Event that is owner (currently unused)</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            GpiEventSourceSettingsValueEventArgs settingsEventArgs = args as GpiEventSourceSettingsValueEventArgs;
            if (settingsEventArgs != null)
            {
                querySet = settingsEventArgs.Action;
                namesInstance = settingsEventArgs.Inverted;
            }
        }

        /// <summary>
        /// Create an object used for serialization and restoration of state, for program state persistence.
        /// </summary>
        /// <returns>Memento representing current state.</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            return new PageInfoDatabaseEditor(m_eventRoutingId, m_parentRoutingId, querySet, namesInstance);
        }

        /// <summary>
        /// Create object used for communicating state, eg. for preset comms between processes.
        /// </summary>
        /// <returns>Args object representing current Function state</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, querySet, namesInstance);
        }

        /// <summary>
        /// Updates the settings
        /// for backwards compatibility
        /// </summary>
        /// <param name="oldMajorVersion">Project save version</param>
        /// <param name="oldMinorVersion">Project save version</param>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Older saves used None and Toggle in another sense: None becomes Toggle and the old
            // Toggle becomes Replicate. The return stops a converted None from being turned into
            // Replicate as well.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                if (querySet == GpiInputAction.None)
                {
                    this.querySet = GpiInputAction.Toggle;
                    return;        
                }

                if (querySet == GpiInputAction.Toggle)
                {
                    this.querySet = GpiInputAction.Replicate;
                }
            }
        }

        #region Nested type: Memento

        /// <summary>
        /// Memento object used for state persistence.
        /// </summary>
        [ProtoContract]
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess",
         Justification = "Element order depends on ProtoContract attribute setting")]
        public class PageInfoDatabaseEditor : EventSourceHostMemento
        {
            /// <summary>
            /// Gpi action action - toggle or replicate (at time of writing)
            /// </summary>
            [ProtoMember(1)]
            private readonly GpiInputAction parentPath;

            /// <summary>
            /// Invert gpi state before applying to action.
            /// </summary>
            [ProtoMember(2)]
            private readonly bool parentCaption;

            /// <summary>
            /// Initializes a new instance of the Memento class.
            /// </summary>
            public PageInfoDatabaseEditor()
            {
            }

            /// <summary>
            /// Initializes a new instance of the GpiEventSource Memento class.
            /// </summary>
            /// <param name="outputID">Event routing port ID</param>
            /// <param name="firstLog">Event routing parent ID</param>
            /// <param name="timerHandle">Gpi action action - toggle or replicate (at time of writing)</param>
            /// <param name="namesInstance">Invert gpi state before applying to action.</param>
            public PageInfoDatabaseEditor(int outputID, int firstLog, GpiInputAction timerHandle, bool namesInstance)
                : base(outputID, firstLog)
            {
                parentPath = timerHandle;
                parentCaption = namesInstance;
            }

            /// <summary>
            /// Gets the Gpi action action - toggle or replicate (at time of writing)
            /// </summary>
            public GpiInputAction ConnectProject
            {
                get { return parentPath; }
            }

            /// <summary>
            /// Gets a value indicating whether to invert Gpi state before applying to action.
            /// </summary>
            public bool AllocateDockingPane
            {
                get { return parentCaption; }
            }
        }

        #endregion
    }
}
