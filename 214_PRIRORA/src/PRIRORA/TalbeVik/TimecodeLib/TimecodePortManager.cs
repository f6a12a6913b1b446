/*
 * Keeps a registry of timecode ports and forwards events from a single current port to its own
 * subscribers. Every switch of the current port goes through the private CurrentPort setter. It
 * unhooks all handlers from the old port, hooks them to the new one, resets the valid-timecode
 * flag and raises the source, frame-rate and locate notifications at once. Add and Remove keep a
 * current port whenever any port is registered, and external input-action listeners are kept in a
 * list so they move with each switch. Console commands registered at construction list the ports
 * and choose one by UID.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;







namespace PRIRORA.TalbeVik.TimecodeLib
{
    public sealed class TimecodePortManager : PRIRORA.UtilsLib.Singleton<TimecodePortManager>
    {
        /// <summary>
        /// Static, so numbering is shared by every instance; the first RequestNewPortUid call
        /// returns 0.
        /// </summary>
        private static int nextPortUid;
        private readonly List<ITimecodePort> ports = new List<ITimecodePort>();
        /// <summary>
        /// Listeners given to AttachInputActionListener; keeping them here lets the CurrentPort
        /// setter move them from the old port to the new one.
        /// </summary>
        private readonly List<EventHandler<TimecodeInputEventArgs>> inputActionListeners = new List<EventHandler<TimecodeInputEventArgs>>();
        public event EventHandler<CFrameRate> FrameRateChangedEvent;
        public event EventHandler<TimecodeValueEventArgs> TimecodeWithFrameRateChangedEvent;
        public event EventHandler<TimecodeInputEventArgs> TimecodeChangedEvent;
        public event EventHandler<TimecodeSourceValueEventArgs> SourceChangedEvent;
        public event EventHandler<BoolValueEventArgs> LastTimecodeWasMmcLocateChanged;
        public event EventHandler<BoolValueEventArgs> ValidTimecodeReceivedFromCurrentPortChanged;
        /// <summary>
        /// Registers a TIMEman command level with Show and Set commands on the shared Interp
        /// instance.
        /// </summary>
        public TimecodePortManager()
        {
            CmdLevel cmdLevel = new CmdLevel("TIMEman", "Timecode port manager commands.");
            cmdLevel.AddCmd(new Cmd("Show", "Show all available timecode ports (* indicates current port)", ShowPortsCommand));
            cmdLevel.AddCmd(new Cmd("Set", "Set default timecode port", SetPortCommand, new MandatoryArgument("uid", "Port UID. Use \"Show\" to list available ports and see UIDs.")));
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(TimecodePortManager));
        public List<TimecodeSource> GetAllValidSources()
        {
            // One entry per registered port, in insertion order, pairing its UID and name with its
            // valid-source flags; with no ports this is an empty list.
            return ports.Select(port => new TimecodeSource(port.TimecodePortUid, port.TimecodePortName, port.ValidSources)).ToList();
        }

        private ITimecodePort currentPort = null;
        private ITimecodePort CurrentPort
        {
            get
            {
                return currentPort;
            }
            set
            {
                // Assigning the port that is already current only traces, so handlers are never
                // subscribed twice and no notifications repeat.
                trace.TraceEvent(TraceEventType.Information, 0, "CurrentPort: setting current port to {0}", value?.ToString() ?? "NULL");

                //Only act on a change against current port
                if (value != currentPort)
                {
                    if (currentPort != null)
                    {
                        //Detach from current port
                        currentPort.FrameRateChanged                  -= OnPortFrameRateChanged;
                        currentPort.NewTimecodeValueWithFrameRateArrived -= OnPortTimecodeWithFrameRateArrived;
                        currentPort.TimecodeSourceChanged             -= OnPortSourceChanged;
                        currentPort.NewTimecodeValueArrived           -= OnPortTimecodeArrived;
                        currentPort.LastTimecodeWasMmcLocateChanged   -= OnPortLastTimecodeWasMmcLocateChanged;

                        // External listeners are subscribed straight to the port's
                        // NewTimecodeValueArrived rather than routed through this manager, so each
                        // must be removed one by one.
                        foreach (EventHandler<TimecodeInputEventArgs> listener in inputActionListeners)
                        {
                            currentPort.NewTimecodeValueArrived -= listener;
                        }
                    }

                    currentPort = value;
                    // Cleared before attaching, so the new port has to deliver a timecode before
                    // the flag reads true again; if it was true, this raises its change event.
                    ValidTimecodeReceivedFromCurrentPort = false;

                    //Attach to new port
                    if (currentPort != null)
                    {
                        //Attaching to new port
                        currentPort.FrameRateChanged                  += OnPortFrameRateChanged;

                        currentPort.NewTimecodeValueWithFrameRateArrived += OnPortTimecodeWithFrameRateArrived;

                        currentPort.TimecodeSourceChanged             += OnPortSourceChanged;

                        currentPort.NewTimecodeValueArrived           += OnPortTimecodeArrived;

                        currentPort.LastTimecodeWasMmcLocateChanged += OnPortLastTimecodeWasMmcLocateChanged;

                        foreach (EventHandler<TimecodeInputEventArgs> listener in inputActionListeners)
                        {
                            currentPort.NewTimecodeValueArrived += listener;
                        }

                        //Manually request events (easier on other listeners to have all notifications in one intuitive place)
                        OnPortSourceChanged(this, new TimecodeSourceValueEventArgs(currentPort.BuildTimecodeSource())
                        {
                            ValidFrameRates = currentPort.FrameRatesAvailableInCurrentSource()
                        });
                        // These manual calls run after currentPort is assigned, so the handlers'
                        // null check passes and subscribers get the new port's source, rate and
                        // locate state without waiting for the port to raise them.
                        OnPortFrameRateChanged(this, currentPort.CurrentFrameRate);
                        OnPortLastTimecodeWasMmcLocateChanged(this, BoolValueEventArgs.GetBoolValueEventArgs(currentPort.LastTimecodeWasMmcLocate));
                    }
                }

                trace.TraceEvent(TraceEventType.Information, 0, "CurrentPort: now set to {0}", currentPort);
            }
        }
        public CFrameRate FrameRate
        {
            get
            {
                // With no current port, reads return CFrameRate.DefaultFrameRate and writes are
                // ignored.
                return CurrentPort != null ? CurrentPort.CurrentFrameRate : CFrameRate.DefaultFrameRate;
            }
            set
            {
                CurrentPort?.TrySetFrameRate(value);
            }
        }
        public TimecodeSource CurrentSource
        {
            get
            {
                ITimecodePort port = CurrentPort;
                return port == null ? null : port.BuildTimecodeSource();
            }

            set
            {
                // Set port
                CurrentPort = ports.Find(p => p.TimecodePortUid == value.PortId);
                // The port is switched first, even when the requested source is not among its
                // ValidSources; a PortId that matches no port sets the current port to null.
                // Because HasFlag is used, the source is accepted only when all of its bits are
                // present in ValidSources.
                if (CurrentPort != null && CurrentPort.ValidSources.HasFlag(value.Source))
                {
                    // Set source
                    CurrentPort.CurrentSource = value.Source;
                }
            }
        }

        private bool validTimecodeReceivedFromCurrentPort = false;
        public bool ValidTimecodeReceivedFromCurrentPort
        {
            get { return validTimecodeReceivedFromCurrentPort; }
            private set
            {
                // The change event is raised only on a real transition, so every timecode after
                // the first one from a port does not raise it again.
                if (value != validTimecodeReceivedFromCurrentPort)
                {
                    validTimecodeReceivedFromCurrentPort = value;
                    RaiseValidTimecodeReceivedFromCurrentPortChanged();
                }
            }

        }

        public void AttachInputActionListener(EventHandler<TimecodeInputEventArgs> handle)
        {
            // Contains prevents a double subscription, so a handler passed twice is stored and
            // attached only once.
            if (!inputActionListeners .Contains(handle))
            {
                inputActionListeners.Add(handle);
                if(CurrentPort != null) //If null, then new port attach will inherit current attached events on port change
                {
                    CurrentPort.NewTimecodeValueArrived += handle;
                }
            }
        }

        public void DetachInputActionListener(EventHandler<TimecodeInputEventArgs> handle)
        {
            // Handlers that are not in the list are ignored, so a handler subscribed to a port
            // directly is never removed here.
            if (inputActionListeners.Contains(handle))
            {
                inputActionListeners.Remove(handle);
                if (CurrentPort != null)
                {
                    CurrentPort.NewTimecodeValueArrived -= handle;
                }
            }
        }

        /// <summary>
        /// The sender is not checked: only the current port is subscribed, and the null check also
        /// covers the manual calls that pass this manager as sender.
        /// </summary>
        private void OnPortFrameRateChanged(object sender, CFrameRate e)
        {
            //Just forward event up if we are not ignoring this port at the moment
            if (CurrentPort != null)
            {
                FrameRateChangedEvent?.Invoke(this, e);
            }
        }
        private void OnPortTimecodeWithFrameRateArrived(object sender, TimecodeValueEventArgs e)
        {
            //Just forward event up if we are not ignoring this port at the moment
            if (CurrentPort != null)
            {
                TimecodeWithFrameRateChangedEvent?.Invoke(this, e);
                // Set after forwarding, so subscribers see the flag still false while they handle
                // the first timecode after a port switch.
                ValidTimecodeReceivedFromCurrentPort = true;
            }
        }
        private void OnPortSourceChanged(object sender, TimecodeSourceValueEventArgs e)
        {
            //Just forward event up if we are not ignoring this port at the moment
            if (CurrentPort != null)
            {
                SourceChangedEvent?.Invoke(this, e);
            }
        }
        private void OnPortTimecodeArrived(object sender, TimecodeInputEventArgs e)
        {
            //Just forward event up if we are not ignoring this port at the moment
            if (CurrentPort != null)
            {
                TimecodeChangedEvent?.Invoke(this, e);
                // Either arrival path sets the flag, so a port that raises only one of the two
                // timecode events still marks itself valid.
                ValidTimecodeReceivedFromCurrentPort = true;
            }
        }
        private void OnPortLastTimecodeWasMmcLocateChanged(object sender, BoolValueEventArgs e)
        {
            //Just forward event up if we are not ignoring this port at the moment
            if (CurrentPort != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "LastTimecodeWasMmcLocateChanged: {0}", e.BoolValue);
                LastTimecodeWasMmcLocateChanged?.Invoke(this, e);
            }
        }
        private void RaiseValidTimecodeReceivedFromCurrentPortChanged()
        {
            //This is for ourselves so we are not committing the cardinal sin of forwarding an event sourced by ourselves
            //Always broadcast these types of events..
            ValidTimecodeReceivedFromCurrentPortChanged?.Invoke(this, BoolValueEventArgs.GetBoolValueEventArgs(ValidTimecodeReceivedFromCurrentPort));
        }

        public int RequestNewPortUid()
        {
            // Returns the counter and then increments it, for example 0, then 1, then 2.
            return nextPortUid++;
        }
        public void Add(ITimecodePort port, bool makeCurrent = false)
        {
            // Null ports and duplicate UIDs are traced as errors and ignored, and the current port
            // is left unchanged.
            if (port == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Add: attempt to add a NULL port!");
                return;
            }
            if (ports.Any(p => p.TimecodePortUid == port.TimecodePortUid))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Add: port {0} has already been added.", port);
                return;
            }

            ports.Add(port);

            //Add handles all current event attaches
            if (makeCurrent)
            {
                // makeCurrent forces a switch even when another port is current; otherwise a port
                // becomes current only when none is.
                CurrentPort = port;
            }
            else if (CurrentPort == null)
            {
                //If first port in list, make it current automatically
                CurrentPort = port;
            }

            // Runs whether or not the current port changed, to announce the new port list; after a
            // switch, SourceChangedEvent is therefore raised twice.
            if (currentPort != null)
            {
                //Broadcast new port list
                OnPortSourceChanged(this, new TimecodeSourceValueEventArgs(currentPort.BuildTimecodeSource())
                {
                    ValidFrameRates = currentPort.FrameRatesAvailableInCurrentSource()
                });
            }
        }
        //Remove a port based on unique identifier
        public void Remove(int uid)
        {
            ITimecodePort port = ports.Find(p => p.TimecodePortUid == uid);

            if (port == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Remove: could not find port with UID {0} to remove.", uid);
                return;
            }

            //Clear current port if going to get removed
            if (port == CurrentPort)
            {
                // Cleared before the list removal so the setter detaches every handler from the
                // port being removed.
                CurrentPort = null;
            }

            // Add rejects duplicate UIDs, so at most one port matches here.
            ports.RemoveAll(p => p.TimecodePortUid == uid);

            // Falls back to the earliest-added remaining port; when the removed port was not
            // current, the current port stays as it was.
            if (CurrentPort == null && ports.Count > 0)
            {
                CurrentPort = ports.First();
            }

            if (currentPort != null)
            {
                //Broadcast new port list
                OnPortSourceChanged(this, new TimecodeSourceValueEventArgs(currentPort.BuildTimecodeSource())
                {
                    ValidFrameRates = currentPort.FrameRatesAvailableInCurrentSource()
                });
            }
        }
        private void ShowPortsCommand()
        {
            Console.WriteLine("List of available timecode ports. A * indicates the current port.");

            foreach (ITimecodePort port in ports)
            {
                // The current port is marked by reference comparison with CurrentPort.
                Console.WriteLine("  {0}Port \"{1}\" UID:{2} Source:{3} Rate:{4} Valid sources:{5}", port == CurrentPort ? "*" : " ", port.TimecodePortName, port.TimecodePortUid, port.CurrentSource, port.CurrentFrameRate, port.ValidSources);
            }
        }

        private void SetPortCommand(UserArgumentValues args)
        {
            // When uid cannot be read as an Int32 nothing changes; a UID that matches no port sets
            // the current port to null, which stops all forwarding until another port is chosen.
            if (args.GetInt32ValueForArgument("uid", out int uid))
            {
                CurrentPort = ports.Find(p => p.TimecodePortUid == uid);
            }
        }
    }
}
