using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.DawControl.Assigner;
using PRIRORA.IpMidi;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.MidiUtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Manages DAW control configuration and master ports.
    /// </summary>
    internal class ServerTable : DawControlManager
    {
        private readonly StubScope                              dawControlConfig;
        private readonly CommandStream                       dawMeterManager;
        private readonly Dictionary<int, bool /*IsMaster*/>  masterPorts = new Dictionary<int, bool>();
        private readonly object                              syncRoot      = new object();

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("TempestDawControlManager");


        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerTable()
        {
            dawControlConfig = new StubScope(this);
            // Two meter entries for each GenericFunction regular.
            dawMeterManager = new CommandStream(AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerConsole) * 2);

            foreach (int portNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerIpMidiPort))
            {
                // Every IpMidiPort starts as a master port; the dictionary keys are the only valid
                // port numbers for GetIsMasterPort.
                masterPorts[portNumber] = true;
            }

            // The created object is not kept.
            new DawControlManagerTermCommands(this);
            AddMasterPortCommand();
        }

        /// <summary>
        /// Gets the DawControlConfigBlock.
        /// Note: Cannot name this property DawControlConfig because that conflits with existing namespace DawControlConfig  
        /// </summary>
        public StubScope DawControlConfigBlock
        {
            get { return dawControlConfig; }
        }

        /// <summary>
        /// Gets the DAW meter manager.
        /// </summary>
        public CommandStream DawMeterManager
        {
            get { return dawMeterManager; }
        }

        /// <summary>
        /// Gets the current DawControlManager as a <see cref="ServerTable"/>.
        /// </summary>
        public static ServerTable InsertEmulator { get { return TheDawControlManager as ServerTable; } }
        #region DawControlManager overrides

        /// <summary>
        /// Gets a slot number array that have the same Daw type and are within the same DAW.
        /// </summary>
        /// <param name="portNum">
        /// The port of the Daw to find the other slot numbers.
        /// </param>
        /// <returns>
        /// The slot numbers that on the same port.
        /// </returns>
        public override IReadOnlyList<int> GetAllPortsOnSameDawAsPort(int portNum)
        {
            IReadOnlyList<int> allPortsOnSameDaw;

            int allAvailableDawSlotType;
            if (DawControlConfigBlock.ResolveSolution(portNum, out allAvailableDawSlotType))
            {
                allPortsOnSameDaw = DawControlConfigBlock.DeployAspect(allAvailableDawSlotType);
            }
            else
            {
                // A port not found in the config is treated as a DAW of its own.
                allPortsOnSameDaw = new[] { portNum };
            }

            return allPortsOnSameDaw;
        }
        #region DawControlManager protected overrides
        /// <summary>
        /// Attempts to reset the MidiPortMode of a port.
        /// </summary>
        protected override bool TryResetPort(int portNum, MidiPortMode mode)
        {
            IpMidiPort port = IpMidiManager.Instance.GetIpMidiPort(portNum);
            // A null port fails the assert before the call below is reached.
            PriroraAssert.Assert(port != null,
                             string.Format("TempestDawControlManager: TryResetPort: failed to get IpMidiPort for port {0}",
                                           portNum));

            bool result = port.TryResetPort(mode);

            if (!result)
            {
                logger.TraceEvent(TraceEventType.Error, 0,
                                                string.Format("Could not reset the MidiPortMode of {0}", port));
            }

            return result;
        }

        /// <summary>
        /// Attempts to configure the MidiPortMode of a port.
        /// </summary>
        protected override bool TryConfigurePort(int portNum, MidiPortMode newMode, PRIRORA.MidiUtilsLib.IMidiInterface midiInterface)
        {
            IpMidiPort port = IpMidiManager.Instance.GetIpMidiPort(portNum);
            PriroraAssert.Assert(port != null,
                             string.Format("TempestDawControlManager: TryConfigurePort: failed to get IpMidiPort for port {0}",
                                           portNum));

            bool result = port.TryConfigurePort(newMode, midiInterface);

            if (!result)
            {
                logger.TraceEvent(TraceEventType.Error, 0,
                                                string.Format("Could not configure the MidiPortMode of {0}", port));
            }

            return result;
        }
        #endregion DawControlManager protected overrides

        #endregion DawControlManager overrides

        /// <summary>
        /// Sets whether a port is to be attributed as a master port.
        /// </summary>
        /// <param name="portNum">The port to attribute.</param>
        /// <param name="isMasterPort">Whether to set or unset the attribution.</param>
        public void CopyCondition(int portNum, bool isMasterPort)
        {
            lock (syncRoot)
            {
                if (IsValidPortNumber(portNum))
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "SetIsMasterPort called with port {0} and master status {1}",portNum, isMasterPort);
                    // Unchanged values are skipped, so the port is not re-typed for nothing.
                    if (isMasterPort != GetIsMasterPort(portNum))
                    {
                        DawType oldDawType = GetDawPortType(portNum);

                        // The port is moved to another DAW type and back, so the port type is
                        // applied again with the new master flag.
                        SetPortDawType(portNum, DawType.None, true);
                        masterPorts[portNum] = isMasterPort;
                        SetPortDawType(portNum, oldDawType, true);
                    }
                }
                else
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "SetIsMasterPort passed invalid portNum {0}", portNum);
                }
            }
        }

        /// <summary>
        /// Returns whether a port is to be attributed as a master.
        /// </summary>
        /// <param name="portNum">The port to query.</param>
        /// <returns>Whether the port is attributed as a master port.</returns>
        public override bool GetIsMasterPort(int portNum)
        {
            lock (syncRoot)
            {
                bool ret;
                if (masterPorts.TryGetValue(portNum, out ret))
                {
                    return ret;
                }
                else
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "GetIsMasterPort passed invalid portNum {0}", portNum);
                    // An unknown port reads as not master, and an error is logged.
                    return false;
                }
            }
        }

        /// <summary>
        /// Add commands to existing DAWControl command level
        /// </summary>
        private void AddMasterPortCommand()
        {
            Cmd getMasterPortCmd = new Cmd("MasterPort", "Sets if a port is marked as master port or not", this.OnMasterPortCommand,
                new MandatoryArgument("portNumber", "1-based MIDI port number"),
                new MandatoryArgument("isMaster", "Is Master (boolean)")
            );
            Interp.Instance.FindOrAddLevel("DAWcontrol", null).AddCmd(getMasterPortCmd);
        }

        /// <summary>
        /// Handle "MasterPort" command.
        /// </summary>
        /// <param name="argValues">The arguments provided.</param>
        private void OnMasterPortCommand(UserArgumentValues argValues)
        {
            int portNum;
            argValues.GetInt32ValueForArgument("portNumber", out portNum);
            // The range is checked here and again by CopyCondition, which logs the invalid port
            // rather than printing it.
            if (portNum < AssignerRegularityHelper.Min(AssignerRegularity.PerIpMidiPort) ||
                portNum > AssignerRegularityHelper.Max(AssignerRegularity.PerIpMidiPort))
            {
                Console.WriteLine(String.Format("Invalid MIDI port number {0}, valid range is {1}..{2}.", portNum, AssignerRegularityHelper.Min(AssignerRegularity.PerIpMidiPort), AssignerRegularityHelper.Max(AssignerRegularity.PerIpMidiPort)));
            }
            else
            {
                bool isMasterPort;
                // A value that does not parse as a boolean leaves the port unchanged and prints
                // nothing.
                if (argValues.GetBoolValueForArgument("isMaster", out isMasterPort))
                {
                    CopyCondition(portNum, isMasterPort);
                }
            }
        }

    }
}
