/*
 * Adds a "DAWcontrol" level to the shared command interpreter, with commands that list, show or
 * override the DAW type of IpMidi ports through the given DawControlManager. The commands are
 * registered as soon as an instance is constructed, and each one writes its output to the console.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl.Assigner
{
    public class DawControlManagerTermCommands
    {
        private readonly DawControlManager dawControlManager;

        public DawControlManagerTermCommands(DawControlManager manager)
        {
            dawControlManager = manager;
            AddCommand();
        }

        private void AddCommand()
        {
            // ShowAll takes no arguments; ShowPort and BodgePort take a port number, and BodgePort
            // also takes a DawType name.
            var parentToken = new CmdLevel("DAWcontrol", "DAW Control diagnostics");
            parentToken.AddCmd(new Cmd("ShowAll", "Shows info for all DAW ports", ShowAll));
            parentToken.AddCmd(new Cmd("ShowPort", "Shows status info for a given IpMidi port", ShowPort,
                new MandatoryArgument("portNumber", "1-based MIDI port number")));
            parentToken.AddCmd(new Cmd("BodgePort", "Bodges DAW type for a given IpMidi port", BodgePort,
                new MandatoryArgument("portNumber", "1-based MIDI port number"),
                new MandatoryArgument("DawType", "Daw Type")));

            // The interpreter is a process-wide Singleton, so the commands are reachable from any
            // terminal session that uses it.
            Singleton<Interp>.Instance.AddCmd(parentToken);
        }

        /// <summary>
        /// The range check matches DawControlManager's inclusive port range, so GetDawPortType is
        /// only reached with a port that is in its dictionary.
        /// </summary>
        private void ShowPort(UserArgumentValues argumentValues)
        {
            argumentValues.GetInt32ValueForArgument("portNumber", out var portNum);
            if (portNum < AssignerRegularity.PerDawControlMidiPort.Min() ||
                portNum > AssignerRegularity.PerDawControlMidiPort.Max())
            {
                Console.WriteLine(
                    $"Invalid MIDI port number {portNum}, valid range is {AssignerRegularity.PerDawControlMidiPort.Min()}..{AssignerRegularity.PerDawControlMidiPort.Max()}.");
                return;
            }

            DawType dawType = dawControlManager.GetDawPortType(portNum);
            Console.WriteLine(
                $"Port {portNum} currently set to protocol {dawType.ToDescription()} [{(dawControlManager.GetIsMasterPort(portNum) ? "Master" : "Extender")}].");
        }

        /// <summary>
        /// Calls SetPortDawType only when the DawType argument parses, using the default
        /// handshaking setting; setting the type a port already has changes nothing.
        /// </summary>
        private void BodgePort(UserArgumentValues argumentValues)
        {
            argumentValues.GetInt32ValueForArgument("portNumber", out var portNum);
            if (portNum < AssignerRegularity.PerDawControlMidiPort.Min() ||
                portNum > AssignerRegularity.PerDawControlMidiPort.Max())
            {
                Console.WriteLine(
                    $"Invalid MIDI port number {portNum}, valid range is {AssignerRegularity.PerDawControlMidiPort.Min()}..{AssignerRegularity.PerDawControlMidiPort.Max()}.");
                return;
            }

            if (argumentValues.GetEnumValueForArgument("DawType", out DawType dawType))
            {
                dawControlManager.SetPortDawType(portNum, dawType);
            }
        }

        /// <summary>
        /// Loops over every port in the inclusive range, including ports whose type is None.
        /// </summary>
        private void ShowAll()
        {
            for (int portNum = AssignerRegularity.PerDawControlMidiPort.Min();
                portNum <= AssignerRegularity.PerDawControlMidiPort.Max();
                portNum++)
            {
                DawType dawType = dawControlManager.GetDawPortType(portNum);
                // A port with type None gets no Master/Extender label.
                string masterFlag = dawType == DawType.None ? "" : dawControlManager.GetIsMasterPort(portNum) ? "Master" : "Extender";
                Console.WriteLine(
                    $"Port {portNum} currently using protocol {dawType.ToDescription()} {masterFlag}");
            }
        }
    }
}
